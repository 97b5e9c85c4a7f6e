/*
 * Builds the "views" data set of one document, with one ViewModel for each View instance,
 * templates included and flagged. Each row gets the view's name, its sheet number, and its crop
 * box corners and level elevation converted from Revit's internal feet to millimetres. Rows from a
 * link also get the link instance's id and name. The base InitElementDataModel then fills in the
 * fields shared with other builders' rows. A cancellation ends the walk with
 * TaskCanceledException, and any other failure on a view is logged and rethrown, so one bad view
 * stops the whole data set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Autodesk.Revit.DB;
using PribeMex.Common.Helpers;
using PribeMex.Lib.Dto;
using PribeMex.Revit.DataBuilders;
using PribeMex.Revit.Helpers;
using PribeMex.Revit.SharedProject.Models;

namespace PribeMex.Revit.SharedProject.DataBuilders
{
    /// <summary>
    /// Extracts every view with its crop box and level elevation in millimetres, the sheet it is
    /// placed on and whether it is a template.
    /// </summary>
    internal class ViewBuilder : ElementBaseBuilder, IBuilder
    {
        public ViewBuilder(Document doc, ProgressStateModel progressStateModel,
            CancellationToken cancellationToken) : base(doc, progressStateModel, cancellationToken)
        {
        }

        public Lib.Dto.BuiltDataSet BuildDataSet(RevitLinkInstance revitLinkInstance, SourceFileModel sourceFileModel,
            int dataDropId)
        {
            var rvtExtractLogModel = new RvtExtractLogModel(dataDropId)
            {
                RvtCollectorScope = "OfClass(View)",
                RvtElemFilter = "All Views",
                LinkInstanceId = revitLinkInstance?.Id.IntegerValue
            };

            NotifyCollectionType("Views");

            var models = new List<BaseModel>();
            var collector = new FilteredElementCollector(Doc);
            collector.OfClass(typeof(View)).WhereElementIsNotElementType();

            // ToList fetches every view before the loop starts. The cast to View holds because
            // OfClass(typeof(View)) passes only View and its subclasses.
            foreach (View item in collector.ToList())
            {
                // The cancellation check sits outside the try, so a TaskCanceledException is never
                // logged as an error.
                if (CancellationToken.IsCancellationRequested)
                    throw new TaskCanceledException();
                try
                {
                    var model = new ViewModel
                    {
                        ViewName = item.Name,
                        SheetNumber = item.GetBuiltInParameterValue(BuiltInParameter.VIEWER_SHEET_NUMBER),
                        IsTemplate = item.IsTemplate
                    };
                    // The sheet number goes through IfEmpty with NotInASheet as its fallback
                    // argument. This lets a view that is not on any sheet be told apart in
                    // ViewSheetInfo.
                    model.ViewSheetInfo = model.SheetNumber.IfEmpty(ElementDataModel.NotInASheet);

                    // Views without a crop box (sheets, schedules) or without a level keep zeros.
                    if (item.CropBox != null)
                    {
                        // CropBox is a BoundingBoxXYZ whose Min and Max are in the box's own
                        // coordinate system, given by its Transform. These values are therefore
                        // view-relative, not model coordinates.
                        model.ViewCropMinX = item.CropBox.Min.X.FeetToMmConverter();
                        model.ViewCropMinY = item.CropBox.Min.Y.FeetToMmConverter();
                        model.ViewCropMinZ = item.CropBox.Min.Z.FeetToMmConverter();
                        model.ViewCropMaxX = item.CropBox.Max.X.FeetToMmConverter();
                        model.ViewCropMaxY = item.CropBox.Max.Y.FeetToMmConverter();
                        model.ViewCropMaxZ = item.CropBox.Max.Z.FeetToMmConverter();
                    }

                    // Revit gives a null GenLevel for views that are not tied to a level, such as
                    // 3D views and sections, so their elevation stays 0.
                    if (item.GenLevel != null)
                        model.ViewElevation = item.GenLevel.Elevation.FeetToMmConverter();

                    // Host rows leave both link fields at their defaults.
                    if (revitLinkInstance != null)
                    {
                        model.LinkInstanceId = revitLinkInstance.Id.IntegerValue;
                        model.LinkInstanceName =
                            revitLinkInstance.GetBuiltInParameterValue(BuiltInParameter.RVT_LINK_INSTANCE_NAME);
                    }

                    // This runs after the view-specific fields are set and just before the row is
                    // added.
                    InitElementDataModel(Doc, item, model);
                    models.Add(model);
                }
                catch (Exception ex)
                {
                    EventErrorLogger.LogError(ex);
                    // A bare throw keeps the original stack trace, and it ends the whole build
                    // rather than skipping the view.
                    throw;
                }
            }

            // "views" names the data set, and sourceFileModel is the file these rows are recorded
            // under.
            return new Lib.Dto.BuiltDataSet(models, rvtExtractLogModel, "views", sourceFileModel);
        }
    }
}
