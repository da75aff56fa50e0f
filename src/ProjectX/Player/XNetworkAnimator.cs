/*
 * Mirrors two animator float parameters, horizontal and forward input, from the server to clients.
 * Init runs once, from whichever of OnStartServer or OnStartClient comes first. It maps each
 * DefaultAnimFloats value to its animator hash and gives it a slot at the same index in the local
 * cache and, on the server, in the synchronised list. On the server a coroutine polls the animator
 * and writes each changed value into the list, which is sent to clients. Clients apply list
 * changes to their own Animator through OnAnimFloatChanged, and OnSerialize and OnDeserialize
 * carry the list at spawn and whenever its dirty bit is set.
 */
using UnityEngine;
using UnityEngine.Networking;
using System.Collections;
using System.Collections.Generic;
using Opsive.ThirdPersonController;
using SELDELOR.Utils;

namespace ProjectX.Player
{
	public class XNetworkAnimator : NetworkBehaviour
	{
		public bool debug = false;

		/// <summary>
		/// Keeps a host, which gets both OnStartServer and OnStartClient, from setting up twice. It
		/// also gates the list callback, the coroutine's work and Reset.
		/// </summary>
		private bool initialised = false;

		/// <summary>
		/// Each member's integer is its index in animatorNetFloats and animatorFloats, so the
		/// declaration order is the list layout and must match on every peer.
		/// </summary>
		private enum DefaultAnimFloats
		{
			HorizontalInput,
			ForwardInput,
		}
		private static int s_HorizontalInputHash = Animator.StringToHash("Horizontal Input");
		private static int s_ForwardInputHash = Animator.StringToHash("Forward Input");

        private Vector3 _velocity;

        protected Animator _Animator;
		/// <summary>
		/// Looks on this object first, then in its children. The result is cached once found and
		/// searched for again on each access while none exists.
		/// </summary>
		public Animator m_Animator { get { if (_Animator == null) { _Animator = GetComponent<Animator>(); if (_Animator == null) { _Animator = GetComponentInChildren<Animator>(); } } return _Animator; } }

		private static int kListanimatorNetFloats;
		/// <summary>
		/// Synchronised values indexed by DefaultAnimFloats. Only the server adds entries, and
		/// clients receive them.
		/// </summary>
		private SyncListFloat animatorNetFloats = new SyncListFloat();

        public float clientAnimUpdateRate = 0.1f;
		public float clientAnimControllerUpdateRate = 0.1f;
		public float serverAnimUpdateRate = 0.1f;

        private Dictionary<DefaultAnimFloats, int> defaultAnimFloatHashData = new Dictionary<DefaultAnimFloats, int>();
		/// <summary>
		/// The server's last value read from the animator for each parameter, used to detect
		/// changes between polls.
		/// </summary>
		private List<float> animatorFloats = new List<float>();

        //CLIENT
        public override void OnStartClient()
        {
            base.OnStartClient();
			Init();
        }

		//SERVER
		public override void OnStartServer()
		{
			base.OnStartServer();
			Init();
		}

		private void Init()
		{
			if (!initialised)
			{
				if (debug)
				{
					DebugLog.Log(this, "Init");
				}

				foreach (DefaultAnimFloats animParam in System.Enum.GetValues(typeof(DefaultAnimFloats)))
				{
					// int.MaxValue marks a member with no case below. Such a member gets list
					// slots but no dictionary entry, so a new enum member needs a case here or
					// HandleAnimFloatChanged will throw on its lookup.
					int animatorParamId = int.MaxValue;
					switch (animParam)
					{
						case DefaultAnimFloats.HorizontalInput:
							animatorParamId = s_HorizontalInputHash;
							break;
						case DefaultAnimFloats.ForwardInput:
							animatorParamId = s_ForwardInputHash;
							break;

					}
					if (animatorParamId != int.MaxValue)
					{
						defaultAnimFloatHashData.Add(animParam, animatorParamId);
					}

					animatorFloats.Add(0);

					if(isServer)
					{
						animatorNetFloats.Add(0);
					}
				}

				// Set only now, so values that arrived with the spawn data before Init did not
				// fire it. ForceUpdateAnimator below applies those on a pure client.
				animatorNetFloats.Callback = OnAnimFloatChanged;


				// Started on clients too, but it only does work where isServer is true.
				StartCoroutine(UpdateAnims());

				initialised = true;

				if (isClient && !isServer)
				{
					ForceUpdateAnimator();
				}
			}
		}

        [Client]
		private void OnAnimFloatChanged(SyncList<float>.Operation op, int index)
		{
			if (!NetworkClient.active)
			{
				Debug.LogWarning("[Client] function 'System.Void ProjectX.Player.XNetworkAnimator::OnAnimFloatChanged(UnityEngine.Networking.SyncList`1/Operation<System.Single>,System.Int32)' called on server");
			}
			else
			{
				if (initialised && !isServer)
				{
					if (debug)
					{
						DebugLog.Log(this, "OnAnimFloatChanged - OP: " + op.ToString() + ", Index: " + index);
					}

					// The cast from index to parameter relies on the enum and list alignment set
					// up in Init.
					DefaultAnimFloats animParam = (DefaultAnimFloats)index;
					HandleAnimFloatChanged(animParam);
				}
			}
		}

		private void HandleAnimFloatChanged(DefaultAnimFloats animParam)
		{
			int animatorParamId = defaultAnimFloatHashData[animParam];
			if (debug)
			{
				DebugLog.Log(this, "HandleAnimFloatChanged - Param: " + animParam.ToString() + ", New Val: " + animatorNetFloats[(int)animParam]);
			}
			m_Animator.SetFloat(animatorParamId, animatorNetFloats[(int)animParam]);
		}

        [Client]
		private void ForceUpdateAnimator()
		{
            if (!NetworkClient.active)
            {
                Debug.LogWarning("[Client] function 'System.Void ProjectX.Player.XNetworkAnimator::ForceUpdateAnimator()' called on server");
            }
            else
            {

				if (debug)
				{
					DebugLog.Log(this, "ForceUpdateAnimator");
				}

				for (int animIndex = 0; animIndex < animatorNetFloats.Count; animIndex++)
				{
					OnAnimFloatChanged(SyncList<float>.Operation.OP_SET, animIndex);
				}
            }
		}

		IEnumerator UpdateAnims()
		{
			// The period comes from clientAnimUpdateRate, read once here, so later changes to the
			// field do not alter it. At 0.1 the server checks about ten times a second.
			WaitForSeconds animUpdateWait = new WaitForSeconds(clientAnimUpdateRate);
			List<DefaultAnimFloats> defaultAnimFloatKeys = new List<DefaultAnimFloats>(defaultAnimFloatHashData.Keys);

			while (true)
			{
				if (initialised)
				{
					// Server
					if (isServer)
					{
						for (int animKeyIndex = 0; animKeyIndex < defaultAnimFloatKeys.Count; animKeyIndex++)
						{
							DefaultAnimFloats animParam = defaultAnimFloatKeys[animKeyIndex];

							int animatorParamId = defaultAnimFloatHashData[animParam];
							float newVal = m_Animator.GetFloat(animatorParamId);

							// Exact float comparison means any change at all, however small, leads
							// to a list write and a message to clients.
							if (newVal != animatorFloats[(int)animParam])
							{
								if (debug)
								{
									DebugLog.Log(this, "UpdateAnims - Float Changed: " + animParam.ToString() + ", Old Val: " + animatorFloats[(int)animParam] + ", New Val: " + newVal);
								}
								animatorFloats[(int)animParam] = newVal;

								ServerUpdateDefaultFloat(animParam, newVal);
							}
						}
					}
				}

				yield return animUpdateWait;
			}
		}

        [Server]
		private void ServerUpdateDefaultFloat(DefaultAnimFloats animParam, float newVal)
		{
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Void ProjectX.Player.XNetworkAnimator::ServerUpdateDefaultFloat(ProjectX.Player.XNetworkAnimator/DefaultAnimFloats,System.Single)' called on client");
            }
            else
            {
                // Writing only on a real difference keeps the list from being marked dirty with no
                // change. After the write the server reapplies the value to its own Animator,
                // because OnAnimFloatChanged skips the server.
                if (animatorNetFloats[(int)animParam] != newVal)
                {
                    if (debug)
                    {
                        DebugLog.Log(this, "ServerUpdateDefaultFloat - Float Changed: " + animParam.ToString() + ", Old Val: " + animatorNetFloats[(int)animParam] + ", New Val: " + newVal);
                    }
                    animatorNetFloats[(int)animParam] = newVal;

                    HandleAnimFloatChanged(animParam);
                }
            }
		}

		/// <summary>
		/// Reapplies every synced value to the animator on clients. Unity also calls a method named
		/// Reset in the editor, and before Init that only logs.
		/// </summary>
		public void Reset()
		{
			if (debug)
			{
				DebugLog.Log(this, "Reset");
			}

			if (initialised && isClient)
			{
				for (int animIndex = 0; animIndex < animatorNetFloats.Count; animIndex++)
				{
					DefaultAnimFloats animParam = (DefaultAnimFloats)animIndex;
					HandleAnimFloatChanged(animParam);
				}
			}
		}

		/// <summary>
		/// Registers the list's id and handler so incoming list messages reach
		/// InvokeSyncListanimatorNetFloats.
		/// </summary>
		static XNetworkAnimator()
		{
			kListanimatorNetFloats = -1497495794;
			NetworkBehaviour.RegisterSyncListDelegate(typeof(XNetworkAnimator), kListanimatorNetFloats, new NetworkBehaviour.CmdDelegate(InvokeSyncListanimatorNetFloats));
			NetworkCRC.RegisterBehaviour("XNetworkAnimator", 0);
		}

        private void UNetVersion()
        {
        }

        /// <summary>
        /// HandleMsg applies the change to the client's list, which fires Callback once Init has
        /// set it.
        /// </summary>
        protected static void InvokeSyncListanimatorNetFloats(NetworkBehaviour obj, NetworkReader reader)
        {
            if (!NetworkClient.active)
            {
                Debug.LogError("SyncList animatorNetFloats called on server.");
                return;
            }
            ((XNetworkAnimator)obj).animatorNetFloats.HandleMsg(reader);
        }
        private void Awake()
        {
			// Binds the list to this behaviour and its id before Init adds any entries, so
			// server-side writes can be sent.
			this.animatorNetFloats.InitializeBehaviour(this, XNetworkAnimator.kListanimatorNetFloats);
        }

		/// <summary>
		/// On forceAll the whole list is written and true is returned. Otherwise the dirty mask is
		/// always written first, then the list when bit 1 is set. For example, mask 1 writes the
		/// mask and then the list and returns true, while mask 0 writes only the mask and returns
		/// false.
		/// </summary>
		public override bool OnSerialize(NetworkWriter writer, bool forceAll)
		{
			bool flag = default(bool);
			if (forceAll)
			{
				SyncListFloat.WriteInstance(writer, this.animatorNetFloats);
				flag = true;
				return flag;
			}
			bool flag2 = false;
			if ((base.syncVarDirtyBits & 1u) != 0u)
			{
				if (!flag2)
				{
					writer.WritePackedUInt32(base.syncVarDirtyBits);
					flag2 = true;
				}
				SyncListFloat.WriteInstance(writer, this.animatorNetFloats);
			}
			if (!flag2)
			{
				writer.WritePackedUInt32(base.syncVarDirtyBits);
			}
			return flag2;
		}

		/// <summary>
		/// Must read in the order OnSerialize writes: the whole list on the initial state,
		/// otherwise the mask and then the list only if bit 1 is set.
		/// </summary>
		public override void OnDeserialize(NetworkReader reader, bool initialState)
		{
			if (initialState)
			{
				SyncListFloat.ReadReference(reader, this.animatorNetFloats);
				return;
			}
			int num = (int)reader.ReadPackedUInt32();
			if ((num & 1) != 0)
			{
				SyncListFloat.ReadReference(reader, this.animatorNetFloats);
			}
		}
	}
}
