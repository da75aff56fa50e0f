using UnityEngine;

namespace ProjectX.Interactions
{
    /// <summary>
    /// Both Unity message methods have empty bodies, so adding this component changes no behaviour.
    /// </summary>
    public class WhimManager : MonoBehaviour
    {
        // Use this for initialization
        void Start()
        {
            
        }
        
        // Update is called once per frame
        void Update()
        {
            
        }
    }
}
