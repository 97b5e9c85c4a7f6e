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
	public class ElementId : IEquatable<ElementId>, IComparable<ElementId>
	{
		public static readonly ElementId InvalidElementId = new ElementId(-1);
		public ElementId(int id) { IntegerValue = id; }
		public ElementId(BuiltInCategory id) : this((int)id) { }
		public ElementId(BuiltInParameter id) : this((int)id) { }
		public int IntegerValue { get; }
		public bool Equals(ElementId other) => other is object && other.IntegerValue == IntegerValue;
		public override bool Equals(object obj) => Equals(obj as ElementId);
		public override int GetHashCode() => IntegerValue;
		public int CompareTo(ElementId other) => IntegerValue.CompareTo(other.IntegerValue);
		public override string ToString() => IntegerValue.ToString(CultureInfo.InvariantCulture);
		public static bool operator ==(ElementId a, ElementId b) => a is null ? b is null : a.Equals(b);
		public static bool operator !=(ElementId a, ElementId b) => !(a == b);
	}

	public class Category
	{
		public Category() { }
		public Category(BuiltInCategory id, string name) { Id = new ElementId(id); Name = name; }
		public ElementId Id { get; set; } = ElementId.InvalidElementId;
		public string Name { get; set; }
	}

	public class CategorySet : List<Category> { }
	public class Categories : List<Category> { }
	public class Settings { public Categories Categories { get; } = new Categories(); }

	public class Element
	{
		internal readonly Dictionary<Guid, Entity> Entities = new Dictionary<Guid, Entity>();
		public ElementId Id { get; set; } = ElementId.InvalidElementId;
		public string UniqueId { get; set; } = Guid.NewGuid().ToString();
		public virtual string Name { get; set; } = "";
		public Category Category { get; set; }
		public Document Document { get; internal set; }
		/// <summary>The element's type (ElementType); GetTypeId returns it.</summary>
		public ElementId TypeId { get; set; } = ElementId.InvalidElementId;
		public WorksetId WorksetId { get; set; } = WorksetId.InvalidWorksetId;
		public Location Location { get; set; }
		public BoundingBoxXYZ BoundingBox { get; set; }
		public ParameterSet Parameters { get; } = new ParameterSet();
		/// <summary>Where the element stands with central (worksharing).</summary>
		public ModelUpdatesStatus UpdatesStatus { get; set; } = ModelUpdatesStatus.CurrentWithCentral;
		public ExternalFileReference ExternalFileReference { get; set; }
		public Dictionary<ExternalResourceType, ExternalResourceReference> ExternalResources { get; } = new Dictionary<ExternalResourceType, ExternalResourceReference>();
		/// <summary>Elements of this model, and of linked ones, that this element monitors.</summary>
		public List<ElementId> MonitoredLocalIds { get; } = new List<ElementId>();
		public List<LinkElementId> MonitoredLinkIds { get; } = new List<LinkElementId>();

		public ElementId GetTypeId() => TypeId;
		public BoundingBoxXYZ get_BoundingBox(View view) => BoundingBox;
		public Parameter get_Parameter(BuiltInParameter parameterId) => Parameters.FirstOrDefault(p => p.Id.IntegerValue == (int)parameterId);
		public Parameter get_Parameter(Definition definition) => Parameters.FirstOrDefault(p => p.Definition == definition || p.Definition?.Name == definition?.Name);
		public Parameter LookupParameter(string name) => Parameters.FirstOrDefault(p => p.Definition?.Name == name);
		public ExternalResourceReference GetExternalResourceReference(ExternalResourceType type) => ExternalResources.TryGetValue(type, out var r) ? r : null;
		public bool IsMonitoringLocalElement() => MonitoredLocalIds.Count > 0;
		public bool IsMonitoringLinkElement() => MonitoredLinkIds.Count > 0;
		public ICollection<ElementId> GetMonitoredLocalElementIds() => MonitoredLocalIds.ToList();
		public IList<LinkElementId> GetMonitoredLinkElementIds() => MonitoredLinkIds.ToList();

		public Entity GetEntity(Schema schema) => schema != null && Entities.TryGetValue(schema.GUID, out var e) ? e : new Entity();
		public void SetEntity(Entity entity)
		{
			if (entity?.Schema == null) throw new ArgumentException("The entity has no schema.");
			Entities[entity.Schema.GUID] = entity;
		}
	}

	public class LinkElementId
	{
		public LinkElementId(ElementId linkInstanceId, ElementId linkedElementId) { LinkInstanceId = linkInstanceId; LinkedElementId = linkedElementId; }
		public ElementId LinkInstanceId { get; }
		public ElementId LinkedElementId { get; }
	}

	public class ElementSet : IEnumerable<Element>
	{
		readonly List<Element> _items = new List<Element>();
		public void Insert(Element e) => _items.Add(e);
		public int Size => _items.Count;
		public bool IsEmpty => _items.Count == 0;
		public IEnumerator<Element> GetEnumerator() => _items.GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}

	public class DocumentSet : IEnumerable<Document>
	{
		readonly List<Document> _items = new List<Document>();
		public void Insert(Document d) { if (!_items.Contains(d)) _items.Add(d); }
		public bool Erase(Document d) => _items.Remove(d);
		public bool Contains(Document d) => _items.Contains(d);
		public int Size => _items.Count;
		public IEnumerator<Document> GetEnumerator() => _items.GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}

	public enum StorageType { None, Integer, Double, String, ElementId }

	public class Definition
	{
		public Definition(string name, ForgeTypeId dataType = null) { Name = name; DataType = dataType; }
		public string Name { get; set; }
		/// <summary>The spec (SpecTypeId) of the value; none for text and other unmeasured values.</summary>
		public ForgeTypeId DataType { get; set; }
		public ForgeTypeId GetDataType() => DataType ?? new ForgeTypeId("");
	}

	public class ParameterSet : List<Parameter> { }

	public class Parameter
	{
		public Parameter() { }
		/// <summary>The storage type follows the value: int, double, string or ElementId.</summary>
		public Parameter(string name, object value, ForgeTypeId dataType = null)
		{
			Definition = new Definition(name, dataType);
			Value = value;
			StorageType = value is int ? StorageType.Integer : value is double ? StorageType.Double : value is string ? StorageType.String
				: value is ElementId ? StorageType.ElementId : StorageType.None;
		}
		public Parameter(BuiltInParameter id, string name, object value, ForgeTypeId dataType = null) : this(name, value, dataType) { Id = new ElementId(id); }

		/// <summary>A built-in parameter's id is its BuiltInParameter value.</summary>
		public ElementId Id { get; set; } = ElementId.InvalidElementId;
		public Definition Definition { get; set; }
		public bool IsShared { get; set; }
		public Guid GUID { get; set; }
		public StorageType StorageType { get; set; }
		/// <summary>The stored value (internal units): int, double, string or ElementId as the storage type says.</summary>
		public object Value { get; set; }
		/// <summary>The value as the document's units show it; when unset, the stored value as text.</summary>
		public string ValueString { get; set; }
		public string AsString() => StorageType == StorageType.String ? Value as string : null;
		public int AsInteger() => StorageType == StorageType.Integer && Value != null ? (int)Value : 0;
		public double AsDouble() => StorageType == StorageType.Double && Value != null ? (double)Value : 0;
		public ElementId AsElementId() => StorageType == StorageType.ElementId ? Value as ElementId ?? ElementId.InvalidElementId : ElementId.InvalidElementId;
		public string AsValueString() => ValueString ?? (Value is IFormattable f ? f.ToString(null, CultureInfo.InvariantCulture) : Value?.ToString());
	}

	public class Document
	{
		readonly List<Element> _elements = new List<Element>();
		int _nextId = 1000;
		public Document()
		{
			ProjectInformation = AddElement(new ProjectInfo { Name = "Project Information", Category = new Category(BuiltInCategory.OST_ProjectInformation, "Project Information") });
			SiteLocation = AddElement(new SiteLocation { Name = "Internal" });
		}

		public string Title { get; set; } = "";
		public string PathName { get; set; } = "";
		public Application Application { get; set; }
		public bool IsWorkshared { get; set; }
		public bool IsModelInCloud { get; set; }
		/// <summary>Set for a model in the cloud (ModelPathUtils.ConvertCloudGUIDsToCloudPath).</summary>
		public ModelPath CloudModelPath { get; set; }
		/// <summary>True while a transaction is open.</summary>
		public bool IsModifiable { get; internal set; }
		public ProjectInfo ProjectInformation { get; set; }
		public SiteLocation SiteLocation { get; set; }
		public Settings Settings { get; } = new Settings();
		public Units Units { get; set; } = new Units();
		public IList<Workset> Worksets { get; } = new List<Workset>();
		public IList<FailureMessage> Warnings { get; } = new List<FailureMessage>();
		/// <summary>Each SynchronizeWithCentral call, in order.</summary>
		public IList<SynchronizeWithCentralOptions> Synchronizations { get; } = new List<SynchronizeWithCentralOptions>();
		public IReadOnlyList<Element> Elements => _elements;
		public IList<Phase> Phases => _elements.OfType<Phase>().ToList();

		/// <summary>Adds an element to the model, giving it the next free id when it has none.</summary>
		public T AddElement<T>(T element) where T : Element
		{
			if (element.Id == ElementId.InvalidElementId)
				element.Id = new ElementId(_nextId++);
			element.Document = this;
			_elements.Add(element);
			return element;
		}

		public Element GetElement(ElementId id) => id == null ? null : _elements.FirstOrDefault(e => e.Id == id);
		public IList<FailureMessage> GetWarnings() => Warnings.ToList();
		public Units GetUnits() => Units;
		public WorksetTable GetWorksetTable() => new WorksetTable(this);
		public ModelPath GetCloudModelPath() => CloudModelPath ?? throw new Exceptions.InvalidOperationException("The model is not in the cloud.");

		internal void CheckModifiable()
		{
			if (!IsModifiable) throw new InvalidOperationException("The document is not in a transaction.");
		}

		public void SynchronizeWithCentral(TransactWithCentralOptions transactOptions, SynchronizeWithCentralOptions syncOptions)
		{
			if (!IsWorkshared) throw new InvalidOperationException("The document is not workshared.");
			Synchronizations.Add(syncOptions);
			foreach (var e in _elements) e.UpdatesStatus = ModelUpdatesStatus.CurrentWithCentral;
			if (syncOptions?.RelinquishOptions?.StandardWorksets == true)
				foreach (var w in Worksets.Where(w => w.Kind == WorksetKind.StandardWorkset)) w.IsEditable = false;
		}
	}

	public enum TransactionStatus { Uninitialized, Started, RolledBack, Committed }

	public class Transaction : IDisposable
	{
		readonly Document _document;
		public Transaction(Document document) { _document = document; }
		public Transaction(Document document, string name) : this(document) { Name = name; }
		public string Name { get; private set; }
		public TransactionStatus Status { get; private set; }

		public TransactionStatus Start() => Start(Name);
		public TransactionStatus Start(string name)
		{
			if (_document.IsModifiable) throw new InvalidOperationException("Another transaction is open on the document.");
			Name = name;
			_document.IsModifiable = true;
			return Status = TransactionStatus.Started;
		}
		public TransactionStatus Commit() { Close(); return Status = TransactionStatus.Committed; }
		public TransactionStatus RollBack() { Close(); return Status = TransactionStatus.RolledBack; }
		public void Dispose() { if (Status == TransactionStatus.Started) RollBack(); }
		void Close()
		{
			if (Status != TransactionStatus.Started) throw new InvalidOperationException("The transaction has not been started.");
			_document.IsModifiable = false;
		}
	}

	public abstract class ElementFilter
	{
		public abstract bool PassesFilter(Element element);
	}

	class PredicateFilter : ElementFilter
	{
		readonly Func<Element, bool> _test;
		public PredicateFilter(Func<Element, bool> test) { _test = test; }
		public override bool PassesFilter(Element element) => _test(element);
	}

	public class ElementMulticategoryFilter : ElementFilter
	{
		readonly HashSet<int> _ids;
		public ElementMulticategoryFilter(ICollection<BuiltInCategory> categories) { _ids = new HashSet<int>(categories.Select(c => (int)c)); }
		public override bool PassesFilter(Element element) => element.Category != null && _ids.Contains(element.Category.Id.IntegerValue);
	}

	/// <summary>Filters the document's element list; each call narrows it further.</summary>
	public class FilteredElementCollector : IEnumerable<Element>
	{
		readonly IEnumerable<Element> _source;
		readonly List<ElementFilter> _filters = new List<ElementFilter>();
		public FilteredElementCollector(Document document) { _source = document.Elements; }

		public FilteredElementCollector WherePasses(ElementFilter filter) { _filters.Add(filter); return this; }
		public FilteredElementCollector OfClass(Type type) => WherePasses(new PredicateFilter(type.IsInstanceOfType));
		public FilteredElementCollector OfCategory(BuiltInCategory category) => WherePasses(new ElementMulticategoryFilter(new[] { category }));
		public FilteredElementCollector WhereElementIsElementType() => WherePasses(new PredicateFilter(e => e is ElementType));
		public FilteredElementCollector WhereElementIsNotElementType() => WherePasses(new PredicateFilter(e => !(e is ElementType)));
		public IEnumerator<Element> GetEnumerator() => _source.Where(e => _filters.All(f => f.PassesFilter(e))).ToList().GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
		public IList<Element> ToElements() => this.ToList();
		public ICollection<ElementId> ToElementIds() => this.Select(e => e.Id).ToList();
	}

	// Worksharing

	public enum ModelUpdatesStatus { CurrentWithCentral, NotYetInCentral, DeletedInCentral, UpdatedInCentral }
	public enum WorksetKind { StandardWorkset, FamilyWorkset, ViewWorkset, OtherWorkset, UserWorkset }

	public class WorksetId : IEquatable<WorksetId>
	{
		public static readonly WorksetId InvalidWorksetId = new WorksetId(-1);
		public WorksetId(int id) { IntegerValue = id; }
		public int IntegerValue { get; }
		public bool Equals(WorksetId other) => other is object && other.IntegerValue == IntegerValue;
		public override bool Equals(object obj) => Equals(obj as WorksetId);
		public override int GetHashCode() => IntegerValue;
		public override string ToString() => IntegerValue.ToString(CultureInfo.InvariantCulture);
	}

	public class Workset
	{
		public WorksetId Id { get; set; }
		public Guid UniqueId { get; set; } = Guid.NewGuid();
		public string Name { get; set; }
		public WorksetKind Kind { get; set; } = WorksetKind.UserWorkset;
		/// <summary>Checked out by this user.</summary>
		public bool IsEditable { get; set; }
	}

	public class WorksetTable
	{
		readonly Document _document;
		internal WorksetTable(Document document) { _document = document; }
		public Workset GetWorkset(WorksetId id) => _document.Worksets.FirstOrDefault(w => w.Id.Equals(id));
	}

	public class FilteredWorksetCollector : IEnumerable<Workset>
	{
		readonly Document _document;
		WorksetKind? _kind;
		public FilteredWorksetCollector(Document document) { _document = document; }
		public FilteredWorksetCollector OfKind(WorksetKind kind) { _kind = kind; return this; }
		public IList<Workset> ToWorksets() => this.ToList();
		public IEnumerator<Workset> GetEnumerator() => _document.Worksets.Where(w => _kind == null || w.Kind == _kind).ToList().GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}

	public static class WorksharingUtils
	{
		public static ModelUpdatesStatus GetModelUpdatesStatus(Document document, ElementId id) =>
			(document.GetElement(id) ?? throw new ArgumentException("No such element.")).UpdatesStatus;

		/// <summary>Checks out the worksets named; returns those now held.</summary>
		public static ICollection<WorksetId> CheckoutWorksets(Document document, ICollection<WorksetId> worksetsToCheckout)
		{
			var held = new List<WorksetId>();
			foreach (var w in document.Worksets.Where(w => worksetsToCheckout.Contains(w.Id)))
			{
				w.IsEditable = true;
				held.Add(w.Id);
			}
			return held;
		}
	}

	public class RelinquishOptions
	{
		public RelinquishOptions(bool relinquishEverything) { StandardWorksets = relinquishEverything; }
		public bool StandardWorksets { get; set; }
	}

	public class SynchronizeWithCentralOptions
	{
		public bool SaveLocalBefore { get; set; }
		public bool SaveLocalAfter { get; set; }
		public RelinquishOptions RelinquishOptions { get; private set; }
		public void SetRelinquishOptions(RelinquishOptions options) { RelinquishOptions = options; }
	}

	public interface ICentralLockedCallback
	{
		bool ShouldWaitForLockAvailability();
	}

	public class TransactWithCentralOptions
	{
		public ICentralLockedCallback LockCallback { get; private set; }
		public void SetLockCallback(ICentralLockedCallback callback) { LockCallback = callback; }
	}

	// Warnings

	public enum FailureSeverity { None, Warning, Error, DocumentCorruption }

	public class FailureDefinitionId
	{
		public FailureDefinitionId(Guid guid) { Guid = guid; }
		public Guid Guid { get; }
	}

	public class FailureMessage
	{
		public FailureMessage(FailureDefinitionId id) { Id = id; }
		public FailureDefinitionId Id { get; }
		public string Description { get; set; }
		public FailureSeverity Severity { get; set; } = FailureSeverity.Warning;
		public List<ElementId> FailingElements { get; } = new List<ElementId>();
		public List<ElementId> AdditionalElements { get; } = new List<ElementId>();
		/// <summary>The default resolution's caption; null when the warning has no resolution.</summary>
		public string DefaultResolutionCaption { get; set; }
		public FailureDefinitionId GetFailureDefinitionId() => Id;
		public string GetDescriptionText() => Description;
		public FailureSeverity GetSeverity() => Severity;
		public ICollection<ElementId> GetFailingElements() => FailingElements.ToList();
		public ICollection<ElementId> GetAdditionalElements() => AdditionalElements.ToList();
		public bool HasResolutions() => DefaultResolutionCaption != null;
		public string GetDefaultResolutionCaption() => DefaultResolutionCaption;
	}

	public enum BuiltInCategory
	{
		INVALID = -1,
		OST_ProjectInformation = -2001, OST_RvtLinks, OST_SharedBasePoint, OST_ProjectBasePoint, OST_IOS_GeoSite, OST_IOS_GeoLocations,
		OST_SitePropertyLineSegment, OST_SunPath, OST_CoordinationModelGroup, OST_CoordinationModelLinks, OST_RoomTags, OST_Grids,
		OST_Rooms, OST_Levels, OST_Views, OST_Sheets, OST_Walls, OST_Doors, OST_TextNotes
	}

	public enum BuiltInParameter
	{
		INVALID = -1,
		ALL_MODEL_INSTANCE_COMMENTS = -3001, ALL_MODEL_MARK, ALL_MODEL_DESCRIPTION, ALL_MODEL_TYPE_COMMENTS, ALL_MODEL_TYPE_MARK,
		UNIFORMAT_CODE, KEYNOTE_PARAM, RVT_LINK_INSTANCE_NAME, OPTION_SET_ID, ROOM_NAME, SHEET_NAME, SHEET_NUMBER, VIEWER_SHEET_NUMBER,
		RBS_SYSTEM_NAME_PARAM, RBS_SYSTEM_CLASSIFICATION_PARAM, RBS_SYSTEM_ABBREVIATION_PARAM, RBS_DUCT_PIPE_SYSTEM_ABBREVIATION_PARAM,
		RBS_DUCT_SYSTEM_TYPE_PARAM, RBS_ELEC_PANEL_MCB_PARAM, RBS_ELEC_PANEL_SUBSYSTEM_ABBREV_PARAM
	}
}
