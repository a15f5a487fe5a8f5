// Plain stand-in of the host API (see README.md, Stand-ins): extensible storage (schemas, fields, entities).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB.ExtensibleStorage
{
	public enum AccessLevel { Public, Vendor, Application }
	public enum ContainerType { Simple, Array, Map }

	public partial class Schema
	{
		private static readonly Dictionary<Guid, Schema> s_schemas = new Dictionary<Guid, Schema>();
		internal readonly List<Field> m_fields = new List<Field>();
		internal Schema(Guid guid, string name) { GUID = guid; SchemaName = name; }
		public Guid GUID { get; }
		public string SchemaName { get; }
		public string VendorId { get; internal set; } = "";
		public string Documentation { get; internal set; } = "";
		public AccessLevel ReadAccessLevel { get; internal set; }
		public AccessLevel WriteAccessLevel { get; internal set; }
		public static Schema Lookup(Guid guid) => s_schemas.TryGetValue(guid, out Schema s) ? s : null;
		internal static void register(Schema s) => s_schemas[s.GUID] = s;
		public Field GetField(string name) => m_fields.FirstOrDefault(f => f.FieldName == name);
		public IList<Field> ListFields() => m_fields.ToList();
	}

	public partial class Field
	{
		internal Field(Schema schema, string name, ContainerType container, Type valueType, Type keyType)
		{
			Schema = schema; FieldName = name; ContainerType = container; ValueType = valueType; KeyType = keyType;
		}
		public Schema Schema { get; }
		public string FieldName { get; }
		public ContainerType ContainerType { get; }
		public Type ValueType { get; }
		public Type KeyType { get; }
		public string Documentation { get; internal set; } = "";
	}

	public partial class FieldBuilder
	{
		internal readonly Field m_field;
		internal FieldBuilder(Field f) { m_field = f; }
		public FieldBuilder SetDocumentation(string d) { m_field.Documentation = d; return this; }
	}

	public partial class SchemaBuilder
	{
		private readonly Guid m_guid;
		private string m_name = "";
		private readonly List<FieldBuilder> m_builders = new List<FieldBuilder>();
		private AccessLevel m_read, m_write;
		private string m_vendor = "", m_doc = "";
		private Schema m_schema;
		public SchemaBuilder(Guid guid) { m_guid = guid; }
		public SchemaBuilder SetSchemaName(string name) { m_name = name; return this; }
		public SchemaBuilder SetReadAccessLevel(AccessLevel a) { m_read = a; return this; }
		public SchemaBuilder SetWriteAccessLevel(AccessLevel a) { m_write = a; return this; }
		public SchemaBuilder SetVendorId(string v) { m_vendor = v; return this; }
		public SchemaBuilder SetDocumentation(string d) { m_doc = d; return this; }
		public bool Ready() => !string.IsNullOrEmpty(m_name);
		private Schema schema => m_schema ?? (m_schema = new Schema(m_guid, m_name));
		private FieldBuilder add(string name, ContainerType c, Type value, Type key)
		{
			if (m_builders.Any(b => b.m_field.FieldName == name)) throw new Autodesk.Revit.Exceptions.ArgumentException("The field name is already in use.");
			FieldBuilder b = new FieldBuilder(new Field(schema, name, c, value, key));
			m_builders.Add(b);
			return b;
		}
		public FieldBuilder AddSimpleField(string name, Type type) => add(name, ContainerType.Simple, type, null);
		public FieldBuilder AddArrayField(string name, Type type) => add(name, ContainerType.Array, type, null);
		public FieldBuilder AddMapField(string name, Type key, Type value) => add(name, ContainerType.Map, value, key);
		public Schema Finish()
		{
			if (Schema.Lookup(m_guid) != null) throw new Autodesk.Revit.Exceptions.InvalidOperationException("A schema with this GUID already exists.");
			Schema s = schema;
			s.ReadAccessLevel = m_read; s.WriteAccessLevel = m_write; s.VendorId = m_vendor; s.Documentation = m_doc;
			s.m_fields.AddRange(m_builders.Select(b => b.m_field));
			Schema.register(s);
			return s;
		}
	}

	public partial class Entity
	{
		internal readonly Dictionary<string, object> m_values = new Dictionary<string, object>();
		public Entity() { }
		public Entity(Schema schema) { Schema = schema; }
		public Entity(Guid schemaGuid) { Schema = Schema.Lookup(schemaGuid); }
		public Entity(Entity other) { Schema = other.Schema; foreach (var kv in other.m_values) m_values[kv.Key] = kv.Value; }
		public Schema Schema { get; }
		public bool IsValid() => Schema != null;

		private Field field(string name)
		{
			Field f = Schema?.GetField(name);
			if (f == null) throw new Autodesk.Revit.Exceptions.ArgumentException("There is no field " + name + " in the schema.");
			return f;
		}
		private static void check<T>(Field f)
		{
			Type expected = f.ContainerType == ContainerType.Simple ? f.ValueType
				: f.ContainerType == ContainerType.Array ? typeof(IList<>).MakeGenericType(f.ValueType)
				: typeof(IDictionary<,>).MakeGenericType(f.KeyType, f.ValueType);
			if (typeof(T) != expected) throw new Autodesk.Revit.Exceptions.InvalidOperationException("The type " + typeof(T).Name + " does not match the field " + f.FieldName + ".");
		}
		public T Get<T>(Field f)
		{
			check<T>(f);
			if (m_values.TryGetValue(f.FieldName, out object v)) return (T)v;
			if (f.ContainerType == ContainerType.Array) return (T)Activator.CreateInstance(typeof(List<>).MakeGenericType(f.ValueType));
			if (f.ContainerType == ContainerType.Map) return (T)Activator.CreateInstance(typeof(Dictionary<,>).MakeGenericType(f.KeyType, f.ValueType));
			if (typeof(T) == typeof(string)) return (T)(object)"";
			if (typeof(T) == typeof(ElementId)) return (T)(object)ElementId.InvalidElementId;
			return default(T);
		}
		public T Get<T>(string name) => Get<T>(field(name));
		public T Get<T>(Field f, DisplayUnitType unit) => Get<T>(f);
		public T Get<T>(string name, DisplayUnitType unit) => Get<T>(field(name));
		public void Set<T>(Field f, T value)
		{
			check<T>(f);
			if (typeof(T) == typeof(double) || typeof(T) == typeof(float) || typeof(T) == typeof(XYZ) || typeof(T) == typeof(UV))
				throw new Autodesk.Revit.Exceptions.ArgumentException("A unit must be given for the field " + f.FieldName + ".");
			m_values[f.FieldName] = value;
		}
		public void Set<T>(string name, T value) => Set<T>(field(name), value);
		public void Set<T>(Field f, T value, DisplayUnitType unit) { check<T>(f); m_values[f.FieldName] = value; }
		public void Set<T>(string name, T value, DisplayUnitType unit) => Set<T>(field(name), value, unit);
	}
}
