/*
 * Finds where the document's grid lines cross and emits one "gridIntersects" record per ordered
 * pair of grid names. Every grid instance is compared with every other, and GetIntersection
 * returns the first crossing point in millimetres, placed by the link transform when a link
 * instance is given. Records are gathered in a HashSet keyed by GridIntersectModelComparer, and
 * the cancellation token is polled for each pair.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Autodesk.Revit.DB;
using PribeMex.Lib.Dto;
using PribeMex.Revit.Helpers;
using PribeMex.Revit.SharedProject.Models;

namespace PribeMex.Revit.DataBuilders
{
    internal class GridIntersectBuilder : ElementBaseBuilder, IBuilder
    {
        public GridIntersectBuilder(Document doc, ProgressStateModel progressStateModel,
            CancellationToken cancellationToken) : base(doc, progressStateModel, cancellationToken)
        {
        }

        public Lib.Dto.BuiltDataSet BuildDataSet(RevitLinkInstance revitLinkInstance, SourceFileModel sourceFileModel,
            int dataDropId)
        {
            var rvtExtractLogModel = new RvtExtractLogModel(dataDropId)
            {
                RvtCollectorScope = "Constraints", RvtElemFilter = "GridIntersections",
                LinkInstanceId = revitLinkInstance?.Id.IntegerValue
            };

            NotifyCollectionType("Grid Intersects");
            // Keys are the grid A name, grid B name and link id, compared case-insensitively. Two
            // grids sharing a name therefore contribute one record for that pair of names, and the
            // first record added is kept.
            var models = new HashSet<GridIntersectModel>(new GridIntersectModelComparer());

            var collector = new FilteredElementCollector(Doc);
            collector.WhereElementIsNotElementType().OfCategory(BuiltInCategory.OST_Grids);
            var grids = collector.ToElements().Cast<Grid>().ToList();

            // Both orders are visited, so grids A and B give an A–B record and a B–A record, and
            // the comparer keeps both because name order is part of the key.
            foreach (var grid1 in grids)
            foreach (var grid2 in grids)
            {
                // Cancellation surfaces as a TaskCanceledException thrown out of BuildDataSet,
                // discarding any records collected so far.
                if (CancellationToken.IsCancellationRequested)
                    throw new TaskCanceledException();

                if (grid2.Equals(grid1))
                    continue;

                var inter = GetIntersection(grid1.Curve, grid2.Curve, revitLinkInstance?.GetTransform());
                if (inter == null)
                    continue;

                var model = new GridIntersectModel
                {
                    GridNameA = grid1.Name,
                    GridNameB = grid2.Name,
                    GridIntX = (decimal)inter.X,
                    GridIntY = (decimal)inter.Y,
                    GridIntZ = (decimal)inter.Z,
                    LinkInstanceId = revitLinkInstance?.Id.IntegerValue.ToString(),
                    LinkInstanceName = revitLinkInstance?.GetBuiltInParameterValue(BuiltInParameter
                        .RVT_LINK_INSTANCE_NAME)
                };
                models.Add(model);
            }


            return new Lib.Dto.BuiltDataSet(models.Cast<BaseModel>().ToList(), rvtExtractLogModel, "gridIntersects",
                sourceFileModel);
        }

        private XYZ GetIntersection(Curve curve1, Curve curve2, Transform linkTransform)
        {
            if (linkTransform != null)
            {
                // Scaling both basis and origin by FeetToMM maps p to FeetToMM × (basis·p +
                // origin), so the intersection comes out in millimetres already placed in host
                // space.
                var scaleTransform = linkTransform.ScaleBasisAndOrigin(DefinedConstants.FeetToMM);
                curve1 = curve1.CreateTransformed(scaleTransform);
                curve2 = curve2.CreateTransformed(scaleTransform);
            }


            // Only an Overlap result, meaning the curves meet, yields a point; parallel or
            // non-crossing grids return null and are skipped.
            if (curve1.Intersect(curve2, out var intArr) !=
                SetComparisonResult.Overlap)
                return null;

            // Only the first intersection is used when the curves meet more than once, as arc
            // grids can.
            var inter = intArr[0];
            if (linkTransform != null)
                return inter.XYZPoint;

            if (inter?.XYZPoint == null)
                return null;

            var x = inter.XYZPoint.X * DefinedConstants.FeetToMM;
            var y = inter.XYZPoint.Y * DefinedConstants.FeetToMM;
            var z = inter.XYZPoint.Z * DefinedConstants.FeetToMM;
            return new XYZ(x, y, z);
        }
    }

    public class GridIntersectModelComparer : IEqualityComparer<GridIntersectModel>
    {
        public bool Equals(GridIntersectModel x, GridIntersectModel y)
        {
            // if both are null, then they are equal
            if (ReferenceEquals(x, y)) return true;

            // if either one is null, then they are not equal
            if (x == null || y == null) return false;

            return string.Equals(x.GridNameA, y.GridNameA, System.StringComparison.InvariantCultureIgnoreCase)
                   && string.Equals(x.GridNameB, y.GridNameB, System.StringComparison.InvariantCultureIgnoreCase)
                   && string.Equals(x.LinkInstanceId, y.LinkInstanceId,
                       System.StringComparison.InvariantCultureIgnoreCase);
        }

        public int GetHashCode(GridIntersectModel obj)
        {
            // The case-insensitive hashes are XOR-combined to stay consistent with Equals, and a
            // null link id is hashed as the text "0".
            return System.StringComparer.InvariantCultureIgnoreCase.GetHashCode(obj.GridNameA)
                   ^ System.StringComparer.InvariantCultureIgnoreCase.GetHashCode(obj.GridNameB)
                   ^ System.StringComparer.InvariantCultureIgnoreCase.GetHashCode(obj.LinkInstanceId ?? 0.ToString());
        }
    }
}
