/*
 * Builds one RoomModel per Room in the document, filling name, number, level, workset and a
 * location converted from feet to millimetres. GetRoomSpatialElements supplies the rooms, and
 * BuildDataSet walks them, checking the cancellation token before each one. When a link instance
 * is given, each row also gets the link's id and name, and its point is moved by the link
 * transform. The rows are returned under the "rooms" key together with an extract log.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using PribeMex.Lib.Dto;
using PribeMex.Revit.Helpers;
using PribeMex.Revit.SharedProject.Models;

namespace PribeMex.Revit.DataBuilders
{
    /// <summary>
    /// Extracts rooms with name, number, level, workset and a location in millimetres.
    /// </summary>
    internal class RoomBuilder : ElementBaseBuilder, IBuilder
    {
        public RoomBuilder(Document doc, ProgressStateModel progressStateModel,
            CancellationToken cancellationToken) : base(doc, progressStateModel, cancellationToken)
        {
        }

        public Lib.Dto.BuiltDataSet BuildDataSet(RevitLinkInstance revitLinkInstance, SourceFileModel sourceFileModel,
            int dataDropId)
        {
            var rvtExtractLogModel = new RvtExtractLogModel(dataDropId)
            {
                RvtCollectorScope = "OfClass(typeof(SpatialElement))", RvtElemFilter = "All Rooms",
                LinkInstanceId = revitLinkInstance?.Id.IntegerValue
            };

            NotifyCollectionType("Rooms");
            var models = new List<BaseModel>();

            foreach (var item in GetRoomSpatialElements())
            {
                // Cancellation throws rather than breaking out, so the rooms built so far are
                // discarded and no data set is returned.
                if (CancellationToken.IsCancellationRequested)
                    throw new TaskCanceledException();

                // The catch rethrows unchanged and without logging, so a failure on any one room
                // ends the whole build.
                try
                {
                    var model = new RoomModel();

                    model.RoomName = item.GetBuiltInParameterValue(BuiltInParameter.ROOM_NAME);
                    // An empty room number is stored as "NoRoomNumber".
                    model.RoomNumber = item.Number.IfEmpty("NoRoomNumber");
                    // A room with no level gets an empty string instead of null.
                    model.RevitLevel = item.Level?.Name ?? string.Empty;
                    model.RevitWorkSet = item.GetWorksetName(Doc);

                    // The room point is in the document's own coordinates; for a link it is moved
                    // into host coordinates before conversion.
                    var point = item.GetPoint();
                    if (revitLinkInstance != null)
                    {
                        model.LinkInstanceId = revitLinkInstance.Id.IntegerValue;
                        model.LinkInstanceName = revitLinkInstance.GetBuiltInParameterValue(BuiltInParameter
                            .RVT_LINK_INSTANCE_NAME);
                        var transform = revitLinkInstance.GetTransform();
                        // Example: if the link transform is a pure shift of 10 ft in X, a room
                        // point at X = 2 ft becomes X = 12 ft before conversion.
                        point = point.TransformPoint(transform);
                    }

                    model.RevitPosX = point.X.FeetToMmConverter();
                    model.RevitPosY = point.Y.FeetToMmConverter();
                    model.RevitPosZ = point.Z.FeetToMmConverter();
                    InitElementDataModel(Doc, item, model);
                    models.Add(model);
                }
                catch (Exception)
                {
                    throw;
                }
            }

            return new Lib.Dto.BuiltDataSet(models, rvtExtractLogModel, "rooms", sourceFileModel);
        }

        /// <summary>
        /// Returns a materialized list, so the collector is fully read before BuildDataSet begins
        /// its loop.
        /// </summary>
        internal List<Room> GetRoomSpatialElements()
        {
            var collector = new FilteredElementCollector(Doc);
            collector.OfClass(typeof(SpatialElement));
            // Only Room instances are kept; areas and spaces share the SpatialElement class and
            // are dropped.
            return collector.Where(x => x is Room).Cast<Room>().ToList();
        }
    }
}
