/*
 * UI message tones, and a serializable pair tying a tone to its panel element. VeryGood (2) comes
 * before Good (3), so the numbers don't rank tone; Total is 7.
 */
namespace SELDELOR.UI
{
    using System;
    
    public enum MessageInfoType
    {
        None,
        Neutral,
        VeryGood,
        Good,
        Bad,
        VeryBad,
        Terminus,

        Total
    }

    [Serializable]
    public struct MessageInfoElement
    {
        public MessageInfoType messageInfoType;
        public UIMessagePanelInfoElement uiElement;
    }
}
