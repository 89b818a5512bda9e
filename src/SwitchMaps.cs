/*
 * Holds two static string-to-integer lookup tables shared within the assembly.
 */
using System.Collections.Generic;

internal class SwitchMaps
{
    internal static Dictionary<string, int> MapT;
    internal static Dictionary<string, int> MapS;
}
