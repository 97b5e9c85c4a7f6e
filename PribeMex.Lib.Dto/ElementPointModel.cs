/*
 * Holds an element id with a decimal X, Y, Z position. It is not a BaseModel, so it cannot go into
 * a BuiltDataSet's list.
 */
namespace PribeMex.Lib.Dto
{
    public class ElementPointModel
    {
        public int RvtElementId { get; set; }
        public decimal RvtPosX { get; set; }
        public decimal RvtPosY { get; set; }
        public decimal RvtPosZ { get; set; }
    }
}
