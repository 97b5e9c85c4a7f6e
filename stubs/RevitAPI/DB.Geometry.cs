// Stand-in for Revit's API (a CAD host program that cannot run here): points, transforms, straight-line intersection.
using System;
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
	public class XYZ
	{
		public XYZ() { }
		public XYZ(double x, double y, double z) { X = x; Y = y; Z = z; }
		public double X { get; }
		public double Y { get; }
		public double Z { get; }
		public static XYZ BasisX => new XYZ(1, 0, 0);
		public static XYZ BasisY => new XYZ(0, 1, 0);
		public static XYZ BasisZ => new XYZ(0, 0, 1);
		internal double DotProduct(XYZ o) => X * o.X + Y * o.Y + Z * o.Z;
		internal XYZ CrossProduct(XYZ o) => new XYZ(Y * o.Z - Z * o.Y, Z * o.X - X * o.Z, X * o.Y - Y * o.X);
		internal double DistanceTo(XYZ o) => Math.Sqrt((this - o).DotProduct(this - o));
		public static XYZ operator +(XYZ a, XYZ b) => new XYZ(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
		public static XYZ operator -(XYZ a, XYZ b) => new XYZ(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
		public static XYZ operator *(XYZ a, double s) => new XYZ(a.X * s, a.Y * s, a.Z * s);
	}

	/// <summary>An affine transform: point' = Origin + BasisX*x + BasisY*y + BasisZ*z.</summary>
	public class Transform
	{
		public XYZ Origin { get; set; } = new XYZ();
		public XYZ BasisX { get; set; } = XYZ.BasisX;
		public XYZ BasisY { get; set; } = XYZ.BasisY;
		public XYZ BasisZ { get; set; } = XYZ.BasisZ;
		public XYZ OfPoint(XYZ p) => Origin + BasisX * p.X + BasisY * p.Y + BasisZ * p.Z;
		public Transform ScaleBasisAndOrigin(double scale) =>
			new Transform { Origin = Origin * scale, BasisX = BasisX * scale, BasisY = BasisY * scale, BasisZ = BasisZ * scale };

		public Transform Inverse
		{
			get
			{
				// Rows of the inverse basis matrix are the cross products of the columns over the determinant.
				var det = BasisX.DotProduct(BasisY.CrossProduct(BasisZ));
				if (Math.Abs(det) < 1e-12) throw new InvalidOperationException("The transform cannot be inverted.");
				var r0 = BasisY.CrossProduct(BasisZ) * (1 / det);
				var r1 = BasisZ.CrossProduct(BasisX) * (1 / det);
				var r2 = BasisX.CrossProduct(BasisY) * (1 / det);
				return new Transform
				{
					BasisX = new XYZ(r0.X, r1.X, r2.X), BasisY = new XYZ(r0.Y, r1.Y, r2.Y), BasisZ = new XYZ(r0.Z, r1.Z, r2.Z),
					Origin = new XYZ(-r0.DotProduct(Origin), -r1.DotProduct(Origin), -r2.DotProduct(Origin))
				};
			}
		}
	}

	public enum SetComparisonResult { Disjoint, Overlap }

	public class IntersectionResult
	{
		public XYZ XYZPoint { get; internal set; }
	}

	public class IntersectionResultArray : List<IntersectionResult> { }

	public abstract class Curve
	{
		readonly XYZ _p0, _p1;
		protected Curve(XYZ end0, XYZ end1) { _p0 = end0; _p1 = end1; }
		public XYZ GetEndPoint(int index) => index == 0 ? _p0 : index == 1 ? _p1 : throw new ArgumentOutOfRangeException(nameof(index));

		/// <summary>Straight lines only, as Intersect.</summary>
		public Curve CreateTransformed(Transform transform) => this is Line
			? Line.CreateBound(transform.OfPoint(_p0), transform.OfPoint(_p1)) : throw new NotSupportedException("Only straight lines are transformed.");

		/// <summary>Straight lines only: Overlap with the one crossing point when the two bound lines meet, else Disjoint
		/// (parallel lines included).</summary>
		public SetComparisonResult Intersect(Curve curve, out IntersectionResultArray resultArray)
		{
			resultArray = new IntersectionResultArray();
			// Arcs, ellipses and other curves throw here; Revit intersects curves of any kind.
			if (!(this is Line) || !(curve is Line)) throw new NotSupportedException("Only straight lines are intersected.");
			XYZ p = _p0, r = _p1 - _p0, q = curve._p0, s = curve._p1 - curve._p0, w = p - q;
			double a = r.DotProduct(r), b = r.DotProduct(s), c = s.DotProduct(s), d = r.DotProduct(w), e = s.DotProduct(w);
			var denom = a * c - b * b;
			// Collinear overlapping lines also stop here as Disjoint; Revit reports such lines as
			// sharing a segment (Equal, Subset or Superset).
			if (denom <= 1e-12 * a * c) return SetComparisonResult.Disjoint;
			double t = (b * e - c * d) / denom, u = (a * e - b * d) / denom;
			const double eps = 1e-9;
			if (t < -eps || t > 1 + eps || u < -eps || u > 1 + eps) return SetComparisonResult.Disjoint;
			var pt = p + r * t;
			if (pt.DistanceTo(q + s * u) > 1e-6) return SetComparisonResult.Disjoint;
			resultArray.Add(new IntersectionResult { XYZPoint = pt });
			return SetComparisonResult.Overlap;
		}
	}

	public class Line : Curve
	{
		Line(XYZ end0, XYZ end1) : base(end0, end1) { }
		public static Line CreateBound(XYZ endpoint1, XYZ endpoint2) => new Line(endpoint1, endpoint2);
	}

	public class Arc : Curve
	{
		public Arc(XYZ end0, XYZ end1, XYZ center) : base(end0, end1) { Center = center; }
		public XYZ Center { get; }
	}

	public class Ellipse : Curve
	{
		public Ellipse(XYZ end0, XYZ end1, XYZ center) : base(end0, end1) { Center = center; }
		public XYZ Center { get; }
	}

	public class BoundingBoxXYZ
	{
		public XYZ Min { get; set; } = new XYZ();
		public XYZ Max { get; set; } = new XYZ();
	}

	public abstract class Location { }
	public class LocationPoint : Location
	{
		public LocationPoint(XYZ point) { Point = point; }
		public XYZ Point { get; }
	}
	public class LocationCurve : Location
	{
		public LocationCurve(Curve curve) { Curve = curve; }
		public Curve Curve { get; }
	}
}
