/*
 * Holds one IFC element by STEP id and GlobalId, with a name, a category and a crawl key of the
 * kind RvtExtractLogModel generates.
 */
namespace PribeMex.Lib.Dto
{
    public class IfcElementModel : BaseModel
    {
        public int StepId { get; set; }

        public string GlobalId { get; set; }

        public string Name { get; set; }

        public string Category { get; set; }

        public string RvtCrawlKey { get; set; }
    }
}
