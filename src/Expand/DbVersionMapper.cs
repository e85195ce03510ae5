/*
 * Fills a static lookup the first time the type is used, pairing each listed version number with a
 * maximum version number.
 */
using System.Collections.Generic;

namespace Expand
{
    public class DbVersionMapper
    {
        public static Dictionary<int, int> DbVersionMax;

        static DbVersionMapper()
        {
            DbVersionMax = new Dictionary<int, int>();
            DbVersionMax.Add(160314, 160314);
            DbVersionMax.Add(160103, 160311);
            DbVersionMax.Add(140103, 160102);
            DbVersionMax.Add(130105, 130105);
        }
    }
}
