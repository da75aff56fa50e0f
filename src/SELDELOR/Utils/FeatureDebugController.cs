/*
 * A Unity component whose Start and OnDestroy callbacks have empty bodies.
 */
using UnityEngine;

namespace SELDELOR.Utils
{
    public class FeatureDebugController : MonoBehaviour
    {
        void Start()
        {

        }

        void OnDestroy()
        {

        }
    }
}
