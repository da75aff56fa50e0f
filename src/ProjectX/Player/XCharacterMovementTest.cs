/*
 * Adds two debug-console commands that turn this character toward a typed world position or toward
 * a connected player. The commands are registered in Start and removed in OnDestroy, but only in
 * debug builds, so release builds never expose them. Both command handlers end in FacePos, which
 * takes the direction from this object to the target and passes it to the XCharacterMovement
 * component. That component and XPlayer are found once on first use and cached in their backing
 * fields.
 */
using Opsive.ThirdPersonController;
using UnityEngine;
using SELDELOR.Utils;

namespace ProjectX.Player
{
    public class XCharacterMovementTest : MonoBehaviour {
        /// <summary>
        /// Added to a player's position to get the aim point; the default lifts the aim one unit
        /// above the player's origin.
        /// </summary>
        [SerializeField]
        Vector3 offsetPos = new Vector3 (0, 1, 0);

        XPlayer _player;
        XPlayer Player {
            get {
                if (_player==null) {
                    _player = Opsive.ThirdPersonController.Utility.GetComponentForType<XPlayer> (gameObject);
                }
                return _player;
            }
        }

        XCharacterMovement _charMove;
        XCharacterMovement CharMove {
            get {
                if (_charMove==null) {
                    _charMove = Opsive.ThirdPersonController.Utility.GetComponentForType<XCharacterMovement> (gameObject);
                }
                return _charMove;
            }
        }

        // Use this for initialization
        void Start () {
            InitialiseConCommands ();
        }

        void OnDestroy () {
            UnregisterConCommands ();
        }

        void InitialiseConCommands () {

            if (Debug.isDebugBuild){

                // Registration and removal use the same names, owner and handlers, so the pair in
                // UnregisterConCommands can undo exactly these entries.
                DebugManager.Instance.RegisterCommand ("face_pos", this, CCFacePos);
                DebugManager.Instance.RegisterCommand ("face_player", this, CCFacePlayer);
            }
        }

        void UnregisterConCommands () {

            if (Debug.isDebugBuild){

                DebugManager.Instance.RemoveCommand ("face_pos", this, CCFacePos);
                DebugManager.Instance.RemoveCommand ("face_player", this, CCFacePlayer);
            }
        }

        /// <summary>
        /// Expects exactly one argument, a network id parsed as uint. It returns true only when
        /// that id is in the connected-player list and the facing was started; wrong argument
        /// count, bad parse or an unknown id return false.
        /// </summary>
        bool CCFacePlayer (string[] args) {
            if (args.Length == 1) {
                uint inVal = 0;
                if (uint.TryParse (args[0], out inVal)) {
                    foreach (var playerID in Singleton<PlayerManager>.Instance.ConnectedPlayerIDs) {
                        if (inVal == playerID) {
                            FacePlayer (playerID);
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Expects exactly three arguments parsed as x, y and z in that order; if any of them fails
        /// to parse, nothing happens.
        /// </summary>
        bool CCFacePos (string[] args) {
            if (args.Length == 3) {
                float fVal = 0;
                if (float.TryParse (args[0], out fVal)) {
                    float gVal = 0;
                    if (float.TryParse (args[1], out gVal)) {
                        float hVal = 0;
                        if (float.TryParse (args[2], out hVal)) {
                            var newPos = new Vector3 (fVal, gVal, hVal);
                            FacePos (newPos);

                        }
                    }
                }
            }
            return false;
        }

        void FacePlayer (uint playerID) {
            var plr = Singleton<PlayerManager>.Instance.GetPlayerByNetId (playerID);
            if (plr != null) {

                // Example: a player at (2, 0, 5) with the default offset gives a target of (2, 1,
                // 5).
                var targetPos = plr.transform.position + offsetPos;

                UConsole.Log (string.Format ("{0} Facing Player: {1}, Source Pos: {2}, Target Pos: {3}", this.name, plr.name, this.transform.position, targetPos));
                FacePos (targetPos);
            }
        }

        void FacePos (Vector3 pos) {

            if (CharMove != null) {

                // The direction is not flattened, so a target above or below this object gives a
                // tilted direction; if the target equals this position, the normalized vector is
                // zero.
                var dir = pos - transform.position;

                UConsole.Log (string.Format ("{0} Facing Pos: {1}, Target Pos: {2}", this.name, transform.position, pos));

                CharMove.FaceDirection (dir.normalized, true);
            }
        }
    }
}
