/*
 * Holds the fields shared by Revit element rows. Category, family and type start as the
 * placeholder constants below, so they are never null until something else is assigned.
 */
namespace PribeMex.Lib.Dto
{
    public class ElementDataModel : BaseModel
    {
        public const string NoFamilyFound = "NoFamilyNameFound";
        public const string NoRevitTypeFound = "NoTypeFound";
        public const string NoCategoryFound = "NoCategoryFound";

        public string RvtGuid { get; set; }

        public int RvtElementId { get; set; }

        public string RvtCategory { get; set; } = NoCategoryFound;

        public string RvtFamilyName { get; set; } = NoFamilyFound;

        public string RvtTypeName { get; set; } = NoRevitTypeFound;

        /// <summary>
        /// This placeholder text is not assigned to any property of this class.
        /// </summary>
        public const string NotInASheet = "Not in a sheet";
    }
}
