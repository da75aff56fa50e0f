/*
 * Fires the trigger delegate when the local player leaves this collider, or when the player
 * respawns after entering it. Entering subscribes to the player's respawn event; leaving or a
 * respawn unsubscribes.
 */
using UnityEngine;
using SELDELOR.Utils;
using SELDELOR.EventSystem;
using Opsive.ThirdPersonController;
using ProjectX.Player;
using ProjectX.EventSystem;


[DisallowMultipleComponent]
public class XAKTriggerExit_LocalPlayer : AkTriggerBase
{
	
	[SerializeField]
	bool debug;
    /// <summary>
    /// True while subscribed to the respawn event. It stops repeated enters from subscribing more
    /// than once.
    /// </summary>
    bool listeningForRespawn;
    static GameObject	playerObject = null;
    
    void OnTriggerExit(Collider in_other)
	{
		if(playerObject == null)
		{
			XPlayer player =  PlayerManager.Instance.GetLocalPlayer();
			if(player != null)
				playerObject = player.gameObject;
		}
		if(in_other.gameObject == playerObject)
		{
			
			if(listeningForRespawn)
			{
				EventHandler.UnregisterEvent(playerObject.gameObject, Events.GetEventIDString(EventID.OnRespawn), OnRespawn);
				listeningForRespawn = false;
			}

			

			//Ensure that the player actually filled out this field
			if (triggerDelegate != null)
			{
				if (debug)
				{
					DebugLog.Log(this, "OnTriggerExit Called");
				}
				triggerDelegate(in_other.gameObject);
			}
		}
		
	}

	void OnTriggerEnter(Collider in_other)
	{
		if(playerObject == null)
		{
			XPlayer player =  PlayerManager.Instance.GetLocalPlayer();
			if(player != null)
				playerObject = player.gameObject;
		}
		if(in_other.gameObject == playerObject)
		{
			// Subscribes only if not already listening. A second enter without an exit in between
			// does nothing.
			if(!listeningForRespawn)
			{
				if (debug)
				{
					DebugLog.Log(this, "OnTriggerEnter Called");
				}

				listeningForRespawn = true;
				EventHandler.RegisterEvent(playerObject.gameObject, Events.GetEventIDString(EventID.OnRespawn), OnRespawn);
			}
		}
	}

	/// <summary>
	/// A respawn inside the volume is treated like leaving it; the method then unsubscribes until
	/// the next enter.
	/// </summary>
	void OnRespawn()
	{
		if (triggerDelegate != null) {

			if (debug) {
				DebugLog.Log(this, "OnRespawn Called");
			}

			triggerDelegate(playerObject.gameObject);
		}

		if(listeningForRespawn)
		{
			EventHandler.UnregisterEvent(playerObject.gameObject, Events.GetEventIDString(EventID.OnRespawn), OnRespawn);
			listeningForRespawn = false;
		}

	}
}
