/*
 * Gives other code a reference point for an object. That point is the object's own position, a
 * fixed chest height above it, or the position object of an attached server or client ragdoll.
 */
using ProjectX.Ragdoll;
using UnityEngine;

namespace ProjectX
{
    public class OffsetPosition : MonoBehaviour
    {
        [SerializeField]
        private OffsetType offsetType = OffsetType.None;

        private XRagdoll _ragdoll;
        private XClientRagdoll _clientRagdoll;
        /// <summary>
        /// Looks up the component on first use and caches it; while none is found, each access
        /// searches again.
        /// </summary>
        private XRagdoll Ragdoll
        {
            get
            {
                if (_ragdoll == null)
                    _ragdoll = GetComponent<XRagdoll>();
                return _ragdoll;
            }
        }

        private XClientRagdoll ClientRagdoll
        {
            get
            {
                if (_clientRagdoll == null)
                    _clientRagdoll = GetComponent<XClientRagdoll>();
                return _clientRagdoll;
            }
        }

        public Vector3 GetOffsetPosition()
        {
            switch (offsetType)
            {
                case OffsetType.ChestPosition:
                    return transform.position + SharedDefs.ChestOffset;
                case OffsetType.RagdollInteractionPosition:
                    // The server ragdoll is preferred when both components are present.
                    if (Ragdoll != null)
                    {
                        return Ragdoll.GetPositionObj().position;
                    }
                    if (ClientRagdoll != null)
                    {
                        return ClientRagdoll.GetPositionObj().position;
                    }
                    Debug.LogErrorFormat(gameObject, "AlternatePosition set to {0} on {1} has no Ragdoll component.",
                        offsetType.ToString(), name);
                    // Falling back to None makes later calls skip the lookup and the error and
                    // just return the transform position.
                    offsetType = OffsetType.None;
                    break;
            }
            return transform.position;
        }

        private enum OffsetType
        {
            None,
            ChestPosition,
            RagdollInteractionPosition,
        }
    }
}
