/*
 * Records one link from a host Revit file to another file, with the link's path, external
 * reference id, link type and path resolution.
 */
namespace PribeMex.Lib.Dto
{
    public class FederatedLinksModel : BaseModel
    {
        public string HostRvtFileName { get; set; }

        public string LinkFileName { get; set; }

        public string LinkRvtFilePath { get; set; }

        public string ErefId { get; set; }

        public string LinkType { get; set; }

        public string OtherLinkName { get; set; }

        public string PathResolution { get; set; }
    }
}
