/*
 * Kills any object that enters this trigger volume while on the player or bot layer, by raising
 * the Opsive Die event on it with a kill record typed as a death-trigger kill. OnTriggerEnter
 * filters by layer and KillCharacter builds and sends the record; what dying means is up to the
 * Die handlers on that object.
 */
using UnityEngine;
using Opsive.ThirdPersonController;
using ProjectX;
using ProjectX.CoreGameLoop;
using ProjectX.Weapons;

namespace ProjectX
{
    /// <summary>
    /// Component for death zone trigger volumes.  Will killany character/bot that enters this trigger.
    /// </summary>
    public class DeathZoneTrigger : MonoBehaviour
    {
        public static bool debug = false;

        /// <summary>
        /// Only the entering collider's own object layer is compared, so a collider on a child in
        /// another layer is ignored even when its character root is on a listed layer.
        /// </summary>
        const int PlayerLayer = 13;
        const int BotLayer = 10;

        public DeathZoneTrigger()
        {
        }


        private void OnTriggerEnter(Collider colliider)
        {
            if (colliider != null && colliider.gameObject != null)
            {
                if (colliider.gameObject.layer == PlayerLayer ||
                    colliider.gameObject.layer == BotLayer)
                {
                    KillCharacter(colliider.gameObject);
                }
            }
        }

        void KillCharacter(GameObject characterObj)
        {
            if (debug)
            {
                Debug.LogFormat(characterObj, "DeathZoneTrigger::KillCharacter - Character: {0}", characterObj.name);
            }

            KillData data = new KillData();

            data.killerID = 0;
            data.deceasedID = 0;
            data.weaponType = WeaponType.None;
            data.killType = KillType.KILL_DEATH_TRIGGER;

            EventHandler.ExecuteEvent<KillData>(characterObj, EventSystem.Events.GetEventIDString(EventSystem.EventID.Die), data);
        }
    }
}
