/*
 * Links an element in one file to a monitored element in another file, each given by file id and
 * element id.
 */
namespace PribeMex.Lib.Dto
{
    public class MonitoredElementModel : BaseModel
    {
        /// <summary>
        /// A new instance has Status Current, because Current is the enum's zero value.
        /// </summary>
        public enum MonitoredStatus { Current, Linked}

        public int ThisFileId { get; set; }
        public int ThisElementId { get; set; }
        public int MonitoredFileId { get; set; }
        public int MonitoredElementId { get; set; }
        public MonitoredStatus Status { get; set; }
    }
}
