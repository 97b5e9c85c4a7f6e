using Autodesk.Revit.DB;

namespace PribeMex.Revit.DataBuilders
{
    internal abstract partial class ElementModelElementBuilder
    {
        /// <summary>
        /// The element's system abbreviation, which each kind of element builder reads in its own way.
        /// </summary>
        protected abstract string GetRvtSysAbbrev(Element element);
    }
}
