// Stand-in for Revit's API (a CAD host program that cannot run here): documents, elements, parameters, filtering, worksharing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB.ExtensibleStorage;

namespace Autodesk.Revit.DB
{
	public class ElementId
	{
		internal static readonly ElementId InvalidElementId = new ElementId(-1);
		public ElementId(int id) { IntegerValue = id; }
		public int IntegerValue { get; }
		public override bool Equals(object obj) => obj is ElementId o && o.IntegerValue == IntegerValue;
		public override int GetHashCode() => IntegerValue;
		public override string ToString() => IntegerValue.ToString(CultureInfo.InvariantCulture);
	}

	public class Category
	{
		public Category(BuiltInCategory id, string name) { Id = new ElementId((int)id); Name = name; }
		public ElementId Id { get; }
		public string Name { get; }
	}

	public class CategorySet { }
	public class Categories : List<Category> { }
	public class Settings { public Categories Categories { get; } = new Categories(); }

	public class Element
	{
		internal readonly Dictionary<Guid, Entity> Entities = new Dictionary<Guid, Entity>();
		public ElementId Id { get; internal set; } = ElementId.InvalidElementId;
		/// <summary>
		/// A new GUID each time an element object is built, so it differs on every run; Revit keeps
		/// an element's UniqueId in the model across sessions.
		/// </summary>
		public string UniqueId { get; } = Guid.NewGuid().ToString();
		public string Name { get; set; } = "";
		public Category Category { get; set; }
		public Document Document { get; internal set; }
		/// <summary>The element's type (ElementType); GetTypeId returns it.</summary>
		public ElementId TypeId { get; set; } = ElementId.InvalidElementId;
		public WorksetId WorksetId { get; set; }
		public Location Location { get; set; }
		public ParameterSet Parameters { get; } = new ParameterSet();
		/// <summary>Where the element stands with central (worksharing).</summary>
		public ModelUpdatesStatus UpdatesStatus { get; set; }
		public ExternalFileReference ExternalFileReference { get; set; }
		public Dictionary<ExternalResourceType, ExternalResourceReference> ExternalResources { get; } = new Dictionary<ExternalResourceType, ExternalResourceReference>();
		/// <summary>Elements of this model, and of linked ones, that this element monitors.</summary>
		public List<ElementId> MonitoredLocalIds { get; } = new List<ElementId>();
		public List<LinkElementId> MonitoredLinkIds { get; } = new List<LinkElementId>();

		public ElementId GetTypeId() => TypeId;
		public Parameter get_Parameter(BuiltInParameter parameterId) => Parameters.FirstOrDefault(p => p.Id.IntegerValue == (int)parameterId);
		public Parameter get_Parameter(Definition definition) => Parameters.FirstOrDefault(p => p.Definition.Name == definition.Name);
		public ExternalResourceReference GetExternalResourceReference(ExternalResourceType type) => ExternalResources.TryGetValue(type, out var r) ? r : null;
		public bool IsMonitoringLocalElement() => MonitoredLocalIds.Count > 0;
		public bool IsMonitoringLinkElement() => MonitoredLinkIds.Count > 0;
		public ICollection<ElementId> GetMonitoredLocalElementIds() => MonitoredLocalIds;
		public IList<LinkElementId> GetMonitoredLinkElementIds() => MonitoredLinkIds;

		public Entity GetEntity(Schema schema) => Entities.TryGetValue(schema.GUID, out var e) ? e : new Entity();
		/// <summary>
		/// No transaction is needed here; Revit refuses to set an entity outside an open
		/// transaction.
		/// </summary>
		public void SetEntity(Entity entity) => Entities[entity.Schema.GUID] = entity;
	}

	public class LinkElementId
	{
		public LinkElementId(ElementId linkInstanceId, ElementId linkedElementId) { LinkInstanceId = linkInstanceId; LinkedElementId = linkedElementId; }
		public ElementId LinkInstanceId { get; }
		public ElementId LinkedElementId { get; }
	}

	public class ElementSet { }

	public class DocumentSet : List<Document>
	{
		public void Insert(Document d) { if (!Contains(d)) Add(d); }
	}

	public enum StorageType { None, Integer, Double, String, ElementId }

	public class Definition
	{
		internal Definition(string name) { Name = name; }
		public string Name { get; }
		/// <summary>The spec (SpecTypeId) of the value; none for text and other unmeasured values.</summary>
		public ForgeTypeId DataType { get; set; } = new ForgeTypeId("");
		public ForgeTypeId GetDataType() => DataType;
	}

	public class ParameterSet : List<Parameter> { }

	public class Parameter
	{
		readonly object _value;
		/// <summary>The value is in internal units; the storage type follows it: int, double, string or ElementId.</summary>
		public Parameter(string name, object value)
		{
			Definition = new Definition(name);
			_value = value;
			StorageType = value is int ? StorageType.Integer : value is double ? StorageType.Double : value is string ? StorageType.String
				: value is ElementId ? StorageType.ElementId : StorageType.None;
		}
		public Parameter(BuiltInParameter id, string name, object value) : this(name, value) { Id = new ElementId((int)id); }

		/// <summary>A built-in parameter's id is its BuiltInParameter value.</summary>
		public ElementId Id { get; set; } = ElementId.InvalidElementId;
		public Definition Definition { get; }
		public bool IsShared { get; set; }
		public Guid GUID { get; set; }
		public StorageType StorageType { get; }
		/// <summary>The value as the document's units show it; when unset, the stored value as text.</summary>
		public string ValueString { get; set; }
		public string AsString() => _value as string;
		public int AsInteger() => _value is int i ? i : 0;
		public double AsDouble() => _value is double d ? d : 0;
		public ElementId AsElementId() => _value as ElementId ?? ElementId.InvalidElementId;
		public string AsValueString() => ValueString ?? (_value is IFormattable f ? f.ToString(null, CultureInfo.InvariantCulture) : _value?.ToString());
	}

	public class Document
	{
		readonly List<Element> _elements = new List<Element>();
		readonly Units _units = new Units();
		int _nextId = 1000;
		public Document()
		{
			ProjectInformation = AddElement(new Element { Name = "Project Information", Category = new Category(BuiltInCategory.OST_ProjectInformation, "Project Information") });
			SiteLocation = AddElement(new SiteLocation { Name = "Internal" });
		}

		public string Title { get; set; } = "";
		public string PathName { get; set; } = "";
		public Application Application { get; set; }
		public bool IsWorkshared { get; set; }
		/// <summary>Set for a model in the cloud (ModelPathUtils.ConvertCloudGUIDsToCloudPath).</summary>
		public ModelPath CloudModelPath { get; set; }
		public bool IsModelInCloud => CloudModelPath != null;
		/// <summary>True while a transaction is open.</summary>
		internal bool IsModifiable;
		public Element ProjectInformation { get; }
		public SiteLocation SiteLocation { get; }
		public Settings Settings { get; } = new Settings();
		public IList<Workset> Worksets { get; } = new List<Workset>();
		public IList<FailureMessage> Warnings { get; } = new List<FailureMessage>();
		public IReadOnlyList<Element> Elements => _elements;
		public IList<Phase> Phases => _elements.OfType<Phase>().ToList();

		/// <summary>Adds an element to the model, giving it the next free id.</summary>
		public T AddElement<T>(T element) where T : Element
		{
			element.Id = new ElementId(_nextId++);
			element.Document = this;
			_elements.Add(element);
			return element;
		}

		public Element GetElement(ElementId id) => _elements.FirstOrDefault(e => e.Id.Equals(id));
		public IList<FailureMessage> GetWarnings() => Warnings;
		public Units GetUnits() => _units;
		public WorksetTable GetWorksetTable() => new WorksetTable(this);
		public ModelPath GetCloudModelPath() => CloudModelPath ?? throw new Exceptions.InvalidOperationException("The model is not in the cloud.");

		/// <summary>There is no central model here: the elements become current with it.</summary>
		public void SynchronizeWithCentral(TransactWithCentralOptions transactOptions, SynchronizeWithCentralOptions syncOptions)
		{
			if (!IsWorkshared) throw new InvalidOperationException("The document is not workshared.");
			foreach (var e in _elements) e.UpdatesStatus = ModelUpdatesStatus.CurrentWithCentral;
		}
	}

	/// <summary>Marks the document modifiable while open; closing does not undo changes.</summary>
	public class Transaction : IDisposable
	{
		readonly Document _document;
		bool _open;
		public Transaction(Document document) { _document = document; }

		public void Start(string name)
		{
			// This throws System.InvalidOperationException, while Revit throws its own
			// Autodesk.Revit.Exceptions.InvalidOperationException, so handlers written for Revit's
			// type miss this one.
			if (_document.IsModifiable) throw new InvalidOperationException("Another transaction is open on the document.");
			_document.IsModifiable = _open = true;
		}
		public void Commit() => Dispose();
		/// <summary>
		/// Revit rolls back a transaction disposed without Commit; here Dispose keeps every change,
		/// just as Commit does.
		/// </summary>
		public void Dispose() { if (_open) _document.IsModifiable = _open = false; }
	}

	public abstract class ElementFilter
	{
		internal abstract bool PassesFilter(Element element);
	}

	public class ElementMulticategoryFilter : ElementFilter
	{
		readonly HashSet<int> _ids;
		public ElementMulticategoryFilter(ICollection<BuiltInCategory> categories) { _ids = new HashSet<int>(categories.Select(c => (int)c)); }
		internal override bool PassesFilter(Element element) => element.Category != null && _ids.Contains(element.Category.Id.IntegerValue);
	}

	/// <summary>Filters the document's element list; each call narrows it further.</summary>
	public class FilteredElementCollector : IEnumerable<Element>
	{
		IEnumerable<Element> _elements;
		public FilteredElementCollector(Document document) { _elements = document.Elements; }

		FilteredElementCollector Filter(Func<Element, bool> test) { _elements = _elements.Where(test); return this; }
		public FilteredElementCollector WherePasses(ElementFilter filter) => Filter(filter.PassesFilter);
		/// <summary>
		/// Any type matches here, subclasses included; Revit's OfClass rejects some element
		/// classes, such as Room, which need their own filters.
		/// </summary>
		public FilteredElementCollector OfClass(Type type) => Filter(type.IsInstanceOfType);
		public FilteredElementCollector OfCategory(BuiltInCategory category) => Filter(e => e.Category?.Id.IntegerValue == (int)category);
		public FilteredElementCollector WhereElementIsNotElementType() => Filter(e => !(e is ElementType));
		/// <summary>
		/// Enumerating with no filter applied lists every element here; Revit throws when no filter
		/// was applied first.
		/// </summary>
		public IEnumerator<Element> GetEnumerator() => _elements.ToList().GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
		public IList<Element> ToElements() => this.ToList();
		public ICollection<ElementId> ToElementIds() => this.Select(e => e.Id).ToList();
	}

	// Worksharing

	public enum ModelUpdatesStatus { CurrentWithCentral, UpdatedInCentral }
	public enum WorksetKind { UserWorkset, StandardWorkset }

	public class WorksetId
	{
		public WorksetId(int id) { IntegerValue = id; }
		internal int IntegerValue { get; }
		public override string ToString() => IntegerValue.ToString(CultureInfo.InvariantCulture);
	}

	public class Workset
	{
		public WorksetId Id { get; set; }
		public Guid UniqueId { get; } = Guid.NewGuid();
		public string Name { get; set; }
		public WorksetKind Kind { get; set; }
	}

	public class WorksetTable
	{
		readonly Document _document;
		internal WorksetTable(Document document) { _document = document; }
		public Workset GetWorkset(WorksetId id) => _document.Worksets.FirstOrDefault(w => w.Id.IntegerValue == id?.IntegerValue);
	}

	public class FilteredWorksetCollector
	{
		readonly Document _document;
		WorksetKind? _kind;
		public FilteredWorksetCollector(Document document) { _document = document; }
		public void OfKind(WorksetKind kind) { _kind = kind; }
		public IList<Workset> ToWorksets() => _document.Worksets.Where(w => _kind == null || w.Kind == _kind).ToList();
	}

	public static class WorksharingUtils
	{
		public static ModelUpdatesStatus GetModelUpdatesStatus(Document document, ElementId id) => document.GetElement(id).UpdatesStatus;

		/// <summary>Checks out the model's worksets among those named; returns them.</summary>
		public static ICollection<WorksetId> CheckoutWorksets(Document document, ICollection<WorksetId> worksetsToCheckout) =>
			document.Worksets.Where(w => worksetsToCheckout.Any(i => i.IntegerValue == w.Id.IntegerValue)).Select(w => w.Id).ToList();
	}

	// With no central model, what to relinquish and the lock callback have nothing to act on.

	public class RelinquishOptions
	{
		public RelinquishOptions(bool relinquishEverything) { }
		public bool StandardWorksets { get; set; }
	}

	public class SynchronizeWithCentralOptions
	{
		public bool SaveLocalBefore { get; set; }
		public bool SaveLocalAfter { get; set; }
		public void SetRelinquishOptions(RelinquishOptions options) { }
	}

	public interface ICentralLockedCallback
	{
		bool ShouldWaitForLockAvailability();
	}

	public class TransactWithCentralOptions
	{
		public void SetLockCallback(ICentralLockedCallback callback) { }
	}

	// Warnings

	public enum FailureSeverity { Warning, Error }

	public class FailureDefinitionId
	{
		public FailureDefinitionId(Guid guid) { Guid = guid; }
		public Guid Guid { get; }
	}

	public class FailureMessage
	{
		readonly FailureDefinitionId _id;
		public FailureMessage(FailureDefinitionId id) { _id = id; }
		public string Description { get; set; }
		public FailureSeverity Severity { get; set; }
		public List<ElementId> FailingElements { get; } = new List<ElementId>();
		public List<ElementId> AdditionalElements { get; } = new List<ElementId>();
		/// <summary>The default resolution's caption; null when the warning has no resolution.</summary>
		public string DefaultResolutionCaption { get; set; }
		public FailureDefinitionId GetFailureDefinitionId() => _id;
		public string GetDescriptionText() => Description;
		public FailureSeverity GetSeverity() => Severity;
		public ICollection<ElementId> GetFailingElements() => FailingElements;
		public ICollection<ElementId> GetAdditionalElements() => AdditionalElements;
		public bool HasResolutions() => DefaultResolutionCaption != null;
		public string GetDefaultResolutionCaption() => DefaultResolutionCaption;
	}

	public enum BuiltInCategory
	{
		OST_ProjectInformation = -2001, OST_RvtLinks, OST_SharedBasePoint, OST_ProjectBasePoint, OST_IOS_GeoSite, OST_IOS_GeoLocations,
		OST_SitePropertyLineSegment, OST_SunPath, OST_CoordinationModelGroup, OST_CoordinationModelLinks, OST_RoomTags, OST_Grids,
		OST_Rooms, OST_Walls, OST_TextNotes
	}

	public enum BuiltInParameter
	{
		ALL_MODEL_INSTANCE_COMMENTS = -3001, ALL_MODEL_MARK, ALL_MODEL_DESCRIPTION, ALL_MODEL_TYPE_COMMENTS, ALL_MODEL_TYPE_MARK,
		UNIFORMAT_CODE, KEYNOTE_PARAM, RVT_LINK_INSTANCE_NAME, OPTION_SET_ID, ROOM_NAME, SHEET_NAME, SHEET_NUMBER, VIEWER_SHEET_NUMBER,
		RBS_SYSTEM_NAME_PARAM, RBS_SYSTEM_CLASSIFICATION_PARAM, RBS_SYSTEM_ABBREVIATION_PARAM, RBS_DUCT_PIPE_SYSTEM_ABBREVIATION_PARAM,
		RBS_DUCT_SYSTEM_TYPE_PARAM, RBS_ELEC_PANEL_MCB_PARAM, RBS_ELEC_PANEL_SUBSYSTEM_ABBREV_PARAM
	}
}
