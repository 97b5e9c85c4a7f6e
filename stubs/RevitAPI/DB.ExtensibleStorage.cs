// Stand-in for Revit's API (a CAD host program that cannot run here): extensible storage kept in memory.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB.ExtensibleStorage
{
	public enum AccessLevel { Public, Vendor, Application }

	public class Schema
	{
		static readonly Dictionary<Guid, Schema> Registry = new Dictionary<Guid, Schema>();
		internal readonly List<Field> Fields = new List<Field>();
		internal Schema(Guid guid) { GUID = guid; }
		public Guid GUID { get; }
		public string SchemaName { get; internal set; }
		public AccessLevel ReadAccessLevel { get; internal set; }
		public static Schema Lookup(Guid guid) { lock (Registry) return Registry.TryGetValue(guid, out var s) ? s : null; }
		internal static void Register(Schema s) { lock (Registry) Registry[s.GUID] = s; }
		public Field GetField(string fieldName) => Fields.FirstOrDefault(f => f.FieldName == fieldName);
		public IList<Field> ListFields() => Fields.ToList();
	}

	public class Field
	{
		internal Field(Schema schema, string name, Type valueType) { Schema = schema; FieldName = name; ValueType = valueType; }
		public Schema Schema { get; }
		public string FieldName { get; }
		public Type ValueType { get; }
	}

	public class FieldBuilder
	{
		internal FieldBuilder(string name, Type type) { Name = name; Type = type; }
		internal string Name { get; }
		internal Type Type { get; }
	}

	public class SchemaBuilder
	{
		readonly Schema _schema;
		readonly List<FieldBuilder> _fields = new List<FieldBuilder>();
		public SchemaBuilder(Guid guid) { _schema = new Schema(guid); }
		public SchemaBuilder SetReadAccessLevel(AccessLevel level) { _schema.ReadAccessLevel = level; return this; }
		public SchemaBuilder SetSchemaName(string name) { _schema.SchemaName = name; return this; }
		public FieldBuilder AddSimpleField(string fieldName, Type fieldType)
		{
			var f = new FieldBuilder(fieldName, fieldType);
			_fields.Add(f);
			return f;
		}
		/// <summary>Builds the schema and registers it, so Schema.Lookup finds it from now on.</summary>
		public Schema Finish()
		{
			if (string.IsNullOrEmpty(_schema.SchemaName))
				throw new InvalidOperationException("The schema has no name.");
			foreach (var f in _fields)
				_schema.Fields.Add(new Field(_schema, f.Name, f.Type));
			Schema.Register(_schema);
			return _schema;
		}
	}

	public class Entity
	{
		readonly Dictionary<string, object> _values = new Dictionary<string, object>();
		/// <summary>An invalid entity: no schema.</summary>
		public Entity() { }
		public Entity(Schema schema) { Schema = schema; }
		public Schema Schema { get; }
		public bool IsValid() => Schema != null;
		public T Get<T>(Field field) => _values.TryGetValue(Check(field).FieldName, out var v) ? (T)v : default(T);
		public T Get<T>(string fieldName) => Get<T>(Schema?.GetField(fieldName));
		public void Set<T>(Field field, T value) => _values[Check(field).FieldName] = value;
		public void Set<T>(string fieldName, T value) => Set(Schema?.GetField(fieldName), value);
		Field Check(Field field)
		{
			if (Schema == null || field == null || field.Schema != Schema)
				throw new ArgumentException("The field does not belong to this entity's schema.");
			return field;
		}
	}

	public class DataStorage : Element
	{
		/// <summary>Adds a new data store to the document (inside a transaction).</summary>
		public static DataStorage Create(Document document)
		{
			document.CheckModifiable();
			var d = new DataStorage();
			document.AddElement(d);
			return d;
		}
	}

	/// <summary>Passes elements holding an entity of the schema.</summary>
	public class ExtensibleStorageFilter : ElementFilter
	{
		public ExtensibleStorageFilter(Guid schemaGuid) { SchemaGuid = schemaGuid; }
		public Guid SchemaGuid { get; }
		public override bool PassesFilter(Element element) => element.Entities.ContainsKey(SchemaGuid);
	}
}
