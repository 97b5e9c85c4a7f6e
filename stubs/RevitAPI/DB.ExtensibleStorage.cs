// Stand-in for Revit's API (a CAD host program that cannot run here): extensible storage kept in memory.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB.ExtensibleStorage
{
	public enum AccessLevel { Public }

	public class Schema
	{
		internal static readonly Dictionary<Guid, Schema> Registry = new Dictionary<Guid, Schema>();
		internal readonly List<Field> Fields = new List<Field>();
		internal Schema(Guid guid) { GUID = guid; }
		internal Guid GUID { get; }
		public static Schema Lookup(Guid guid) { lock (Registry) return Registry.TryGetValue(guid, out var s) ? s : null; }
		public Field GetField(string fieldName) => Fields.FirstOrDefault(f => f.FieldName == fieldName);
	}

	public class Field
	{
		internal Field(Schema schema, string name) { Schema = schema; FieldName = name; }
		internal Schema Schema { get; }
		internal string FieldName { get; }
	}

	public class FieldBuilder { }

	public class SchemaBuilder
	{
		readonly Schema _schema;
		public SchemaBuilder(Guid guid) { _schema = new Schema(guid); }
		// Any add-in reads any schema here: name and access level change nothing.
		public void SetReadAccessLevel(AccessLevel level) { }
		public void SetSchemaName(string name) { }
		public FieldBuilder AddSimpleField(string fieldName, Type fieldType)
		{
			_schema.Fields.Add(new Field(_schema, fieldName));
			return new FieldBuilder();
		}
		/// <summary>Registers the schema, so Schema.Lookup finds it from now on.</summary>
		public Schema Finish()
		{
			lock (Schema.Registry) Schema.Registry[_schema.GUID] = _schema;
			return _schema;
		}
	}

	public class Entity
	{
		readonly Dictionary<Field, object> _values = new Dictionary<Field, object>();
		/// <summary>An invalid entity: no schema.</summary>
		internal Entity() { }
		public Entity(Schema schema) { Schema = schema; }
		public Schema Schema { get; }
		public T Get<T>(Field field) => _values.TryGetValue(Check(field), out var v) ? (T)v : default(T);
		public void Set<T>(Field field, T value) => _values[Check(field)] = value;
		Field Check(Field field) =>
			Schema != null && field?.Schema == Schema ? field : throw new ArgumentException("The field does not belong to this entity's schema.");
	}

	public class DataStorage : Element
	{
		/// <summary>Adds a new data store to the document (inside a transaction).</summary>
		public static DataStorage Create(Document document) =>
			document.IsModifiable ? document.AddElement(new DataStorage()) : throw new InvalidOperationException("The document is not in a transaction.");
	}

	/// <summary>Passes elements holding an entity of the schema.</summary>
	public class ExtensibleStorageFilter : ElementFilter
	{
		readonly Guid _schemaGuid;
		public ExtensibleStorageFilter(Guid schemaGuid) { _schemaGuid = schemaGuid; }
		internal override bool PassesFilter(Element element) => element.Entities.ContainsKey(_schemaGuid);
	}
}
