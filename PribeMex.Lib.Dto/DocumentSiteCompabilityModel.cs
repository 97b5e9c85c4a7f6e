/*
 * Pairs two Revit files, A and B, with one site element id from each and a flag saying whether the
 * two are compatible.
 */
namespace PribeMex.Lib.Dto
{
    public class DocumentSiteCompabilityModel : BaseModel
    {
        public string RvtFileNameA { get; set; }

        public string RvtFileNameB { get; set; }

        public bool IsCompatible { get; set; }

        public int SiteElementIdA { get; set; }

        public int SiteElementIdB { get; set; }
    }
}
