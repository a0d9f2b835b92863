/*
 * Storage driver enums. ControllerTypeEnum and DiskUsageEnum are bit flags, so values combine:
 * Actual|Virtual is 3, and Volume|Cache is 3.
 */
using System;

namespace RST.Types
{
    [Flags]
    public enum ControllerTypeEnum
    {
        ControllerType_Actual = 1,
        ControllerType_Virtual = 2,
        ControllerType_Fake = 4,
    }

    public enum ControllerFlagsEnum
    {
        Ctl_Match_None,
    }

    public enum DiskStateEnum
    {
        State_Normal,
        State_Disconnect,
    }

    [Flags]
    public enum DiskUsageEnum
    {
        Usage_None = 0,
        Usage_Volume = 1,
        Usage_Cache = 2,
    }
}
