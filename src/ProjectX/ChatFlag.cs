/*
 * Chat channel bit flags that combine, so SAY | TEAM is 0x28.
 */
namespace ProjectX
{
    using System;

    [Flags]
    public enum ChatFlag
    {
        NONE = 0,
        PASSENGER = 0x01,
        IDENTITY = 0x02,
        YELL = 0x04,
        SAY = 0x08,
        WHISPER = 0x10,
        TEAM = 0x20,
    }
}
