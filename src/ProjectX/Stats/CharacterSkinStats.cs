/*
 * Serializable holder pairing a character type with a list of stat names and a list of Statistics
 * objects, which the SkinStats property exposes.
 */
using System;
using System.Collections.Generic;
using BrareBex.Achievements;
using BrareBex.Utils;
using ProjectX.Characters;
using ProjectX.Utils;
using UnityEngine.UI;

namespace ProjectX.Stats
{
	[Serializable]
	public class CharacterSkinStats
	{
		public CharacterType type;
		public List<string> skinStatsNames = new List<string>();

		List<Statistics> skinStats = new List<Statistics>();
		public List<Statistics> SkinStats
		{
			get { return skinStats; }
			set { skinStats = value; }
		}
	}
}
