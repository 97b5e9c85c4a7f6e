/*
 * Treats two element parameter records as equal when parameter id, instance-or-type flag and GUID
 * all match, so hash-based collections collapse such duplicates.
 */
using System.Collections.Generic;
using PribeMex.Lib.Dto;

namespace PribeMex.Revit.DataBuilders
{
    internal class ElementParameterComparer : IEqualityComparer<ElementParameterModel>
    {
        public bool Equals(ElementParameterModel x, ElementParameterModel y)
        {
            if (x == null || y == null) return false;
            return x.ParameterId.Equals(y.ParameterId)
                   && x.InstanceOrType.Equals(y.InstanceOrType)
                   && x.RvtGuid.Equals(y.RvtGuid);
        }

        public int GetHashCode(ElementParameterModel obj)
        {
            // Hashes only the three fields Equals compares, combined by XOR.
            return obj.ParameterId.GetHashCode()
                   ^ obj.InstanceOrType.GetHashCode()
                   ^ obj.RvtGuid.GetHashCode();
        }
    }
}
