/*
 * Holds debug flags and a serialized XPlayer reference, and ties console-command setup to the
 * object's lifetime: OnStartClient calls InitialiseConCommands and OnDestroy calls
 * UnregisterConCommands.
 */
using UnityEngine;
using UnityEngine.Networking;
using SELDELOR.Utils;

namespace ProjectX.Player
{
    public class BotConsoleDebug : NetworkBehaviour
	{
		public bool debug = false;
		public bool debugShowUI = false;

		[Tooltip("Allows Debug UI to be Enabled.")]
		[SerializeField]
		private bool allowDebugUI = false;

        [SerializeField]
		private XPlayer thePlayer;

		public override void OnStartClient()
		{
			base.OnStartClient();
			InitialiseConCommands();
		}

		private void InitialiseConCommands()
		{
		}

		private void UnregisterConCommands()
		{
		}

		private void OnDestroy()
		{
			UnregisterConCommands();
		}

		private void Update()
		{
		}

        private void UNetVersion()
        {
        }

        /// <summary>
        /// Nothing is synchronised here: OnSerialize writes nothing and returns false, and
        /// OnDeserialize reads nothing.
        /// </summary>
        public override bool OnSerialize(NetworkWriter writer, bool forceAll)
        {
            bool flag = default(bool);
            return flag;
        }

        public override void OnDeserialize(NetworkReader reader, bool initialState)
        {
        }
    }
}
