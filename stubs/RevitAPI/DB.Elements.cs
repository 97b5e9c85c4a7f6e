// Stand-in for Revit's API (a CAD host program that cannot run here): element kinds, links, rooms, views, units, file references.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Autodesk.Revit.DB
{
	public class ElementType : Element { public string FamilyName { get; set; } }
	public class Family : Element
	{
		public bool IsInPlace { get; set; }
		public Category FamilyCategory { get; set; }
	}
	public class FamilySymbol : ElementType { public Family Family { get; set; } }
	public class FamilyInstance : Element { }
	public class Phase : Element { }
	public class DesignOption : Element { }
	public class Level : Element { public double Elevation { get; set; } }
	public class PointCloudType : ElementType
	{
		public ModelPath Path { get; set; }
		public ModelPath GetPath() => Path;
	}

	// Kinds the add-in tells apart by type only.
	public class DetailLine : Element { }
	public class DetailArc : Element { }
	public class ModelLine : Element { }
	public class ImportInstance : Element { }
	public class IndependentTag : Element { }
	public class ReferencePlane : Element { }
	public class Floor : Element { }
	public class Wall : Element { }
	public class WallFoundation : Element { }
	public class Dimension : Element { }
	public class ElevationMarker : Element { }
	public class Viewport : Element { }
	public class FilledRegion : Element { }
	public class Hub : Element { }
	public class ReferencePoint : Element { }
	public class ScheduleSheetInstance : Element { }
	public class BasePoint : Element { }

	public class SpatialElement : Element
	{
		public string Number { get; set; } = "";
		public Level Level { get; set; }
	}
	public class Area : SpatialElement { }

	public class Grid : Element
	{
		public Grid() { Category = new Category(BuiltInCategory.OST_Grids, "Grids"); }
		public Curve Curve { get; set; }
	}

	public enum ViewType { FloorPlan, DrawingSheet }

	public class View : Element
	{
		public ViewType ViewType { get; set; }
		public bool IsTemplate { get; set; }
		public BoundingBoxXYZ CropBox { get; set; }
		public Level GenLevel { get; set; }
	}

	public class StartingViewSettings : Element
	{
		public ElementId ViewId { get; set; } = ElementId.InvalidElementId;
		/// <summary>The document's settings element, or unset settings when the model holds none.</summary>
		public static StartingViewSettings GetStartingViewSettings(Document doc) =>
			doc.Elements.OfType<StartingViewSettings>().FirstOrDefault() ?? new StartingViewSettings();
	}

	public class SiteLocation : Element
	{
		public double Latitude { get; set; }
		public double Longitude { get; set; }
		/// <summary>Same place on the globe.</summary>
		public bool IsCompatibleWith(SiteLocation other) =>
			Math.Abs(Latitude - other.Latitude) < 1e-9 && Math.Abs(Longitude - other.Longitude) < 1e-9;
	}

	public class RevitLinkInstance : Element
	{
		public RevitLinkInstance() { Category = new Category(BuiltInCategory.OST_RvtLinks, "RVT Links"); }
		/// <summary>The linked model; null while the link is unloaded.</summary>
		public Document LinkDocument { get; set; }
		/// <summary>Places the linked model in the host's coordinates.</summary>
		public Transform Transform { get; set; } = new Transform();
		public Document GetLinkDocument() => LinkDocument;
		public Transform GetTransform() => Transform;
	}

	public class RevitLinkType : ElementType { public bool IsNestedLink { get; set; } }

	// Units: values are kept in internal units (feet, square and cubic feet, radians, kilograms per cubic foot).

	public class ForgeTypeId
	{
		internal ForgeTypeId(string typeId) { TypeId = typeId; }
		public string TypeId { get; }
	}

	public static class SpecTypeId
	{
		public static ForgeTypeId Length { get; } = new ForgeTypeId("spec:length");
		public static ForgeTypeId Area { get; } = new ForgeTypeId("spec:area");
		public static ForgeTypeId Volume { get; } = new ForgeTypeId("spec:volume");
		public static ForgeTypeId Angle { get; } = new ForgeTypeId("spec:angle");
		public static ForgeTypeId Slope { get; } = new ForgeTypeId("spec:slope");
		public static ForgeTypeId Currency { get; } = new ForgeTypeId("spec:currency");
		public static ForgeTypeId MassDensity { get; } = new ForgeTypeId("spec:massDensity");
	}

	public static class UnitTypeId
	{
		public static ForgeTypeId Millimeters { get; } = new ForgeTypeId("unit:millimeters");
		public static ForgeTypeId SquareMeters { get; } = new ForgeTypeId("unit:squareMeters");
		public static ForgeTypeId CubicMeters { get; } = new ForgeTypeId("unit:cubicMeters");
		public static ForgeTypeId Degrees { get; } = new ForgeTypeId("unit:degrees");
		public static ForgeTypeId SlopeDegrees { get; } = new ForgeTypeId("unit:slopeDegrees");
		public static ForgeTypeId Currency { get; } = new ForgeTypeId("unit:currency");
		public static ForgeTypeId KilogramsPerCubicMeter { get; } = new ForgeTypeId("unit:kilogramsPerCubicMeter");
	}

	public static class UnitUtils
	{
		const double Foot = 0.3048;
		/// <summary>
		/// Only these units convert in this stub, and any other unit throws ArgumentException;
		/// Revit converts every unit of a measurable spec.
		/// </summary>
		static readonly Dictionary<ForgeTypeId, double> PerInternal = new Dictionary<ForgeTypeId, double>
		{
			[UnitTypeId.Millimeters] = Foot * 1000,
			[UnitTypeId.SquareMeters] = Foot * Foot,
			[UnitTypeId.CubicMeters] = Foot * Foot * Foot,
			[UnitTypeId.Degrees] = 180 / Math.PI,
			[UnitTypeId.Currency] = 1,
			[UnitTypeId.KilogramsPerCubicMeter] = 1 / (Foot * Foot * Foot),
		};

		// A slope is kept as rise over run; its angle is not a multiple of it.
		public static double ConvertFromInternalUnits(double value, ForgeTypeId unitTypeId) =>
			unitTypeId == UnitTypeId.SlopeDegrees ? Math.Atan(value) * 180 / Math.PI
			: PerInternal.TryGetValue(unitTypeId, out var f) ? value * f : throw new ArgumentException("Unknown unit " + unitTypeId.TypeId);

		/// <summary>
		/// Seven specs here; Revit returns every measurable spec it defines, far more than these.
		/// </summary>
		public static ISet<ForgeTypeId> GetAllMeasurableSpecs() => new HashSet<ForgeTypeId>
			{ SpecTypeId.Length, SpecTypeId.Area, SpecTypeId.Volume, SpecTypeId.Angle, SpecTypeId.Slope, SpecTypeId.Currency, SpecTypeId.MassDensity };
	}

	public class FormatOptions
	{
		public bool UseDefault { get; set; } = true;
		public ForgeTypeId UnitTypeId { get; set; }
		public double Accuracy { get; set; }
	}

	public class Units
	{
		readonly Dictionary<ForgeTypeId, FormatOptions> _options = new Dictionary<ForgeTypeId, FormatOptions>();
		/// <summary>
		/// A spec never set gives fresh options with no unit in this stub; Revit's project units
		/// hold options for every measurable spec.
		/// </summary>
		public FormatOptions GetFormatOptions(ForgeTypeId specTypeId) => _options.TryGetValue(specTypeId, out var o) ? o : new FormatOptions();
		public void SetFormatOptions(ForgeTypeId specTypeId, FormatOptions options) => _options[specTypeId] = options;
	}

	// Model paths and references to outside files.

	/// <summary>A model in the cloud; a FilePath for one on disk.</summary>
	public class ModelPath
	{
		internal string UserVisiblePath;
		internal Guid ProjectGuid, ModelGuid;
		public Guid GetProjectGUID() => ProjectGuid;
		public Guid GetModelGUID() => ModelGuid;
	}

	public class FilePath : ModelPath { public FilePath(string path) { UserVisiblePath = path; } }

	public class OpenOptions { }

	public static class ModelPathUtils
	{
		public const string CloudRegionUS = "US";
		public const string CloudRegionEMEA = "EMEA";
		public static ModelPath ConvertCloudGUIDsToCloudPath(string region, Guid projectGuid, Guid modelGuid) =>
			new ModelPath { ProjectGuid = projectGuid, ModelGuid = modelGuid, UserVisiblePath = $"cloud://{region}/{projectGuid}/{modelGuid}" };
		/// <summary>
		/// A null path gives null here; Revit throws for a null path.
		/// </summary>
		public static string ConvertModelPathToUserVisiblePath(ModelPath path) => path?.UserVisiblePath;
	}

	public enum PathType { Relative, Absolute, Server }
	public enum ExternalFileReferenceType { CADLink, DWFMarkup, RevitLink }

	public class ExternalFileReference
	{
		readonly ModelPath _path;
		public ExternalFileReference(ModelPath path, ExternalFileReferenceType type, PathType pathType = PathType.Absolute)
		{
			_path = path; ExternalFileReferenceType = type; PathType = pathType;
		}
		public ExternalFileReferenceType ExternalFileReferenceType { get; }
		public PathType PathType { get; }
		public ModelPath GetPath() => _path;
	}

	public static class ExternalFileUtils
	{
		public static ICollection<ElementId> GetAllExternalFileReferences(Document doc) =>
			doc.Elements.Where(e => e.ExternalFileReference != null).Select(e => e.Id).ToList();
		public static ExternalFileReference GetExternalFileReference(Document doc, ElementId id) => doc.GetElement(id)?.ExternalFileReference;
	}

	public class ExternalResourceType { }

	public static class ExternalResourceTypes
	{
		public static class BuiltInExternalResourceTypes
		{
			public static ExternalResourceType RevitLink { get; } = new ExternalResourceType();
		}
	}

	public class ExternalResourceReference
	{
		public Guid ServerId { get; set; }
		public string Version { get; set; }
		public string InSessionPath { get; set; }
		public IDictionary<string, string> ReferenceInformation { get; } = new Dictionary<string, string>();
		/// <summary>Null when the server gives none.</summary>
		public string ShortDisplayName { get; set; }
		public IDictionary<string, string> GetReferenceInformation() => ReferenceInformation;
		public string GetResourceShortDisplayName() =>
			ShortDisplayName ?? throw new Exceptions.InvalidOperationException("The resource has no short display name.");
	}

	public static class ExternalResourceUtils
	{
		public static ISet<ElementId> GetAllExternalResourceReferences(Document doc) =>
			new HashSet<ElementId>(doc.Elements.Where(e => e.ExternalResources.Count > 0).Select(e => e.Id));
		public static ISet<ElementId> GetAllExternalResourceReferences(Document doc, ExternalResourceType type) =>
			new HashSet<ElementId>(doc.Elements.Where(e => e.ExternalResources.ContainsKey(type)).Select(e => e.Id));
	}

	/// <summary>What a model file says of itself, without opening it. Extract reads what is registered for the
	/// path in Files (the stand-in cannot read a model file).</summary>
	public class BasicFileInfo
	{
		public static Dictionary<string, BasicFileInfo> Files { get; } = new Dictionary<string, BasicFileInfo>(StringComparer.OrdinalIgnoreCase);
		public string Format { get; set; }
		public bool IsWorkshared { get; set; }
		public bool IsCentral { get; set; }
		public bool IsLocal { get; set; }
		public string CentralPath { get; set; } = "";
		public static BasicFileInfo Extract(string file)
		{
			lock (Files)
				return Files.TryGetValue(file, out var i) ? i : throw new Exceptions.InvalidOperationException("Not a model file: " + file);
		}
	}
}

namespace Autodesk.Revit.DB.Architecture
{
	public class Room : SpatialElement
	{
		public Room() { Category = new Category(BuiltInCategory.OST_Rooms, "Rooms"); }
		public BoundingBoxXYZ BoundingBox { get; set; }
		/// <summary>Inside the room's bounding box (faces included).</summary>
		public bool IsPointInRoom(XYZ point)
		{
			// Only the box is tested, so a point in a corner of the box outside an L-shaped room
			// counts as inside here; Revit tests the room's real volume.
			var b = BoundingBox;
			return b != null && point.X >= b.Min.X && point.X <= b.Max.X && point.Y >= b.Min.Y && point.Y <= b.Max.Y
				&& point.Z >= b.Min.Z && point.Z <= b.Max.Z;
		}
	}
	public class Stairs : Element { }
}

namespace Autodesk.Revit.DB.Structure
{
	public class AreaReinforcement : Element { }
	public class Rebar : Element { }
	public class BeamSystem : Element { }
	public class AnalyticalMember : Element { }
	public class AnalyticalPanel : Element { }
}

// The add-in imports these two namespaces; ducts and pipes are elements like any other here.
namespace Autodesk.Revit.DB.Mechanical { public class Duct : Element { } }
namespace Autodesk.Revit.DB.Plumbing { public class Pipe : Element { } }

namespace Autodesk.Revit.DB.IFC
{
	public static class ExporterIFCUtils
	{
		const string Digits = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz_$";

		/// <summary>A stable IFC GUID (22 characters) for a part of the element, made from its UniqueId and the index.</summary>
		public static string CreateSubElementGUID(Element element, int index)
		{
			byte[] h;
			using (var md5 = MD5.Create()) h = md5.ComputeHash(Encoding.UTF8.GetBytes(element.UniqueId + "/" + index));
			ulong hi = BitConverter.ToUInt64(h, 0), lo = BitConverter.ToUInt64(h, 8);
			var c = new char[22];
			for (var i = 21; i >= 0; i--)
			{
				c[i] = Digits[(int)(lo & 63)];
				lo = (lo >> 6) | (hi << 58);
				hi >>= 6;
			}
			return new string(c);
		}
	}
}
