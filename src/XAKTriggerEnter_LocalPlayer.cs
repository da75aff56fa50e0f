/*
 * Fires the inherited trigger delegate when the local player's GameObject enters this collider,
 * and ignores every other collider.
 */
using UnityEngine;

using SELDELOR.Utils;
using SELDELOR.EventSystem;
using Opsive.ThirdPersonController;
using ProjectX.Player;
using ProjectX.EventSystem;


[DisallowMultipleComponent]
public class XAKTriggerEnter_LocalPlayer : AkTriggerBase
{
	
	[SerializeField]
	bool debug = false;
    /// <summary>
    /// Shared by all instances and looked up lazily from PlayerManager. It stays null, and the
    /// lookup repeats, until a local player exists.
    /// </summary>
    static GameObject	playerObject = null;
    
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
			
			if (debug)
			{
				DebugLog.Log(this, "OnTriggerEnter Called");
			}
			if(triggerDelegate != null)
				triggerDelegate(in_other.gameObject);
		}
		
	}
}
