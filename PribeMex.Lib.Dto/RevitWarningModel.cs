/*
 * Holds one Revit warning on an element: its description, resolution, severity and the number of
 * additional elements it involves.
 */
namespace PribeMex.Lib.Dto
{
    public class RevitWarningModel : BaseModel
    {
        public string RvtGuid { get; set; }

        public string WarningGuid { get; set; }

        public string Description { get; set; }

        public string Resolution { get; set; }

        public string Severity { get; set; }

        public int AdditionalElementCount { get; set; }

        public int RvtElementId { get; set; }

        /// <summary>
        /// False unless it is set explicitly.
        /// </summary>
        public bool IsLatestData { get; set; }
    }
}
