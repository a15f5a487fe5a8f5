using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;

namespace Welvidor.RevitAPI.ExtStorage
{
	/// <summary>
	/// Compares two values of one extensible storage field: by the field's container kind (simple, array, map),
	/// with a tolerance for doubles and points, element ids by value and sub-entities field by field.
	/// </summary>
	public class EntityFieldValueEqualityComparer : IEqualityComparer<Object>
	{
		private const double Tolerance = 1e-9;
		private readonly Field m_field;

		public EntityFieldValueEqualityComparer(Field field)
		{
			m_field = field;
		}

		public new Boolean Equals(Object x, Object y)
		{
			switch (m_field.ContainerType)
			{
				case ContainerType.Array:
					return SequenceEquals(x as IList, y as IList);
				case ContainerType.Map:
					IDictionary a = x as IDictionary, b = y as IDictionary;
					if (a == null || b == null)
						return a == b;
					return a.Count == b.Count && a.Keys.Cast<Object>().All(k => b.Contains(k) && ValueEquals(a[k], b[k]));
				default:
					return ValueEquals(x, y);
			}
		}

		public Int32 GetHashCode(Object obj)
		{
			return 0;
		}

		private Boolean SequenceEquals(IList a, IList b)
		{
			if (a == null || b == null)
				return a == b;
			if (a.Count != b.Count)
				return false;
			for (int i = 0; i < a.Count; i++)
				if (!ValueEquals(a[i], b[i]))
					return false;
			return true;
		}

		private static Boolean ValueEquals(Object x, Object y)
		{
			if (x == null || y == null)
				return x == y;
			if (x is Double || x is Single)
				return Math.Abs(Convert.ToDouble(x) - Convert.ToDouble(y)) <= Tolerance;
			if (x is XYZ)
				return ((XYZ)x).IsAlmostEqualTo((XYZ)y, Tolerance);
			if (x is UV)
				return Math.Abs(((UV)x).U - ((UV)y).U) <= Tolerance && Math.Abs(((UV)x).V - ((UV)y).V) <= Tolerance;
			if (x is ElementId)
				return ((ElementId)x).IntegerValue == ((ElementId)y).IntegerValue;
			if (x is Entity)
				return EntityEquals((Entity)x, (Entity)y);
			return x.Equals(y);
		}

		private static Boolean EntityEquals(Entity a, Entity b)
		{
			if (a.IsValid() != b.IsValid())
				return false;
			if (!a.IsValid())
				return true;
			if (a.Schema.GUID != b.Schema.GUID)
				return false;
			return a.Schema.ListFields().All(f => new EntityFieldValueEqualityComparer(f).Equals(a.GetFieldValue(f), b.GetFieldValue(f)));
		}
	}

	public static class EntityExtensions
	{
		/// <summary>
		/// Reads a field of any value type and container kind as an object, through Entity.Get.
		/// </summary>
		public static Object GetFieldValue(this Entity entity, Field field)
		{
			Type valueType = field.ValueType;
			if (field.ContainerType == ContainerType.Array)
				valueType = typeof(IList<>).MakeGenericType(field.ValueType);
			else if (field.ContainerType == ContainerType.Map)
				valueType = typeof(IDictionary<,>).MakeGenericType(field.KeyType, field.ValueType);

			var get = typeof(Entity).GetMethods().First(m => m.Name == "Get" && m.IsGenericMethod
				&& m.GetParameters().Length == 1 && m.GetParameters()[0].ParameterType == typeof(Field));
			return get.MakeGenericMethod(valueType).Invoke(entity, new Object[] { field });
		}
	}
}
