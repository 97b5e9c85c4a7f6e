using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using PribeMex.Lib.Dto;
using PribeMex.Revit.DataBuilders;
using PribeMex.Revit.Helpers;
using PribeMex.Revit.SharedProject.Models;

namespace PribeMex.Revit.SharedProject.DataBuilders
{
    /// <summary>
    /// Places the project's elements, as the server holds them, in the rooms of this document.
    /// </summary>
    internal class SpatialLocationBuilder : ElementBaseBuilder, IBuilder
    {
        private List<ElementPointModel> _elementPoints;
        private List<Room> _rooms;

        public SpatialLocationBuilder(Document doc, ProgressStateModel progressStateModel,
            CancellationToken cancellationToken) : base(doc, progressStateModel, cancellationToken)
        {
        }

        /// <summary>
        /// Must be called before BuildDataSet. The points are in millimetres, in host coordinates.
        /// </summary>
        public void Init(List<ElementPointModel> elementPoints, List<Room> rooms)
        {
            _elementPoints = elementPoints;
            _rooms = rooms;
        }

        /// <summary>
        /// One row for each point that lies in a room (the first room found). When the document is
        /// a link, each point is taken into the link's own coordinates before the rooms are tested.
        /// </summary>
        public Lib.Dto.BuiltDataSet BuildDataSet(RevitLinkInstance revitLinkInstance, SourceFileModel sourceFileModel,
            int dataDropId)
        {
            var rvtExtractLogModel = new RvtExtractLogModel(dataDropId)
            {
                RvtCollectorScope = "Room.IsPointInRoom",
                RvtElemFilter = "Elements in Rooms",
                LinkInstanceId = revitLinkInstance?.Id.IntegerValue
            };

            NotifyCollectionType("Spatial Locations");
            NotifyCollectionSize(_elementPoints.Count);
            var toLink = revitLinkInstance?.GetTransform().Inverse;
            var models = new List<BaseModel>();

            for (var index = 0; index < _elementPoints.Count; index++)
            {
                if (CancellationToken.IsCancellationRequested)
                    throw new TaskCanceledException();
                NotifyCollectionIncrement(index);

                var elementPoint = _elementPoints[index];
                var point = new XYZ(elementPoint.RvtPosX.MmToFeetConverter(), elementPoint.RvtPosY.MmToFeetConverter(),
                    elementPoint.RvtPosZ.MmToFeetConverter());
                if (toLink != null)
                    point = point.TransformPoint(toLink);

                var room = _rooms.FirstOrDefault(x => x.IsPointInRoom(point));
                if (room == null) continue;

                // The points carry no element GUID, so RvtGuid names the room.
                models.Add(new SpatialLocationModel
                {
                    RvtGuid = room.UniqueId,
                    RvtLevel = room.Level?.Name ?? string.Empty,
                    RvtElementId = elementPoint.RvtElementId.ToString(),
                    RoomNumber = room.Number.IfEmpty("NoRoomNumber"),
                    RvtPosX = elementPoint.RvtPosX,
                    RvtPosY = elementPoint.RvtPosY,
                    RvtPosZ = elementPoint.RvtPosZ
                });
            }

            return new Lib.Dto.BuiltDataSet(models, rvtExtractLogModel, "spatialLocations", sourceFileModel);
        }
    }
}
