/*
 * Finds no language for any code: it returns an empty string and false.
 */
using UnityEngine;

public class FWindowsLCIDLookup
{
    public static bool TryGetLanguage(int cultureCode, out string lang)
    {
        lang = string.Empty;
        return false;
    }
}
