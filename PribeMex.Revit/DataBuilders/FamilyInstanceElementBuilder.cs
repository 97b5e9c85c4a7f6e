/*
 * Gathers every FamilyInstance in the document and turns them into the "elements" data set.
 * BuildDataSet tags an extract log with the collector scope and the link instance id, which is
 * null for the host document. It reports the element count to the progress state and passes the
 * list and link instance to the inherited BuildBaseModels for conversion. GetRvtSysAbbrev
 * overrides the base hook to read the duct/pipe system abbreviation parameter.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Autodesk.Revit.DB;
using PribeMex.Lib.Dto;
using PribeMex.Revit.Helpers;
using PribeMex.Revit.SharedProject.Models;

namespace PribeMex.Revit.DataBuilders
{
    internal class FamilyInstanceElementBuilder : ElementModelElementBuilder, IBuilder
    {
        public FamilyInstanceElementBuilder(Document doc, ProgressStateModel progressStateModel,
            CancellationToken cancellationToken) : base(doc, progressStateModel, cancellationToken)
        {
        }

        public Lib.Dto.BuiltDataSet BuildDataSet(RevitLinkInstance revitLinkInstance, SourceFileModel sourceFileModel,
            int dataDropId)
        {
            var rvtExtractLogModel = new RvtExtractLogModel(dataDropId)
            {
                RvtCollectorScope = "OfClass(FamilyInstance)",
                RvtElemFilter = "All Family Instances",
                LinkInstanceId = revitLinkInstance?.Id.IntegerValue
            };

            var listElement = GetElements();
            SetProgressText($"Family Elements - {listElement.Count}");
            NotifyCollectionSize(listElement.Count);
            return new Lib.Dto.BuiltDataSet(
                BuildBaseModels(listElement, revitLinkInstance), rvtExtractLogModel,
                "elements", sourceFileModel);
        }

        protected override string GetRvtSysAbbrev(Element element)
        {
            return element.GetBuiltInParameterValue(BuiltInParameter.RBS_DUCT_PIPE_SYSTEM_ABBREVIATION_PARAM);
        }

        private List<Element> GetElements()
        {
            // OfClass filters on the FamilyInstance class only, so family types and system-family
            // elements such as walls are not collected.
            var collector = new FilteredElementCollector(Doc);
            collector.OfClass(typeof(FamilyInstance));
            return collector.ToList();
        }
    }
}
