using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Welvidor.RevitAPI.Common;

namespace Welvidor.RevitAPI.Utils
{
	/// <summary>
	/// Parameters known by name (ids 1000-1999, see CParamDef.paramId).
	/// </summary>
	public enum CParamId
	{
		FLOW = 1000,
		WATER_INPUT_TEMPERATURE,
		WATER_OUTPUT_TEMPERATURE
	}

	/// <summary>
	/// Shared parameters, known by GUID (ids 2000-2999, see CParamDef.paramId).
	/// </summary>
	public enum CSharedParamId
	{
		ducting_qv = 2000,
		piping_qv,
		cooling_qv,
		sprinkler_qv,
		Load,
		NumberOfPoles,
		CosPhi,
		Voltage,
		ELoadClassification,
		response_time,
		ParamsCreated,
		SYSTEM_PREFIX_SUFFIX
	}

	/// <summary>
	/// Other name of the shared parameter ids; each points at its CSharedParamId.
	/// </summary>
	public static class SharedParamId
	{
		public const CSharedParamId SYSTEM_PREFIX_SUFFIX = CSharedParamId.SYSTEM_PREFIX_SUFFIX;
	}

	/// <summary>
	/// The names of CParamId and the definitions (name, GUID, type, group, instance or type) of CSharedParamId.
	/// </summary>
	public static class CParamTable
	{
		private static readonly Dictionary<CParamId, string> m_names = new Dictionary<CParamId, string>
		{
			// flow of the sewer points (family parameter "Flow_Sewer"), the products CParamId.FLOW is set on
			{ CParamId.FLOW, "Flow_Sewer" },
			{ CParamId.WATER_INPUT_TEMPERATURE, "Water_Input_Temperature" },
			{ CParamId.WATER_OUTPUT_TEMPERATURE, "Water_Output_Temperature" }
		};

		private static readonly Dictionary<CSharedParamId, CSharedParamDef> m_shared = new Dictionary<CSharedParamId, CSharedParamDef>();

		static CParamTable()
		{
			add(CSharedParamId.ducting_qv, "magi_ducting_qv", "abb46856-e63c-4429-b0f0-dab0c8a5d57d", ParameterType.HVACAirflow, BuiltInParameterGroup.PG_MECHANICAL_AIRFLOW, true);
			add(CSharedParamId.piping_qv, "magi_piping_qv", "da9e5dbf-acd5-43e8-9764-b297749966fd", ParameterType.PipingFlow, BuiltInParameterGroup.PG_PLUMBING, true);
			add(CSharedParamId.cooling_qv, "magi_cooling_qv", "de23fc12-eb04-4902-b4e8-1db18ba97c0c", ParameterType.PipingFlow, BuiltInParameterGroup.PG_PLUMBING, true);
			add(CSharedParamId.sprinkler_qv, "magi_sprinkler_qv", "7ddd30c0-b324-49a7-8969-136e1fe082c1", ParameterType.PipingFlow, BuiltInParameterGroup.PG_FIRE_PROTECTION, true);
			// active power: the "Apparent Load" formula of the electrical families is "magiActivePower / magiCosPhi"
			add(CSharedParamId.Load, "magiActivePower", "57798160-1e74-4a83-8a84-69e0c1cf0b16", ParameterType.ElectricalPower, BuiltInParameterGroup.PG_ELECTRICAL_LOADS, false);
			add(CSharedParamId.NumberOfPoles, "magiNumberOfPoles", "1da9966d-f43c-423e-96bc-fe9b8267cf84", ParameterType.NumberOfPoles, BuiltInParameterGroup.PG_ELECTRICAL_LOADS, false);
			add(CSharedParamId.CosPhi, "magiCosPhi", "455f2018-1e5a-4b93-98bd-fb99dab0d057", ParameterType.Number, BuiltInParameterGroup.PG_ELECTRICAL_LOADS, false);
			add(CSharedParamId.Voltage, "magiVoltage", "fe740872-6a89-40f3-a394-c405614b1359", ParameterType.ElectricalPotential, BuiltInParameterGroup.PG_ELECTRICAL_LOADS, false);
			add(CSharedParamId.ELoadClassification, "magiELoadClassification", "738799ca-60fe-4c36-bdad-1fe26a904a3d", ParameterType.LoadClassification, BuiltInParameterGroup.PG_ELECTRICAL_LOADS, false);
			// set on the sprinkler's family type
			add(CSharedParamId.response_time, "magi_response_time", "436a7b54-2245-452e-97cd-d4dbec086ebb", ParameterType.Text, BuiltInParameterGroup.PG_FIRE_PROTECTION, false);
			// set on the project information once the AHU families are made
			add(CSharedParamId.ParamsCreated, "magiParamsCreated", "7dde6e37-8ec9-4a14-8b00-592245bd89a3", ParameterType.Text, BuiltInParameterGroup.PG_DATA, true);
			// read from duct and pipe systems as the prefix of their names
			add(CSharedParamId.SYSTEM_PREFIX_SUFFIX, "magiSystemPrefixSuffix", "6d4c46de-9824-4f4e-8db3-a40503ff2a84", ParameterType.Text, BuiltInParameterGroup.PG_IDENTITY_DATA, true);
		}

		private static void add(CSharedParamId id, string name, string guid, ParameterType type, BuiltInParameterGroup group, bool isInstance)
		{
			m_shared[id] = new CSharedParamDef(id, name, new Guid(guid), type, group, isInstance);
		}

		/// <summary>
		/// The name of the parameter, or null for an id without one.
		/// </summary>
		public static string name(CParamId id)
		{
			string name;
			return m_names.TryGetValue(id, out name) ? name : null;
		}

		public static CSharedParamDef definition(CSharedParamId id)
		{
			return m_shared[id];
		}
	}
}
