/*
 * Limits a networked object's visibility to the client of one player, identified by a net ID that
 * the server assigns and a SyncVar carries to clients.
 */
using ProjectX.Player;
using UnityEngine;
using UnityEngine.Networking;
using SELDELOR.Utils;

namespace ProjectX.Networking
{
	public class NetVisOwnerOnly : NetworkBehaviour
	{
		[SyncVar]
		private uint ownerID;
		public uint OwnerID { get { return ownerID; } }

		[Server]
		public void SetOwnerID(uint ID)
		{
			// Only assigns the ID, so the observer set changes only when OnRebuildObservers next
			// runs.
			ownerID = ID;
		}

		public override bool OnCheckObserver(NetworkConnection conn)
		{
			// Always return false as we want to only notify the server and owner!
			return false;
		}

		public override bool OnRebuildObservers(System.Collections.Generic.HashSet<NetworkConnection> observers, bool initialize)
		{
			// An ID of zero means no owner has been set, so false is returned and the default
			// observer handling applies.
			if (ownerID > 0)
			{
				observers.Clear();

				// If the owner cannot be found, the set stays empty after Clear and no client
				// observes the object.
				XPlayer owner = Singleton<PlayerManager>.Instance.GetPlayerByNetId(ownerID);

				if (owner != null)
				{
					observers.Add(owner.connectionToClient);
				}
				else
				{
					Debug.LogErrorFormat("Failed to rebuild observers correctly for {0} as we could not get our owner player {1}!", name, ownerID);
				}

				// True tells the networking layer that this set replaces the default observers.
				return true;
			}

			return false;
		}
	}
}
