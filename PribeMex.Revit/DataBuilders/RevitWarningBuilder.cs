/*
 * Turns the document's warnings into flat rows: each warning's failing element ids and additional
 * element ids are joined into one list, and every id gets a RevitWarningModel that repeats the
 * warning's description, severity, resolution caption and failure definition guid. Cancellation is
 * checked once per warning and throws, so a cancelled run returns no data set. The rows are
 * returned under the "revitWarnings" key with an extract log that records the link instance id
 * when one is passed; the rows themselves carry no link fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PribeMex.Common.Helpers;
using PribeMex.Lib.Dto;
using PribeMex.Revit.SharedProject.Models;
using Element = Autodesk.Revit.DB.Element;


namespace PribeMex.Revit.DataBuilders
{
    /// <summary>
    /// Emits one row per element named in each warning, covering both failing and additional
    /// elements.
    /// </summary>
    internal class RevitWarningBuilder : ElementBaseBuilder, IBuilder
    {
        public RevitWarningBuilder(Autodesk.Revit.DB.Document doc, ProgressStateModel progressStateModel,
            CancellationToken cancellationToken) : base(doc, progressStateModel, cancellationToken)
        {
        }

        public Lib.Dto.BuiltDataSet BuildDataSet(Autodesk.Revit.DB.RevitLinkInstance revitLinkInstance,
            SourceFileModel sourceFileModel, int dataDropId)
        {
            var rvtExtractLogModel = new RvtExtractLogModel(dataDropId)
            {
                RvtCollectorScope = "Data Failures",
                RvtElemFilter = "Revit Warnings",
                LinkInstanceId = revitLinkInstance?.Id.IntegerValue
            };

            NotifyCollectionType("Revit Warnings");
            var models = new List<BaseModel>();
            // Any exception, including cancellation, is logged and passed on.
            try
            {
                // The warnings are copied to a list first, and the token is checked only between
                // warnings, so every row of the current warning is built before the next check.
                foreach (var item in Doc.GetWarnings().ToList())
                {
                    if (CancellationToken.IsCancellationRequested)
                        throw new TaskCanceledException();

                    var failingIdsList = item.GetFailingElements().ToList();
                    // Failing ids come first, then additional ones, with no de-duplication: a
                    // warning with 2 failing and 1 additional element yields 3 rows, each with
                    // AdditionalElementCount 1.
                    failingIdsList.AddRange(item.GetAdditionalElements().ToList());

                    foreach (var failingId in failingIdsList)
                    {
                        var failingElement = Doc.GetElement(failingId);
                        models.Add(new RevitWarningModel
                        {
                            AdditionalElementCount = item.GetAdditionalElements().Count,
                            Description = item.GetDescriptionText(),
                            Resolution = item.HasResolutions() ? item.GetDefaultResolutionCaption() : "NoKnownResolutions",
                            RvtElementId = failingId.IntegerValue,
                            RvtGuid = failingElement.UniqueId,
                            Severity = item.GetSeverity().ToString(),
                            WarningGuid = item.GetFailureDefinitionId().Guid.ToString()
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                EventErrorLogger.LogError(ex);
                throw;
            }

            return new Lib.Dto.BuiltDataSet(models, rvtExtractLogModel,
                "revitWarnings", sourceFileModel);
        }
    }
}
