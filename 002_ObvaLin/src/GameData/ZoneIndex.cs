/*
 * Pairs a zone number with a lot number inside that zone as a value type, with equality and an
 * ordering by zone first, then lot.
 */
using System;
using System.Collections.Generic;

namespace ObvaLin.GameData {
    [Serializable]
    public struct ZoneIndex : IEquatable<ZoneIndex>, IComparable<ZoneIndex>
    {
        public int zone;
        public int lot;
        
        class Comparer : IComparer<ZoneIndex>
        {
            public int Compare(ZoneIndex x, ZoneIndex y)
            {
                // Same ordering as CompareTo; the subtraction relies on both values being small
                // indices, like the tables', so the difference can't overflow.
                int result = x.zone - y.zone;
                return (result != 0 ? result : x.lot - y.lot);
            }
        }
        public static readonly IComparer<ZoneIndex> comparer = new Comparer();
        
        public override int GetHashCode()
        {
            // XOR lets swapped pairs collide, so (1, 2) and (2, 1) both hash to 3; Equals still
            // tells them apart.
            return zone ^ lot;
        }
        public override bool Equals(object obj)
        { 
            if (obj == null || !(obj is ZoneIndex)) {
                return false;
            }
            var r = (ZoneIndex)obj;
            return zone == r.zone && lot == r.lot;
        }
        public bool Equals(ZoneIndex other)
        {
            return zone == other.zone && lot == other.lot;
        }
        public int CompareTo(ZoneIndex other)
        {
            int result = zone - other.zone;
            return (result != 0 ? result : lot - other.lot);
        }

        public static bool operator ==(ZoneIndex x, ZoneIndex y)
        {
            return x.zone == y.zone && x.lot == y.lot;
        }
        public static bool operator !=(ZoneIndex x, ZoneIndex y)
        {
            return x.zone != y.zone || x.lot != y.lot;
        }
    }
}
