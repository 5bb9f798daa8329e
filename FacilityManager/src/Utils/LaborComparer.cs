/*
 * Treats two labor view models as equal when both LaborId and WorkType match, for distinct, set or
 * dictionary use.
 */
using System;
using System.Collections.Generic;
using FacilityManager.Interfaces;

namespace FacilityManager.Utils
{
    public class LaborComparer : IEqualityComparer<ILaborVM>
    {
        public bool Equals(ILaborVM x, ILaborVM y)
        {
            if (Object.ReferenceEquals(x, y))
            {
                return true;
            }

            if (x == null || y == null)
            {
                return false;
            }

            return x.LaborId == y.LaborId && x.WorkType == y.WorkType;
        }

        public int GetHashCode(ILaborVM labor)
        {
            if (labor == null)
            {
                return 0;
            }

            // OR-combining the two hashes keeps equal items on equal hashes; a null item hashes to
            // 0.
            return labor.LaborId.GetHashCode() | labor.WorkType.GetHashCode();
        }
    }
}
