/*
 * Holds one parameter value of an element, tied to the element through RvtGuid.
 */
namespace PribeMex.Lib.Dto
{
    public class ElementParameterModel : BaseModel
    {
        public string RvtGuid { get; set; }

        /// <summary>
        /// A single bool tells instance parameters from type parameters.
        /// </summary>
        public bool InstanceOrType { get; set; }

        public string ParameterName { get; set; }

        public string ParameterValue { get; set; }

        public string ParameterGuid { get; set; }

        public int ParameterId { get; set; }

        public bool IsShared { get; set; }
    }
}
