/*
 * Named collection of PointChange items, kept both in a list and in a dictionary keyed by int,
 * with first and last visible index fields.
 */
using System.Collections.Generic;

namespace FenreLio
{
    internal class Series
    {
        public int FirstVisibleIdx;
        public int LastVisibleIdx;

        public Series(string name)
        {
            Name = name;
            Map = new Dictionary<int, PointChange>();
            Points = new List<PointChange>();
        }

        public string Name { get; private set; }
        public Dictionary<int, PointChange> Map { get; private set; }
        public List<PointChange> Points { get; private set; }
    }
}
