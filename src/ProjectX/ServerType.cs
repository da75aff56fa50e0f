/*
 * Server kinds as bit flags; All is its own bit, 0x01, not a union of the others.
 */
namespace ProjectX
{
    using System;

    [Flags]
    public enum ServerType
    {
        None = 0,
        All = 0x01,
        Dedicated = 0x02,
        Listen = 0x04,
        Relay = 0x08,
        Lan = 0x10,
        Arcade = 0x20,
        DedicatedLAN = 0x40,
    }
}
