/*
 * Log entry for one extraction run. The constructor sets its identity and start data, and
 * BuiltDataSet later adds the file, element count and completion time.
 */
using System;

namespace PribeMex.Lib.Dto
{
    public class RvtExtractLogModel : BaseModel
    {
        public int FileId { get; set; }

        public string RvtCrawlKey { get; set; }

        public int RvtElementCount { get; set; }

        public string RvtCrawlNote { get; set; }

        public string RvtCollectorScope { get; set; }

        public string RvtElemFilter { get; set; }

        public DateTime DateCreated { get; set; }

        public DateTime DateCompleted { get; set; }

        public string CustomData { get; set; }

        public string FilterNote { get; set; }

        /// <summary>
        /// A nullable link id that stays null unless it is assigned.
        /// </summary>
        public int? LinkInstanceId { get; set; }
        public int DataDropId { get; set; }

        /// <summary>
        /// There is no parameterless constructor, so every log needs a data drop id. The
        /// constructor sets a new GUID string as the crawl key, a fixed note text and the creation
        /// time in UTC.
        /// </summary>
        public RvtExtractLogModel(int dataDropId)
        {
            DataDropId = dataDropId;
            RvtCrawlKey = Guid.NewGuid().ToString();
            RvtCrawlNote = "Completed SQL Import";
            DateCreated = DateTime.UtcNow;
        }
    }
}
