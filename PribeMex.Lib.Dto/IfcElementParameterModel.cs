/*
 * Holds one IFC property value with its property set name, plus ElementStepId, an int holding the
 * owning element's STEP id.
 */
namespace PribeMex.Lib.Dto
{
    public class IfcElementParameterModel : BaseModel
    {
        public int StepId { get; set; }
        public string Name { get; set; }

        public string Value { get; set; }

        public int ElementStepId { get; set; }

        public string PropertySetName { get; set; }
    }
}
