/*
 * Holds integer identifiers for Rewired input actions, categories, controller layouts and players
 * as compile-time constants, each action paired with an attribute giving its editor category and
 * friendly name. Callers pass these numbers where Rewired expects an action or player ID. Because
 * they are const, their values are copied into calling code at compile time, so changing a number
 * requires recompiling every user.
 */
namespace RewiredConsts {
	public static partial class Action {
		[Rewired.Dev.ActionIdFieldInfo(categoryName="Movement", friendlyName="Move Forward")]
		public const int MoveForward = 0;
		/// <summary>
		/// IDs do not follow declaration order: MoveForward is 0 while MoveBack is 24, so an ID
		/// can't be computed from a member's position.
		/// </summary>
		[Rewired.Dev.ActionIdFieldInfo(categoryName="Movement", friendlyName="Move Back")]
		public const int MoveBack = 24;
		[Rewired.Dev.ActionIdFieldInfo(categoryName="Movement", friendlyName="Move Left")]
		public const int MoveLeft = 25;
		[Rewired.Dev.ActionIdFieldInfo(categoryName="Movement", friendlyName="Move Right")]
		public const int MoveRight = 26;
		/// <summary>
		/// The joystick axes use their own IDs, 22 and 23, separate from the four digital direction
		/// actions 0, 24, 25 and 26.
		/// </summary>
		[Rewired.Dev.ActionIdFieldInfo(categoryName="Movement", friendlyName="Joystick Move Horizontal")]
		public const int JoystickMoveHorizontal = 22;
		[Rewired.Dev.ActionIdFieldInfo(categoryName="Movement", friendlyName="Joystick Move Vertical")]
		public const int JoystickMoveVertical = 23;
		[Rewired.Dev.ActionIdFieldInfo(categoryName="Movement", friendlyName="Sprint")]
		public const int Sprint = 4;
		[Rewired.Dev.ActionIdFieldInfo(categoryName="Movement", friendlyName="Fast Walk")]
		public const int Fast_Walk = 5;
		[Rewired.Dev.ActionIdFieldInfo(categoryName="Camera", friendlyName="LookVertical")]
		public const int LookVertical = 6;
		[Rewired.Dev.ActionIdFieldInfo(categoryName="Camera", friendlyName="LookHorizontal")]
		public const int LookHorizontal = 7;
		/// <summary>
		/// Joystick look axes, 20 and 21, are distinct from the mouse look pair 6 and 7.
		/// </summary>
		[Rewired.Dev.ActionIdFieldInfo(categoryName="Camera", friendlyName="Joystick Look Vertical")]
		public const int JoystickLookVertical = 20;
		[Rewired.Dev.ActionIdFieldInfo(categoryName="Camera", friendlyName="Joystick Look Horizontal")]
		public const int JoystickLookHorizontal = 21;
		[Rewired.Dev.ActionIdFieldInfo(categoryName="Interactions", friendlyName="Attack Target")]
		public const int Attack_Target = 8;
		[Rewired.Dev.ActionIdFieldInfo(categoryName="Interactions", friendlyName="Interact")]
		public const int Interact = 18;
		/// <summary>
		/// Ability_1 is 19 and Ability_2 is 10, so the numeric order is the reverse of the naming
		/// order.
		/// </summary>
		[Rewired.Dev.ActionIdFieldInfo(categoryName="Interactions", friendlyName="Ability 1")]
		public const int Ability_1 = 19;
		[Rewired.Dev.ActionIdFieldInfo(categoryName="Interactions", friendlyName="Ability 2")]
		public const int Ability_2 = 10;
		[Rewired.Dev.ActionIdFieldInfo(categoryName="Menu", friendlyName="Menu")]
		public const int Menu = 12;
		[Rewired.Dev.ActionIdFieldInfo(categoryName="Menu", friendlyName="Show Scoreboard")]
		public const int Show_Scoreboard = 13;
		[Rewired.Dev.ActionIdFieldInfo(categoryName="Menu", friendlyName="Show Favour")]
		public const int Show_Favour = 14;
		[Rewired.Dev.ActionIdFieldInfo(categoryName="Menu", friendlyName="Close Hint")]
		public const int Close_Hint = 15;
		[Rewired.Dev.ActionIdFieldInfo(categoryName="Menu", friendlyName="Menu Left")]
		public const int Menu_Left = 16;
		[Rewired.Dev.ActionIdFieldInfo(categoryName="Menu", friendlyName="Menu Right")]
		public const int Menu_Right = 17;
		[Rewired.Dev.ActionIdFieldInfo(categoryName="Chat", friendlyName="Chat")]
		public const int Chat = 28;
	}
	
	public static partial class Category {
		public const int Default = 0;
	}
	

	public static partial class Layout {
		public static partial class CustomController {
			/// <summary>
			/// Each controller type's default layout uses ID 0.
			/// </summary>
			public const int Default = 0;
		}
		public static partial class Joystick {
			public const int Default = 0;
		}
		public static partial class Keyboard {
			public const int Default = 0;
		}
		public static partial class Mouse {
			public const int Default = 0;
		}
	}

	public static partial class Player {
		/// <summary>
		/// System uses 9999999, keeping it well clear of Player0's ID of 0.
		/// </summary>
		[Rewired.Dev.PlayerIdFieldInfo(friendlyName="System")]
		public const int System = 9999999;
		[Rewired.Dev.PlayerIdFieldInfo(friendlyName="Player0")]
		public const int Player0 = 0;
	}
}
