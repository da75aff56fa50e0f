/*
 * Records which networked interactor, if any, occupies an interaction point at a given transform.
 * SetInteractor stores the ID and marks the point used, and ClearInteractor resets it to
 * NetworkInstanceId.Invalid and unused, so the two fields always change together.
 */
using System;
using SELDELOR;
using SELDELOR.Utils;
using UnityEngine.Networking;
namespace ProjectX.Interactions
{
    [Serializable]
    public class InteractPoint
    {
        public UnityEngine.Transform transform;
        private bool isUsed = false;
        private NetworkInstanceId interactor = NetworkInstanceId.Invalid;

        public NetworkInstanceId Interactor
        {
            get
            {
                return interactor;
            }
        }

        public bool IsUsed
        {
            get
            {
                return isUsed;
            }
        }

        public void SetInteractor(NetworkInstanceId interactor)
        {
            this.interactor = interactor;
            isUsed = true;
        }

        public void ClearInteractor()
        {
            interactor = NetworkInstanceId.Invalid;
            isUsed = false;
        }
    }
}
