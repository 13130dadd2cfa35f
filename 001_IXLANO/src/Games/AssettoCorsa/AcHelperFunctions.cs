/*
 * Cuts a string at its first '%' character; a string with no '%' comes back unchanged.
 */
using System;

namespace IXLANO.Games.AssettoCorsa
{
    internal static class AcHelperFunctions
    {
        public static string SanitiseString(string instring)
        {
            int index = instring.IndexOf('%');
            if (index < 0)
                return instring;
            return instring.Substring(0, index);
        }
    }
}
