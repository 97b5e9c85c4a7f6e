/*
 * Room row on top of ElementDataModel, adding number, name, workset, level, position and link
 * instance.
 */
namespace PribeMex.Lib.Dto
{
    public class RoomModel : ElementDataModel
    {
        public string RoomNumber { get; set; }

        public string RoomName { get; set; }

        public string RevitWorkSet { get; set; }

        public string RevitLevel { get; set; }

        /// <summary>
        /// These use the RevitPos prefix instead of ElementModel's RvtPos names and are declared in
        /// Y, X, Z order, so any mapping by name must use these exact spellings.
        /// </summary>
        public decimal RevitPosY { get; set; }

        public decimal RevitPosX { get; set; }

        public decimal RevitPosZ { get; set; }

        public int LinkInstanceId { get; set; }

        public string LinkInstanceName { get; set; }
    }
}
