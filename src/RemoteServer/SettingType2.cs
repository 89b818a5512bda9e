/*
 * Lists the kinds a setting value can take, ending with None.
 */
using System;

namespace RemoteServer
{
    public enum SettingType2
    {
        Int,
        Bool,
        String,
        Keys,
        Enum,
        None
    }
}
