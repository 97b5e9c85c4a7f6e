/*
 * Extends the base schedule model with a Revit version string and an optional cloud-model flag.
 */
namespace PribeMex.Common.Models
{
    public class RevitScheduleModel : BaseScheduleModel
    {
        public string RevitVersionNumber { get; set; }
        public bool? IsCloudModel { get; set; }
    }
}
