/*
 * Places an element, given by GUID, by level, room number and an optional position.
 */
namespace PribeMex.Lib.Dto
{
    public class SpatialLocationModel : BaseModel
    {
        public string RvtGuid { get; set; }

        public string RvtLevel { get; set; }

        /// <summary>
        /// A string here, while ElementDataModel holds RvtElementId as an int.
        /// </summary>
        public string RvtElementId { get; set; }

        public string RoomNumber { get; set; }

        public decimal? RvtPosX { get; set; }

        public decimal? RvtPosY { get; set; }

        public decimal? RvtPosZ { get; set; }
    }
}
