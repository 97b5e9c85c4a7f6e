/*
 * Holds a unit factor: one foot is 304.8 millimetres, so multiplying feet by it gives millimetres.
 */
using System.Windows.Media.Media3D;

namespace PribeMex.Revit.Helpers
{
    public static class DefinedConstants
    {
        public const double FeetToMM = 304.8;
    }
}
