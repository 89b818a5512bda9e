/*
 * Holds one setting entry: a string key and value plus its SettingType2.
 */
using System;

namespace RemoteServer
{
    public class Setting2
    {
        public string Key { get; set; }
        public string Value { get; set; }
        public SettingType2 Type { get; set; }
    }
}
