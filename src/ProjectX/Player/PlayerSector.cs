/*
 * Gives the player a sector-tracking member and forwards its sector changes as a game event. Awake
 * creates the member from a prefab as a child, and Start finds it and subscribes to its Changed
 * callback. Each change is logged when debug is set. It is then broadcast as the
 * PlayerSectorChange event with the player's ID, but only while a network client is active.
 */
using System.Collections.Generic;
using SELDELOR.Utils;
using Opsive.ThirdPersonController;
using ProjectX.EventSystem;
using UnityEngine;
using UnityEngine.Networking;

namespace ProjectX.Player
{
    public class PlayerSector : MonoBehaviour
    {
        public bool debug;

        [SerializeField]
        [Tooltip("The sectr member prefab which allows this player to be a member in sectors and be tracked by the SECTR system")]
        private GameObject sectrMemberPrefab;

        public SECTR_Member PlayerMember
        {
            get
            {
                // A failed lookup leaves the cache null, so every later access searches the
                // children again until a member appears.
                if (_playerMember == null)
                {
                    _playerMember = GetComponentInChildren<SECTR_Member>();
                    if ((_playerMember == null) && debug)
                    {
                        DebugLog.LogError(this, "Needs to have a SECTR_Member on the player");
                    }
                }
                return _playerMember;
            }
        }
        private SECTR_Member _playerMember;

        private XPlayer Player
        {
            get
            {
                if (_player == null)
                {
                    _player = Utility.GetComponentForType<XPlayer>(gameObject);
                    if (_player == null && debug)
                    {
                        DebugLog.LogWarning(this, "Should always have a player with a PlayerSector - is this a guard?");
                    }

                }
                return _player;
            }
        }

        private XPlayer _player;

        protected void Awake()
        {
            if (sectrMemberPrefab != null)
            {
                // Passing false keeps the prefab's local position, so it sits relative to the
                // player. This must happen in Awake because Start's child lookup depends on it.
                Instantiate(sectrMemberPrefab, transform, false);
            }
        }

        protected void Start()
        {
            if (PlayerMember == null)
            {
                DebugLog.LogError(this, "SECTR_Member not found on player!");
                // Without a member there is no subscription, so this player's sector changes never
                // raise the event.
                return;
            }
            PlayerMember.Changed += OnChangedSector;
        }

        private void OnChangedSector(List<SECTR_Sector> left, List<SECTR_Sector> joined)
        {
            if (joined != null && joined.Count > 0 && debug)
            {
                // Only the first sector of each list is logged.
                DebugLog.Log(this, string.Format("Player joined sector: {0}", joined[0].name));
            }
            if ((left != null) && (left.Count > 0) && debug)
            {
                DebugLog.Log(this, string.Format("Player left sector: {0}", left[0].name));
            }

            // The left and joined lists are passed on unchanged, so listeners may receive null or
            // empty lists.
            if ((Player != null) && (NetworkClient.active))
            {
                EventHandler.ExecuteEvent<uint, SECTR_Member, List<SECTR_Sector>, List<SECTR_Sector>>(Events.GetEventIDString(EventID.PlayerSectorChange), Player.PlayerID, PlayerMember, left, joined);
            }
        }
    }
}
