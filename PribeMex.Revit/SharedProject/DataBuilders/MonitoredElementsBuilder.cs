/*
 * Builds the "monitoredElements" data set of one document by walking every instance element and,
 * for each element that monitors others through copy/monitor, adding one row per monitored
 * element. A monitored element in the same document gives a row with this file's id on both sides
 * and status Current. A monitored element in a link gives a row with the linked file's id, found
 * among all the project's source files, and status Linked. The rows, an extract log naming the
 * collector and the link instance, and the given source file together form the returned
 * BuiltDataSet.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Autodesk.Revit.DB;
using PribeMex.Lib.Dto;
using PribeMex.Revit.DataBuilders;
using PribeMex.Revit.Helpers;
using PribeMex.Revit.SharedProject.Models;

namespace PribeMex.Revit.SharedProject.DataBuilders
{
    /// <summary>
    /// One row for each element this file's elements monitor (copy/monitor), in this file or in a
    /// linked one.
    /// </summary>
    internal class MonitoredElementsBuilder : ElementBaseBuilder
    {
        public MonitoredElementsBuilder(Document doc, ProgressStateModel progressStateModel,
            CancellationToken cancellationToken) : base(doc, progressStateModel, cancellationToken)
        {
        }

        /// <summary>
        /// A linked file is named by its id among all the project's source files; monitored
        /// elements of links that are unloaded or not registered in the project give no row.
        /// </summary>
        public Lib.Dto.BuiltDataSet BuildDataSet(RevitLinkInstance revitLinkInstance, SourceFileModel sourceFileModel,
            int dataDropId, List<SourceFileModel> allSourceFiles)
        {
            // LinkInstanceId is null when no link instance is given, which is the case for the
            // host document.
            var rvtExtractLogModel = new RvtExtractLogModel(dataDropId)
            {
                RvtCollectorScope = "WhereElementIsNotElementType()",
                RvtElemFilter = "Monitored Elements",
                LinkInstanceId = revitLinkInstance?.Id.IntegerValue
            };

            // Only the collection's name is reported to the progress state; no size or increment
            // is reported, so the walk shows no step count.
            NotifyCollectionType("Monitored Elements");
            var models = new List<BaseModel>();

            // There is no category filter, so every non-type element is tested and the cost grows
            // with the model.
            foreach (var element in new FilteredElementCollector(Doc).WhereElementIsNotElementType())
            {
                // The throw drops every row built so far; the caller gets no partial data set.
                if (CancellationToken.IsCancellationRequested)
                    throw new TaskCanceledException();

                // The local and the link checks are independent, so one element that monitors both
                // kinds of element gives rows of both statuses.
                if (element.IsMonitoringLocalElement())
                {
                    // ThisFileId and MonitoredFileId are both the given file's id, because a local
                    // monitored element lives in the same document.
                    foreach (var monitoredId in element.GetMonitoredLocalElementIds())
                        models.Add(new MonitoredElementModel
                        {
                            ThisFileId = sourceFileModel.Id,
                            ThisElementId = element.Id.IntegerValue,
                            MonitoredFileId = sourceFileModel.Id,
                            MonitoredElementId = monitoredId.IntegerValue,
                            Status = MonitoredElementModel.MonitoredStatus.Current
                        });
                }

                if (!element.IsMonitoringLinkElement()) continue;

                foreach (var linkElementId in element.GetMonitoredLinkElementIds())
                {
                    // The `as` and `?.` leave linkDocument null when the id does not name a
                    // RevitLinkInstance in Doc, or when GetLinkDocument gives null, as Revit does
                    // for a link that is not loaded.
                    var linkDocument = (Doc.GetElement(linkElementId.LinkInstanceId) as RevitLinkInstance)?.GetLinkDocument();
                    var linkedFile = allSourceFiles.FindSourceFile(linkDocument);
                    // A link that FindSourceFile does not match to a project source file adds
                    // nothing for this pair, while the element's other pairs are still processed.
                    if (linkedFile == null) continue;

                    // MonitoredElementId is the element's id inside the linked document, not an id
                    // in Doc.
                    models.Add(new MonitoredElementModel
                    {
                        ThisFileId = sourceFileModel.Id,
                        ThisElementId = element.Id.IntegerValue,
                        MonitoredFileId = linkedFile.Id,
                        MonitoredElementId = linkElementId.LinkedElementId.IntegerValue,
                        Status = MonitoredElementModel.MonitoredStatus.Linked
                    });
                }
            }

            return new Lib.Dto.BuiltDataSet(models, rvtExtractLogModel, "monitoredElements", sourceFileModel);
        }
    }
}
