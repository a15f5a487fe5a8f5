/*
 * Gathers the document's duct and piping systems for product placement and builds display names
 * for them. getAirSystems and getPipingSystems each collect every system of one class, filter by
 * system type and a validity check on the system's family instances, name each entry, then sort by
 * name. Names combine an optional shared-parameter prefix with the system name, plus a rounded
 * fluid temperature for pipes. initialize must run before the paths are used; it resolves them
 * next to the add-in assembly.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using System.Collections.Generic;

using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.UI.Selection;

using Welvidor.RevitCommonUtils;
using Welvidor.RevitAPI.Element;
using Welvidor.RevitAPI.Utils;

namespace Welvidor.Mitator
{
	public class ProductSystem
	{
		public string SystemName;
	}
	/// <summary>
	/// Sorts by SystemName using String.Compare, which is culture-sensitive and puts null before
	/// any text.
	/// </summary>
	public class PipeSystemComparer : IComparer<PipeSystem>
	{
		public int Compare(PipeSystem x, PipeSystem y)
		{
			return String.Compare(x.SystemName, y.SystemName);
		}
	}
	public class AirSystemComparer : IComparer<AirSystem>
	{
		public int Compare(AirSystem x, AirSystem y)
		{
			return String.Compare(x.SystemName, y.SystemName);
		}
	}
	public partial class CMcConn : IDisposable
	{
		string m_templateFolder;
		string m_ddqFilePath;
		string m_qpdFilePath;
		List<AirSystem> m_supplyAirSystems;
		List<PipeSystem> m_supplyCoolingPipeSystems;
		List<PipeSystem> m_returnCoolingPipeSystems;
		List<PipeSystem> m_supplyHeatingPipeSystems;
		List<PipeSystem> m_returnHeatingPipeSystems;



		public CMcConn()
		{
			m_templateFolder = String.Empty;
			m_ddqFilePath = String.Empty;
			m_qpdFilePath = String.Empty;
		}

		public bool initialize()
		{
			//
			// Location of the current application
			//
			string exeFolder = Path.GetDirectoryName(this.GetType().Assembly.Location);

			// The paths are built from the folder of the loaded assembly, so both locations move
			// with the installation. This method always returns true.
			m_templateFolder = exeFolder + @"\FamilyTemplates";
			m_ddqFilePath = exeFolder + @"\MagiQpd.ddq";
			return true;
		}

		List<AirSystem> getAirSystems(UIDocument uiDoc, Autodesk.Revit.DB.Mechanical.DuctSystemType airType)
		{
			List<AirSystem> systems = new List<AirSystem>();
			FilteredElementCollector collector = new FilteredElementCollector(uiDoc.Document);
			collector.WherePasses(new ElementClassFilter(typeof(Autodesk.Revit.DB.Mechanical.MechanicalSystem)));
			// The collector is filtered to MechanicalSystem, so the cast only sees elements of
			// that class.
			for (int k = 0; k < collector.ToElements().Count; k++)
			{
				Autodesk.Revit.DB.Mechanical.MechanicalSystem mechanicalSystem = (Autodesk.Revit.DB.Mechanical.MechanicalSystem)collector.ToElements()[k];
				if (mechanicalSystem != null)
				{
					// A system is listed only if its type matches the requested duct system type
					// and isAirSystemValid accepts it.
					if (mechanicalSystem.SystemType == airType && isAirSystemValid(mechanicalSystem) == true)
					{
						string sName = getAirSystemName(uiDoc, mechanicalSystem);
						AirSystem airSystem = new AirSystem();
						airSystem.SystemName = sName;
						airSystem.System = mechanicalSystem;
						systems.Add(airSystem);
					}
				}
			}
			AirSystemComparer comparer = new AirSystemComparer();
			// The list is sorted ascending by display name, which is also the order
			// getSelectedAirSystem searches.
			systems.Sort(comparer);
			return systems;
		}

		string getAirSystemName(UIDocument uiDoc, MechanicalSystem mechanicalSystem)
		{
			string sPrefix = "";
			string sPrefixSuffix = "";
			// The prefix starts empty. It is replaced only if tryGetValue supplies a value for the
			// shared parameter.
			using (CElementParameters eParams = new CElementParameters(mechanicalSystem))
			{
			    eParams.tryGetValue((CSharedParamId)SharedParamId.SYSTEM_PREFIX_SUFFIX, ref sPrefix);
			}

			if (sPrefix != "")
				sPrefixSuffix = String.Format("{0} - ", sPrefix);

			// For example, prefix "A1" and system "Supply 2" give "A1 - Supply 2". With no prefix,
			// the result is just "Supply 2".
			return String.Format("{0}{1}", sPrefixSuffix, mechanicalSystem.Name);
		}

		List<PipeSystem> getPipingSystems(UIDocument uiDoc, Autodesk.Revit.DB.Plumbing.PipeSystemType pipeType, bool isCooling)
		{
			List<PipeSystem> systems = new List<PipeSystem>();
			FilteredElementCollector collector = new FilteredElementCollector(uiDoc.Document);
			collector.WherePasses(new ElementClassFilter(typeof(Autodesk.Revit.DB.Plumbing.PipingSystem)));
			for (int k = 0; k < collector.ToElements().Count; k++)
			{
				Autodesk.Revit.DB.Plumbing.PipingSystem pipingSystem = (Autodesk.Revit.DB.Plumbing.PipingSystem)collector.ToElements()[k];
				if (pipingSystem != null)
				{
					if (pipingSystem.SystemType == pipeType && isPipingSystemValid(pipingSystem, isCooling) == true)
					{
						string sName = getPipingSystemName(uiDoc, pipingSystem);
						// An empty name excludes the system from the list.
						if (sName.Length > 0)
						{
							PipeSystem pipeSystem = new PipeSystem();
							pipeSystem.SystemName = sName;
							pipeSystem.System = pipingSystem;
							systems.Add(pipeSystem);
						}
					}
				}
			}
			PipeSystemComparer comparer = new PipeSystemComparer();
			systems.Sort(comparer);
			return systems;
		}

		string getPipingSystemName(UIDocument uiDoc, Autodesk.Revit.DB.Plumbing.PipingSystem pipingSystem)
		{
			string sName;
			string sPrefix = "";
			string sPrefixSuffix = "";
		    double temperature = 0.0;
			using (CElementParameters eParams = new CElementParameters(pipingSystem))
			{
			    eParams.tryGetValue((CSharedParamId)SharedParamId.SYSTEM_PREFIX_SUFFIX, ref sPrefix);
			}
			if (sPrefix != "")
				sPrefixSuffix = String.Format("{0} - ", sPrefix);

			sName = String.Format("{0}{1}", sPrefixSuffix, pipingSystem.Name);

			using (CElementParameters eParams = new CElementParameters(pipingSystem))
			{
			    // The fluid temperature is requested in degrees Celsius.
			    eParams.tryGetValue(BuiltInParameter.RBS_PIPE_FLUID_TEMPERATURE_PARAM, ref temperature, DisplayUnitType.DUT_CELSIUS);
			}
			// A temperature of exactly 0 is treated as unset and left out of the name.
			if (temperature != 0.0)
			{
				// Convert.ToInt32 rounds to the nearest integer, with ties going to the even
				// value: 7.4 gives 7, 7.5 gives 8, 6.5 gives 6. So "A1 - CW" at 7.5 °C becomes "A1
				// - CW / 8".
				int iTemperature = Convert.ToInt32(temperature);

				sName = String.Format("{0} / {1}", sName, iTemperature.ToString());
			}
			return sName;
		}

		bool isAirSystemValid(Autodesk.Revit.DB.Mechanical.MechanicalSystem mechanicalSystem)
		{
		    // Only duct terminal instances are inspected. A system with none of them is accepted.
		    foreach (Autodesk.Revit.DB.Element element in mechanicalSystem.Elements)
			{
				if (element is FamilyInstance)
				{
					FamilyInstance familyInstance = (FamilyInstance)element;
                    if (familyInstance.Category.Id.IntegerValue == (int)BuiltInCategory.OST_DuctTerminal)
					{
						foreach (Connector connector in familyInstance.MEPModel.ConnectorManager.Connectors)
						{
							// Only the first connector of the first duct terminal decides the
							// result: it must be supply air with an In direction.
							if (connector.DuctSystemType == DuctSystemType.SupplyAir && connector.Direction == FlowDirectionType.In)
								return true;
							else
								return false;
						}
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Each family instance must have a piping connector that belongs to a system for both
		/// supply and return. Supply must be In or Bidirectional, and return must be Out or
		/// Bidirectional. The cooling and heating branches test connectors the same way and differ
		/// only in the temperature check. A system with no family instances returns true.
		/// </summary>
		bool isPipingSystemValid(Autodesk.Revit.DB.Plumbing.PipingSystem pipingSystem, bool isCooling)
		{
			bool systemValid = true;
		    foreach (Autodesk.Revit.DB.Element element in pipingSystem.Elements)
			{
				FamilyInstance familyInstance = element as FamilyInstance;
				if (familyInstance != null)
				{
					bool supplyValid = false;
					bool returnValid = false;

					foreach (Connector connector in familyInstance.MEPModel.ConnectorManager.Connectors)
					{
						if (connector.Domain == Domain.DomainPiping && connector.MEPSystem != null)
						{
							if (isCooling)
							{
								if (connector.PipeSystemType == Autodesk.Revit.DB.Plumbing.PipeSystemType.SupplyHydronic)
								{
									if (connector.AssignedFlowDirection == FlowDirectionType.In || connector.AssignedFlowDirection == FlowDirectionType.Bidirectional)
									{
										supplyValid = true;
										// The continue skips the return test for this connector
										// once it has counted as supply.
										continue;
									}
								}
								if (connector.PipeSystemType == Autodesk.Revit.DB.Plumbing.PipeSystemType.ReturnHydronic && (connector.AssignedFlowDirection == FlowDirectionType.Out || connector.AssignedFlowDirection == FlowDirectionType.Bidirectional))
								{
									returnValid = true;
								}
							}
							else
							{
								if (connector.PipeSystemType == Autodesk.Revit.DB.Plumbing.PipeSystemType.SupplyHydronic)
								{
									if (connector.AssignedFlowDirection == FlowDirectionType.In || connector.AssignedFlowDirection == FlowDirectionType.Bidirectional)
									{
										supplyValid = true;
										continue;
									}
								}
								if (connector.PipeSystemType == Autodesk.Revit.DB.Plumbing.PipeSystemType.ReturnHydronic)
								{
									if (connector.AssignedFlowDirection == FlowDirectionType.Out || connector.AssignedFlowDirection == FlowDirectionType.Bidirectional)
									{
										returnValid = true;
									}
								}
							}
						}

					}
					if (supplyValid == true && returnValid == true)
					{
						double outputTemperature = 0.0;
						double inputTemperature = 0.0;
					    // Each pass reads both temperatures from parameter.Element, which is the
					    // same instance, so the values come from that element. A temperature that
					    // is not read stays 0.
					    foreach (Parameter parameter in element.Parameters)
						{
							using (CElementParameters eParams = new CElementParameters(parameter.Element))
							{
								eParams.tryGetValue(CParamId.WATER_OUTPUT_TEMPERATURE, ref outputTemperature);
							}
							using (CElementParameters eParams = new CElementParameters(parameter.Element))
							{
								eParams.tryGetValue(CParamId.WATER_INPUT_TEMPERATURE, ref inputTemperature);
							}
						}
						if (isCooling == true)
						{
							// For cooling, the output must be below the input. With input 17 and
							// output 14 the instance passes. With input 14 and output 17, both
							// values are nonzero, so the method returns false at once.
							if (outputTemperature < inputTemperature)
								systemValid = true;
							else
							{
								if (inputTemperature != 0.0 && outputTemperature != 0.0)
									return false;

								// If either temperature is 0, the method returns true immediately
								// and skips the remaining instances.
								return true;
							}
						}
						else
						{
							// For heating, the check is reversed: with input 40 and output 55 the
							// instance passes.
							if (outputTemperature > inputTemperature)
								systemValid = true;
							else
							{
								if (inputTemperature != 0.0 && outputTemperature != 0.0)
									return false;

								return true;
							}
						}

					}
					else
						systemValid = false;
				}
			}

			return systemValid;
		}

		Autodesk.Revit.DB.Mechanical.MechanicalSystem getSelectedAirSystem(string systemName, List<AirSystem> systems)
		{
			// Returns the first entry whose display name matches exactly. Because display names
			// can repeat, this is the first match in sorted order. Returns null when nothing
			// matches.
			foreach (AirSystem airSystem in systems)
			{
				if (airSystem.SystemName == systemName)
					return airSystem.System;
			}
			return null;
		}


		// Dispose
		protected virtual void Dispose(bool isDisposing)
		{
			if (isDisposing)
			{
				releaseResources();
			}
		}

		void releaseResources()
		{
		}
		
		// Implement IDisposable.
		public void Dispose()
		{
			// SuppressFinalize is called after cleanup, since the class defines no finalizer work
			// beyond Dispose(true).
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
