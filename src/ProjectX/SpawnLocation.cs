/*
 * Marks a spawn point in the scene, exposes the VignetteInteractable it is linked to, and logs an
 * error on Awake if none is assigned.
 */
using ProjectX.Interactions;
using UnityEngine;
using Random = UnityEngine.Random;

namespace ProjectX
{
    public class SpawnLocation : MonoBehaviour
    {
        [SerializeField] private VignetteInteractable vignette;

        public VignetteInteractable Vignette => vignette;

        void Awake()
        {
            if (vignette == null)
            {
                Debug.LogErrorFormat(gameObject, "Spawn location {0} is not linked to a vignette!", name);
            }
        }
    }
}
