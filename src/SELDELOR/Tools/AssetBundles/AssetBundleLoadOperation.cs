/*
 * Base types for asset bundle loads. Operations are enumerators so a coroutine can yield one;
 * MoveNext keeps the coroutine waiting until IsDone turns true, while Update is driven separately.
 */
using System;
using System.Collections;
using UnityEngine;
namespace SELDELOR.Tools.AssetBundles
{
    public abstract class AssetBundleLoadOperation : IEnumerator
    {
        public object Current
        {
            get
            {
                return null;
            }
        }

        public bool MoveNext()
        {
            return !IsDone();
        }

        public void Reset()
        {}

        public abstract bool Update();

        public abstract bool IsDone();
    }

    public abstract class AssetBundleLoadAssetOperation : AssetBundleLoadOperation
    {
        /// <summary>
        /// Returns the loaded asset as T.
        /// </summary>
        public abstract T GetAsset<T>() where T : UnityEngine.Object;
    }
}
