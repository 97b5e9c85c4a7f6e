/*
 * Holds one harvested document item as a BaseModel row: its value, the value's element id and
 * GUID, and the kind it belongs to.
 */
namespace PribeMex.Lib.Dto
{
    public class DocumentModel : BaseModel
    {
        public string HarvestType { get; set; }

        public string ItemValue { get; set; }

        public string ItemValueElementId { get; set; }

        public string ItemGuid { get; set; }

        public string ItemKind { get; set; }

        /// <summary>
        /// This is an int, while ItemValueElementId is kept as a string.
        /// </summary>
        public int KindElementId { get; set; }

        public string KindGuid { get; set; }
    }
}
