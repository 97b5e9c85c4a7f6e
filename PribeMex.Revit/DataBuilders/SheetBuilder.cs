/*
 * Builds one SheetModel per drawing sheet in the document, reading the sheet name and number
 * parameters and, when a link instance is given, the link's id and name. The collector gathers
 * every non-type View, and the loop filters these down to sheets, checking cancellation on each
 * view. A failure on any sheet is logged and rethrown, which ends the build. The rows are returned
 * under the "sheets" key with an extract log.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PribeMex.Common.Helpers;
using PribeMex.Lib.Dto;
using PribeMex.Revit.Helpers;
using PribeMex.Revit.SharedProject.Models;
using View = Autodesk.Revit.DB.View;

namespace PribeMex.Revit.DataBuilders
{
    /// <summary>
    /// Extracts drawing sheets with name and number, tagged with the link instance when one is
    /// given.
    /// </summary>
    internal class SheetBuilder : ElementBaseBuilder, IBuilder
    {
        public SheetBuilder(Autodesk.Revit.DB.Document doc, ProgressStateModel progressStateModel,
            CancellationToken cancellationToken) : base(doc, progressStateModel, cancellationToken)
        {
        }

        public Lib.Dto.BuiltDataSet BuildDataSet(Autodesk.Revit.DB.RevitLinkInstance revitLinkInstance,
            SourceFileModel sourceFileModel, int dataDropId)
        {
            var rvtExtractLogModel = new RvtExtractLogModel(dataDropId)
            {
                RvtCollectorScope = "OfClass(View)",
                RvtElemFilter = "Sheets Only",
                LinkInstanceId = revitLinkInstance?.Id.IntegerValue
            };

            NotifyCollectionType("Sheets");

            var models = new List<BaseModel>();
            var collector = new Autodesk.Revit.DB.FilteredElementCollector(Doc);
            collector.OfClass(typeof(View)).WhereElementIsNotElementType();

            // The explicit View cast in the foreach holds because the collector is restricted to
            // the View class.
            foreach (View item in collector.ToList())
            {
                // The check runs for every view, including those that the next test skips.
                if (CancellationToken.IsCancellationRequested)
                    throw new TaskCanceledException();
                try
                {
                    // The collector returns all views; only those of type DrawingSheet become
                    // rows.
                    if (item.ViewType != Autodesk.Revit.DB.ViewType.DrawingSheet) continue;

                    var model = new SheetModel();
                    model.SheetName =
                        item.GetBuiltInParameterValue(Autodesk.Revit.DB.BuiltInParameter.SHEET_NAME);
                    model.SheetNumber =
                        item.GetBuiltInParameterValue(Autodesk.Revit.DB.BuiltInParameter.SHEET_NUMBER);

                    // For the host document the link fields are left at their defaults.
                    if (revitLinkInstance != null)
                    {
                        model.LinkInstanceId = revitLinkInstance.Id.IntegerValue;
                        model.LinkInstanceName = revitLinkInstance.GetBuiltInParameterValue(Autodesk.Revit.DB
                            .BuiltInParameter.RVT_LINK_INSTANCE_NAME);
                    }

                    // Common element fields are filled last, after the sheet-specific ones, and
                    // only rows that reach this point are added.
                    InitElementDataModel(Doc, item, model);
                    models.Add(model);
                }
                catch (Exception ex)
                {
                    EventErrorLogger.LogError(ex);
                    throw;
                }
            }

            return new Lib.Dto.BuiltDataSet(models, rvtExtractLogModel, "sheets", sourceFileModel);
        }
    }
}
