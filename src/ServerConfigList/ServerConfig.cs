/*
 * Stores a server's settings as an editor-created asset and gives the game ways to compare, copy,
 * print and translate them. Enum choices are kept in public int fields as their underlying values,
 * and the code casts each int back to its enum wherever it reads it. List-view attributes on these
 * fields give each one a category, a dropdown source or a dependency on another field. A few
 * private fields keep their initial values and are reached only through read-only properties.
 * CompareSettings reports which groups of settings two configs share as a bit mask, Copy
 * duplicates public fields by reflection, and GetGameServerType maps the local server enum onto
 * ProjectX.ServerType.
 */
using UnityEngine;
using System;
using System.Reflection;
using BrareBex.UIListView;
using ProjectX.Levels;

namespace ServerConfigList
{ 
	[CreateAssetMenu( fileName = "ServerConfig", menuName = "ProjectX/Server/Config", order = 1 )]
	public class ServerConfig : ScriptableObject
	{

		/// <summary>
		/// Bit flags: each value is a distinct power of two so CompareSettings can OR them
		/// together, and Total is 1+2+4+8+16 = 31, the value returned when every group matches. The
		/// enum has no [Flags] attribute, so a combined value that is not declared prints as a
		/// plain number.
		/// </summary>
		public enum ConfigCompareTypes
		{
			None = 0,
			PasswordSame = 1,
			GameplaySame = 2,
			ScoringSame = 4,
			BotLimitSame = 8,
			NameSame = 16,
			Total = 31
		}

		/// <summary>
		/// Stored in serverType as its int value; Listen is 0, which is also that field's default.
		/// </summary>
		public enum ServerType
		{
			Listen,
			LAN,
			Dedicated,
			DedicatedLAN
		}

		public enum ServerConfigCategory
		{
			ServerValues,
			Maps,
			GameSettings
		}

		/// <summary>
		/// Read through gameEndCondition: Time (0) makes CompareSettings check gameCountdownMins,
		/// and Score (1) makes it check winningScore.
		/// </summary>
		public enum GameEndCondition
		{
			Time,
			Score
		}

		public enum QuarryAmountType
		{
			None,
			All,
			One
		}

		/// <summary>
		/// Held as an int rather than a ServerType; GetGameServerType and ToString cast it back.
		/// </summary>
		[UIListViewCategoryAttribute((int)ServerConfigCategory.ServerValues)]
		[UIListViewDropdownAttribute( typeof(ServerType), new object[] { ServerType.Dedicated, ServerType.DedicatedLAN })]
		public int                      serverType = (int) 0;

		[UIListViewDependencyAttribute("serverType", (int)ServerType.Listen, true ) ]
		[UIListViewCategoryAttribute((int)ServerConfigCategory.ServerValues)]
		public int                      serverPort = 0;

		[UIListViewCategoryAttribute((int)ServerConfigCategory.ServerValues)]
		public string                   serverName = string.Empty;

		[UIListViewCategoryAttribute((int)ServerConfigCategory.ServerValues)]
		public string                   password = string.Empty;

		/// <summary>
		/// Range bounds only the inspector slider; values assigned from code are not clamped here.
		/// </summary>
		[UIListViewCategoryAttribute((int)ServerConfigCategory.ServerValues)]
		[Range( 15, 300 )]
		public int                      lobbyCountdownSecs = 45;

		/// <summary>
		/// The default of 1 is a raw value matching an entry in the list named by the dropdown
		/// string; GetRandomLevel does not read this field.
		/// </summary>
		[UIListViewCategoryAttribute((int)ServerConfigCategory.Maps)]
		[UIListViewDropdown("LevelType.Available")]
		public int map = 1;

		[UIListViewCategoryAttribute( (int)ServerConfigCategory.Maps )]
		public bool mapCycle = false;

		[UIListViewCategoryAttribute( (int)ServerConfigCategory.GameSettings )]
		[UIListViewDropdownAttribute( typeof(GameEndCondition) )]
		public int                      gameEndCondition;

		/// <summary>
		/// These are private and lack SerializeField, so Unity does not save them into the asset,
		/// and no code in this class assigns them after initialization. Copy skips them as well,
		/// because GetFields returns only public fields. They are read through the properties below
		/// and compared in CompareSettings.
		/// </summary>
		private int                     numberOfQuarries = 1;

		private bool                    slashing = true;
        private bool                    bludgeon = true;
        private bool                    piercing = true;
        private bool                    shooting = true;
        private bool                    fistycuffs = true;
		private int                     numberOfClues = 0;

		/// <summary>
		/// The dependency names gameEndCondition and its Time value; CompareSettings uses the same
		/// pairing and compares this field only when both configs end on time.
		/// </summary>
		[UIListViewCategoryAttribute((int)ServerConfigCategory.GameSettings)]
		[Range( 5, 30 )]
		[UIListViewDependencyAttribute("gameEndCondition", (int)GameEndCondition.Time, true )]
		public int                      gameCountdownMins = 10;

		[UIListViewCategoryAttribute((int)ServerConfigCategory.GameSettings)]
		[Range( 25, 150 )]
		[UIListViewDependencyAttribute("gameEndCondition", (int)GameEndCondition.Score, true )]
		public int                      winningScore = 15;

		/// <summary>
		/// CompareSettings reports equality of this field alone as BotLimitSame.
		/// </summary>
		[UIListViewCategoryAttribute((int)ServerConfigCategory.GameSettings)]
		[Range( 0, 7 )]
		public int                      numberOfBots = 0;

		#region Scores
		/// <summary>
		/// The fields from here through abilityKillBonus all feed the single ScoringSame flag in
		/// CompareSettings.
		/// </summary>
		[UIListViewCategoryAttribute((int)ServerConfigCategory.GameSettings)]
        [Range(1, 5)]
        public int weaponReward1st = 5;

		[UIListViewCategoryAttribute((int)ServerConfigCategory.GameSettings)]
		[Range( 1, 5 )]
		public int weaponReward2nd = 4;

        [UIListViewCategoryAttribute((int)ServerConfigCategory.GameSettings)]
        [Range(1, 5)]
        public int weaponReward3rd = 3;

		[UIListViewCategoryAttribute((int)ServerConfigCategory.GameSettings)]
		[Range( 1, 5 )]
		public int weaponReward4th = 2;

		[UIListViewCategoryAttribute((int)ServerConfigCategory.GameSettings)]
		[Range( 1, 5 )]
		public int weaponReward5th = 1;

		[UIListViewCategoryAttribute((int)ServerConfigCategory.GameSettings)]
		[Range( 1, 5 )]
		public int hunterKillBonus = 2;

		[UIListViewCategoryAttribute((int)ServerConfigCategory.GameSettings)]
		[Range( 2, 10 )]
		public int killsForKillStreak = 3;

		[UIListViewCategoryAttribute((int)ServerConfigCategory.GameSettings)]
		[Range( 1, 5 )]
		public int killStreakBonus = 1;

		[UIListViewCategoryAttribute((int)ServerConfigCategory.GameSettings)]
		[Range( 1, 5 )]
		public int hiddenKillBonus = 1;

		[UIListViewCategoryAttribute((int)ServerConfigCategory.GameSettings)]
		[Range( 1, 5 )]
		public int exposedKillBonus = 1;

		[UIListViewCategoryAttribute((int)ServerConfigCategory.GameSettings)]
		[Range( 1, 5 )]
		public int abilityKillBonus = 1;
		#endregion

		public int NumberOfQuarries
		{
			get{ return numberOfQuarries; }
		}

		public bool Slashing
		{
			get{ return slashing; }
		}
		public bool Bludgeon
		{
			get{ return bludgeon; }
		}
		public bool Piercing
		{
			get{ return piercing; }
		}
		public bool Shooting
		{
			get{ return shooting; }
		}
		public bool Fistycuffs
		{
			get{ return fistycuffs; }
		}
		public int NumberOfClues
		{
			get{ return numberOfClues; }
		}


		// Compare the settings of two configs
		internal static ConfigCompareTypes CompareSettings( ServerConfig in1, ServerConfig in2 )
		{
			// Starts empty and ORs in one flag per matching group; both arguments must be non-null
			// or the first field access throws. Example: same password and bot count but different
			// names and rewards gives PasswordSame|BotLimitSame = 1+8 = 9.
			ConfigCompareTypes config = ConfigCompareTypes.None;
			// String == compares characters ordinally, so passwords differing only in case count
			// as different.
			if( in1.password == in2.password )
			{
				config |= ConfigCompareTypes.PasswordSame;
			}
			if( in1.serverName == in2.serverName )
			{
				config |= ConfigCompareTypes.NameSame;
			}

			// Gameplay
			if( in1.gameEndCondition == in2.gameEndCondition &&
			   in1.numberOfClues == in2.numberOfClues &&
			   in1.numberOfQuarries == in2.numberOfQuarries )
			{
				// Reading the condition from in1 alone is enough, because the outer test already
				// required both values to be equal. Example: both Time, with equal clues and
				// quarries and countdowns of 10 and 10, sets GameplaySame even when winningScore
				// is 15 against 50. A stored value that is neither 0 nor 1 matches no branch, so
				// the flag stays unset.
				GameEndCondition condition = (GameEndCondition)in1.gameEndCondition;
				if( (condition == GameEndCondition.Score && in1.winningScore == in2.winningScore) ||
				   (condition == GameEndCondition.Time && in1.gameCountdownMins == in2.gameCountdownMins) )
				{
					config |= ConfigCompareTypes.GameplaySame;
				}
			}

			// BotLimit
			if( in1.numberOfBots == in2.numberOfBots )
			{
				config |= ConfigCompareTypes.BotLimitSame;
			}

			// Scoring
			if( in1.weaponReward1st == in2.weaponReward1st &&
			   in1.weaponReward2nd == in2.weaponReward2nd &&
			   in1.weaponReward3rd == in2.weaponReward3rd &&
			   in1.weaponReward4th == in2.weaponReward4th &&
			   in1.weaponReward5th == in2.weaponReward5th &&
			   in1.bludgeon == in2.bludgeon &&
			   in1.fistycuffs == in2.fistycuffs &&
			   in1.piercing == in2.piercing &&
			   in1.shooting == in2.shooting &&
			   in1.slashing == in2.slashing &&
			   in1.hiddenKillBonus == in2.hiddenKillBonus &&
			   in1.hunterKillBonus == in2.hunterKillBonus &&
			   in1.killsForKillStreak == in2.killsForKillStreak &&
			   in1.killStreakBonus == in2.killStreakBonus &&
			   in1.abilityKillBonus == in2.abilityKillBonus &&
			   in1.exposedKillBonus == in2.exposedKillBonus )
			{
				// Reached only when every reward, bonus and streak value matches and the slashing,
				// bludgeon, piercing, shooting and fistycuffs flags also match; those five flags
				// count toward scoring, not gameplay.
				config |= ConfigCompareTypes.ScoringSame;
			}

			// Equals Total (31) only when all five groups match.
			return config;
		}

		/// <summary>
		/// Assigns every public field of source onto the existing target object by reflection, so
		/// private fields keep whatever target already had. Target is changed in place and never
		/// reassigned, and a null source or target makes the reflection calls throw.
		/// </summary>
		public static void Copy( ServerConfig source, ref ServerConfig target )
		{
			foreach( var field in typeof( ServerConfig ).GetFields() )
			{
				field.SetValue( target, field.GetValue( source ) );
			}
		}

		/// <summary>
		/// Ignores this config's map field and returns whatever the LevelManager singleton picks.
		/// </summary>
		internal int GetRandomLevel( )
		{
			int level = SELDELOR.Utils.Singleton<LevelManager>.Instance.GetRandomLevel();
			return level;
		}

		/// <summary>
		/// Maps LAN to Lan and Listen to Listen; Dedicated, DedicatedLAN and any out-of-range int
		/// fall to the default and also give Lan.
		/// </summary>
		public ProjectX.ServerType GetGameServerType()
		{
			switch( (ServerType) serverType )
			{
			case ServerType.LAN		: return ProjectX.ServerType.Lan;
			case ServerType.Listen	: return ProjectX.ServerType.Listen;

			default: return ProjectX.ServerType.Lan;
			}
		}

		public override string ToString()
		{
			string text = string.Empty;
			text += "Server Config Settings\n";
			// Any serverType above 0, LAN included, prints as Dedicated; only 0 prints its enum
			// name, Listen, and a negative value prints as the raw number.
			text += "\nserverType: "			+ ( serverType > 0 ? "Dedicated" : ((ServerType)serverType).ToString() );
			text += "\nserverPort: "			+ serverPort;
			text += "\nserverName: "			+ serverName;
			text += "\npassword: "				+ password;
			text += "\nnumberOfBots: "			+ numberOfBots;
			text += "\nlobbyCountdownSecs: "	+ lobbyCountdownSecs;
			text += "\nmap: "					+ map;
			text += "\nmapCycle: "				+ mapCycle;
			// The cast makes the end condition print by name; the private fields behind the
			// read-only properties are left out of this text.
			text += "\ngameEndCondition: "		+ (GameEndCondition)gameEndCondition;
			text += "\nwinningScore: "			+ winningScore;
			text += "\ngameCountdownMins: "	+ gameCountdownMins;
			text += "\nweaponReward1st: "		+ weaponReward1st;
			text += "\nweaponReward2nd: "		+ weaponReward2nd;
			text += "\nweaponReward3rd: "		+ weaponReward3rd;
			text += "\nweaponReward4th: "		+ weaponReward4th;
			text += "\nweaponReward5th: "		+ weaponReward5th;
			text += "\nhunterKillBonus: "		+ hunterKillBonus;
			text += "\nkillsForKillStreak: "	+ killsForKillStreak;
			text += "\nkillStreakBonus: "		+ killStreakBonus;
			text += "\nhiddenKillBonus: "		+ hiddenKillBonus;
			text += "\nexposedKillBonus: "		+ exposedKillBonus;
			text += "\nabilityKillBonus: "		+ abilityKillBonus;

			return text;
		}

	}
}
