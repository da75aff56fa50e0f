/*
 * Stands in for an asset load when the object is already in hand: it is finished from the start,
 * never needs updating, and hands back the object it was built with.
 */
using UnityEngine;

namespace SELDELOR.Tools.AssetBundles
{
    public class AssetBundleLoadAssetOperationSimulation : AssetBundleLoadAssetOperation
    {
        private UnityEngine.Object m_SimulatedObject;

        public AssetBundleLoadAssetOperationSimulation(UnityEngine.Object simulatedObject)
        {
            m_SimulatedObject = simulatedObject;
        }

        public override T GetAsset<T>()
        {
            // A type mismatch gives null rather than an exception.
            return m_SimulatedObject as T;
        }

        public override bool Update()
        {
            return false;
        }

        public override bool IsDone()
        {
            return true;
        }
    }
}
