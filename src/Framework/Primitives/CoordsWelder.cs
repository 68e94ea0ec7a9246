using System;
using System.Collections.Generic;
using Selmevex.Core.Framework.Utility.Math;

namespace Selmevex.Core.Framework.Primitives
{
    /// <summary>
    /// Finds coordinates with bitwise-equal components (-0 and 0 count as equal).
    /// </summary>
    internal static class CoordsWelder
    {
        /// <summary>
        /// Maps each coordinate to the index of the first bitwise-equal one; the first ones keep
        /// their order in survivors.
        /// </summary>
        public static int[] Weld(IList<Coords3f> coords, List<Coords3f> survivors)
        {
            var firstIndex = new Dictionary<(int, int, int), int>();
            var map = new int[coords.Count];
            for (int i = 0; i < coords.Count; i++)
            {
                var key = (Bits(coords[i].x), Bits(coords[i].y), Bits(coords[i].z));
                if (!firstIndex.TryGetValue(key, out int index))
                {
                    index = survivors.Count;
                    firstIndex.Add(key, index);
                    survivors.Add(coords[i]);
                }
                map[i] = index;
            }
            return map;
        }

        private static int Bits(float value)
        {
            if (value == 0f)
            {
                value = 0f;
            }
            return BitConverter.ToInt32(BitConverter.GetBytes(value), 0);
        }
    }
}
