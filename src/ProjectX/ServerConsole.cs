/*
 * Declares a MonoBehaviour component with no fields or methods.
 */
using UnityEngine;

namespace ProjectX
{
    public class ServerConsole : MonoBehaviour
    {
    }
}
