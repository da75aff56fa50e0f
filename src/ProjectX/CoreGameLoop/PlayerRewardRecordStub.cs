using UnityEngine;

namespace ProjectX.CoreGameLoop {
	/// <summary>
	/// Used by a remote/non-local player's game instance. Cannot predict rewards because the game data simulation isn't run
	/// for all clients. Instead, stores kill message info for later consumption in HUD.
	/// </summary>
	public class PlayerRewardRecordStub {

		internal NetworkMessageType msgType;
		internal uint killerID;
		internal uint victimID;
		internal int baseValue;
		internal KillBonus bonuses;
		internal KillType killType;
		internal float exposureMulti;
		internal bool riposte;

		/// <summary>
		/// The parameter order is victim first, then killer, matching the message array layout,
		/// while the fields are declared killer first.
		/// </summary>
		internal PlayerRewardRecordStub (NetworkMessageType msgType, uint victimID, uint killerID, int baseValue,
			KillBonus bonuses, KillType killType, bool riposte, float exposureMulti) {

			this.msgType = msgType;
			this.killerID = killerID;
			this.victimID = victimID;
			this.baseValue = baseValue;
			this.bonuses = bonuses;
			this.killType = killType;
			this.riposte = riposte;
			this.exposureMulti = exposureMulti;
		}

		/// <summary>
		/// Expects the array from a kill message.
		/// </summary>
		/// <returns>Returns a record stub, or an empty default stub if the array doesn't have the expected length.</returns>
		internal static PlayerRewardRecordStub CreateFromMessageArray (NetworkMessageType messageType, object[] values) {
			PlayerRewardRecordStub ret = null;

			// A kill message carries 11 values; only indices 0 to 5 and 10 are kept here. Any
			// other length yields a zeroed stub with a neutral multiplier of 1 rather than null,
			// so callers never need a null check.
			if (values.Length == 11) {
				// Each cast unboxes and throws if the boxed value is not exactly that type, so the
				// array must hold a uint at 0 and 1, an int at 2 and a float at 10.
				ret = new PlayerRewardRecordStub(messageType, (uint)values[0], (uint)values[1], (int)values[2],
					(KillBonus)values[3], (KillType)values[4], (bool)values[5], (float)values[10]);
			} else {
				ret = new PlayerRewardRecordStub(messageType, 0, 0, 0, KillBonus.None, KillType.NONE, false, 1f);
			}

			return ret;
		}
	};
}
