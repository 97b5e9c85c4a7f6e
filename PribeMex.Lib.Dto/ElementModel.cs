/*
 * Extends ElementDataModel into a full element row: whether it is an in-place family, its link
 * instance, IFC GUID, position, assembly, asset and designation codes, comments and mark, system
 * fields, type text and workset.
 */
namespace PribeMex.Lib.Dto
{
    public class ElementModel : ElementDataModel
    {
        public bool IsInPlaceFamily { get; set; }

        /// <summary>
        /// LinkInstanceId and LinkInstanceName are declared again on RoomModel, SheetModel and
        /// ViewModel rather than in the shared base.
        /// </summary>
        public int LinkInstanceId { get; set; }

        public string LinkInstanceName { get; set; }

        public string IFCGuid { get; set; }

        /// <summary>
        /// LocatorPt is text, kept apart from the numeric RvtPosX, RvtPosY and RvtPosZ below.
        /// </summary>
        public string LocatorPt { get; set; }

        public string RvtAssemblyCode { get; set; }

        public string RvtAssetCode { get; set; }

        public string RvtDesignationCode { get; set; }

        public string RvtElemComments { get; set; }

        public string RvtElemMark { get; set; }

        public string RvtElemName { get; set; }

        public string RvtKeynote { get; set; }

        /// <summary>
        /// Coordinates are non-nullable decimals, so unset values read as zero, unlike the nullable
        /// coordinates of GridIntersectModel and SpatialLocationModel.
        /// </summary>
        public decimal RvtPosX { get; set; }

        public decimal RvtPosY { get; set; }

        public decimal RvtPosZ { get; set; }

        public string RvtSysAbbrev { get; set; }

        public string RvtSysName { get; set; }

        public string RvtSysClass { get; set; }

        public string RvtSysType { get; set; }

        public string RvtTypeComments { get; set; }

        public string RvtTypeDescription { get; set; }

        public string RvtTypeMark { get; set; }

        public string RvtWorkset { get; set; }
    }
}
