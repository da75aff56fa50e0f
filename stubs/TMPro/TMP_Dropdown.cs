// Stand-in for TextMesh Pro's TMP_Dropdown, which works as the engine's dropdown does (stubs/UnityEngine/UI/Dropdown.cs), so the game's scripts run outside the engine.
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Dropdown : DropdownBase
    {
    }
}
