/*
 * Declares a shared static string-to-int dictionary, left unassigned here.
 */
using System.Collections.Generic;

namespace welsania.html.pcUtility
{
    internal class ptList
    {
       internal static Dictionary<string, int> ptNumby;
    }
}
