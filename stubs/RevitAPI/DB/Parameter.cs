// Plain stand-in of the host API (see README.md, Stand-ins): parameters and units.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
	public enum StorageType { None, Integer, Double, String, ElementId }

	public partial class Definition
	{
		internal Definition(string name, ParameterType type, BuiltInParameterGroup group) { Name = name; ParameterType = type; ParameterGroup = group; }
		public string Name { get; internal set; }
		public ParameterType ParameterType { get; internal set; }
		public BuiltInParameterGroup ParameterGroup { get; internal set; }
	}

	public partial class InternalDefinition : Definition
	{
		internal InternalDefinition(string name, ParameterType type, BuiltInParameterGroup group, BuiltInParameter bip) : base(name, type, group) { BuiltInParameter = bip; }
		public BuiltInParameter BuiltInParameter { get; }
	}

	public partial class Parameter
	{
		private object m_value;
		private readonly Func<object> m_computed;

		internal static string Key(BuiltInParameter id) => "#" + ((int)id).ToString();
		internal static StorageType storageOf(ParameterType t)
		{
			switch (t)
			{
				case ParameterType.Text: case ParameterType.URL: case ParameterType.MultilineText: return StorageType.String;
				case ParameterType.Integer: case ParameterType.YesNo: case ParameterType.NumberOfPoles: case ParameterType.LoadClassification: return StorageType.Integer;
				case ParameterType.Material: case ParameterType.FamilyType: case ParameterType.Image: return StorageType.ElementId;
				default: return StorageType.Double;
			}
		}

		internal Parameter(Element owner, BuiltInParameter id, StorageType type)
		{
			Element = owner; StorageType = type;
			Definition = new InternalDefinition(Enum.IsDefined(typeof(BuiltInParameter), id) ? id.ToString() : ((int)id).ToString(), ParameterType.Invalid, BuiltInParameterGroup.INVALID, id);
			Id = new ElementId((int)id);
			m_value = defaultOf(type);
		}
		internal Parameter(Element owner, string name, StorageType type, ParameterType ptype = ParameterType.Invalid, BuiltInParameterGroup group = BuiltInParameterGroup.INVALID)
		{
			Element = owner; StorageType = type;
			Definition = new InternalDefinition(name, ptype, group, BuiltInParameter.INVALID);
			Id = new ElementId(Math.Abs(name.GetHashCode() % 1000000) + 1000000);
			m_value = defaultOf(type);
		}
		private Parameter(Element owner, BuiltInParameter id, Func<object> computed) : this(owner, id, StorageType.None)
		{
			m_computed = computed; IsReadOnly = true;
			object v = computed();
			StorageType = v is ElementId ? StorageType.ElementId : v is string ? StorageType.String : v is int ? StorageType.Integer : StorageType.Double;
		}
		internal static Parameter Computed(Element owner, BuiltInParameter id, Func<object> value) => new Parameter(owner, id, value);
		internal Parameter cloneFor(Element owner) { Parameter p = (Parameter)MemberwiseClone(); p.Element = owner; return p; }
		private static object defaultOf(StorageType t) =>
			t == StorageType.Integer ? (object)0 : t == StorageType.Double ? (object)0.0 : t == StorageType.String ? (object)null : t == StorageType.ElementId ? (object)ElementId.InvalidElementId : null;

		public Element Element { get; private set; }
		public Definition Definition { get; }
		public ElementId Id { get; }
		public StorageType StorageType { get; private set; }
		public bool IsReadOnly { get; internal set; }
		public bool IsShared => GUID != Guid.Empty;
		public Guid GUID { get; internal set; } = Guid.Empty;
		public bool HasValue { get; private set; }
		/// <summary>Family parameter that drives this one inside a family document (FamilyManager.AssociateElementParameterToFamilyParameter).</summary>
		internal FamilyParameter m_associated;

		private object value => m_computed != null ? m_computed() : m_value;
		public double AsDouble() => value is double d ? d : value is int i ? i : 0.0;
		public int AsInteger() => value is int i ? i : 0;
		public string AsString() => value as string;
		public ElementId AsElementId() => value as ElementId ?? ElementId.InvalidElementId;
		public string AsValueString()
		{
			object v = value;
			if (v is double d) return d.ToString("0.###", System.Globalization.CultureInfo.InvariantCulture);
			return v?.ToString();
		}

		private bool put(object v, StorageType t)
		{
			if (IsReadOnly) throw new Autodesk.Revit.Exceptions.InvalidOperationException("The parameter is read-only.");
			if (StorageType != t && !(StorageType == StorageType.Double && t == StorageType.Integer)) return false;
			Element?.Document?.checkModifiable();
			m_value = StorageType == StorageType.Double && v is int n ? (object)(double)n : v;
			HasValue = true;
			Element?.parameterSet(this);
			return true;
		}
		public bool Set(double v) => put(v, StorageType.Double);
		public bool Set(int v) => put(v, StorageType.Integer);
		public bool Set(string v) => put(v, StorageType.String);
		public bool Set(ElementId v) => put(v, StorageType.ElementId);
		public bool SetValueString(string s)
		{
			if (StorageType == StorageType.Double && double.TryParse(s, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double d)) return Set(d);
			if (StorageType == StorageType.Integer && int.TryParse(s, out int i)) return Set(i);
			return StorageType == StorageType.String && Set(s);
		}
		/// <summary>Sets the value without the read-only and transaction checks; used by the stand-in itself.</summary>
		internal void init(object v) { m_value = v; HasValue = v != null; }
		public override string ToString() => Definition.Name + "=" + AsValueString();
	}

	public partial class ParameterSet : IEnumerable
	{
		internal readonly List<Parameter> m_items = new List<Parameter>();
		public bool Insert(Parameter p) { m_items.Add(p); return true; }
		public int Size => m_items.Count;
		public bool IsEmpty => m_items.Count == 0;
		public IEnumerator GetEnumerator() => m_items.GetEnumerator();
	}



	public enum DisplayUnitType
	{
		DUT_UNDEFINED = -2, DUT_CUSTOM = -1, DUT_METERS = 0, DUT_CENTIMETERS, DUT_MILLIMETERS, DUT_DECIMAL_FEET, DUT_DECIMAL_INCHES,
		DUT_SQUARE_METERS, DUT_CUBIC_METERS, DUT_DECIMAL_DEGREES, DUT_RADIANS, DUT_GENERAL, DUT_LITERS_PER_SECOND, DUT_CUBIC_METERS_PER_HOUR,
		DUT_CUBIC_METERS_PER_SECOND, DUT_CUBIC_FEET_PER_MINUTE, DUT_PASCALS, DUT_KILOPASCALS, DUT_WATTS, DUT_KILOWATTS, DUT_CELSIUS, DUT_KELVIN,
		DUT_VOLTS, DUT_VOLT_AMPERES, DUT_KILOGRAMS_MASS, DUT_METERS_PER_SECOND, DUT_LITERS_PER_MINUTE
	}

	public static partial class UnitUtils
	{
		private const double FT = 0.3048;
		// factor (and offset) from the display unit to the internal unit (feet, ft³/s, kg/(ft·s²), W, K ...)
		private static double factor(DisplayUnitType u, out double offset)
		{
			offset = 0;
			switch (u)
			{
				case DisplayUnitType.DUT_METERS: return 1 / FT;
				case DisplayUnitType.DUT_CENTIMETERS: return 0.01 / FT;
				case DisplayUnitType.DUT_MILLIMETERS: return 0.001 / FT;
				case DisplayUnitType.DUT_DECIMAL_INCHES: return 1.0 / 12;
				case DisplayUnitType.DUT_SQUARE_METERS: return 1 / (FT * FT);
				case DisplayUnitType.DUT_CUBIC_METERS: return 1 / (FT * FT * FT);
				case DisplayUnitType.DUT_DECIMAL_DEGREES: return Math.PI / 180;
				case DisplayUnitType.DUT_LITERS_PER_SECOND: return 0.001 / (FT * FT * FT);
				case DisplayUnitType.DUT_LITERS_PER_MINUTE: return 0.001 / 60 / (FT * FT * FT);
				case DisplayUnitType.DUT_CUBIC_METERS_PER_HOUR: return 1 / 3600.0 / (FT * FT * FT);
				case DisplayUnitType.DUT_CUBIC_METERS_PER_SECOND: return 1 / (FT * FT * FT);
				case DisplayUnitType.DUT_CUBIC_FEET_PER_MINUTE: return 1 / 60.0;
				case DisplayUnitType.DUT_PASCALS: return FT;
				case DisplayUnitType.DUT_KILOPASCALS: return 1000 * FT;
				case DisplayUnitType.DUT_WATTS: return 1 / (FT * FT);
				case DisplayUnitType.DUT_KILOWATTS: return 1000 / (FT * FT);
				case DisplayUnitType.DUT_VOLT_AMPERES: return 1 / (FT * FT);
				case DisplayUnitType.DUT_VOLTS: return 1 / (FT * FT);
				case DisplayUnitType.DUT_METERS_PER_SECOND: return 1 / FT;
				case DisplayUnitType.DUT_CELSIUS: offset = 273.15; return 1;
				default: return 1;
			}
		}
		public static double ConvertToInternalUnits(double value, DisplayUnitType unit) { double f = factor(unit, out double o); return (value + o) * f; }
		public static double ConvertFromInternalUnits(double value, DisplayUnitType unit) { double f = factor(unit, out double o); return value / f - o; }
	}

	public enum ParameterType
	{
		Invalid = 0, Text, Integer, Number, Length, Area, Volume, Angle, URL, Material, YesNo, Force, Currency, FamilyType, Image, MultilineText,
		HVACDensity, HVACEnergy, HVACFriction, HVACPower, HVACPressure, HVACTemperature, HVACVelocity, HVACAirflow, HVACDuctSize, HVACCrossSection,
		HVACHeatGain, HVACRoughness, HVACDynamicViscosity, HVACAirflowDensity, HVACCoefficientOfHeatTransfer,
		ElectricalCurrent, ElectricalPotential, ElectricalFrequency, ElectricalIlluminance, ElectricalLuminousFlux, ElectricalPower,
		ElectricalApparentPower, ElectricalWattage, ElectricalTemperature, NumberOfPoles, LoadClassification,
		PipingDensity, PipingFlow, PipingFriction, PipingPressure, PipingTemperature, PipingVelocity, PipingViscosity, PipingRoughness,
		PipingVolume, PipeSize, PipeDimension, PipeMass, HVACSlope, PipingSlope, Mass, MassDensity
	}

	public enum BuiltInParameterGroup
	{
		INVALID = -1, PG_GENERAL = -5000000, PG_DATA, PG_GEOMETRY, PG_CONSTRAINTS, PG_CONSTRUCTION, PG_GRAPHICS, PG_IDENTITY_DATA,
		PG_MATERIALS, PG_MECHANICAL, PG_MECHANICAL_AIRFLOW, PG_MECHANICAL_LOADS, PG_MECHANICAL_DUCTCALCULATEDSIZE, PG_PLUMBING,
		PG_ELECTRICAL, PG_ELECTRICAL_LOADS, PG_ELECTRICAL_ENGINEERING, PG_TEXT, PG_VISIBILITY, PG_PHASING, PG_FIRE_PROTECTION,
		PG_ENERGY_ANALYSIS, PG_FLEXIBLE, PG_IFC, PG_ANALYSIS_RESULTS
	}
}
