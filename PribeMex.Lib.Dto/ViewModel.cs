/*
 * View row with its name, sheet information, crop box bounds, elevation and link instance.
 */
namespace PribeMex.Lib.Dto
{
    public class ViewModel : ElementDataModel
    {
        public string ViewSheetInfo { get; set; }

        public string ViewName { get; set; }

        public string SheetNumber { get; set; }

        /// <summary>
        /// The crop box is stored as min and max corners on all three axes; each value is a decimal
        /// that defaults to zero.
        /// </summary>
        public decimal ViewCropMinX { get; set; }

        public decimal ViewCropMinY { get; set; }

        public decimal ViewCropMinZ { get; set; }

        public decimal ViewCropMaxX { get; set; }

        public decimal ViewCropMaxY { get; set; }

        public decimal ViewCropMaxZ { get; set; }

        public decimal ViewElevation { get; set; }

        public int LinkInstanceId { get; set; }

        public string LinkInstanceName { get; set; }

        /// <summary>
        /// Nullable, so an unknown value stays distinct from false.
        /// </summary>
        public bool? IsTemplate { get; set; }
    }
}
