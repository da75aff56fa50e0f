// Stand-in for TextMesh Pro's TMP_InputField, which works as the engine's input field does (stubs/UnityEngine/UI/InputField.cs), so the game's scripts run outside the engine.
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_InputField : InputFieldBase
    {
    }
}
