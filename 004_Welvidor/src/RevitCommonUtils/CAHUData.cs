using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;

namespace Welvidor.RevitCommonUtils
{
    /// <summary>
    /// One block of an air handling unit as CAhuFamilyCreator.createUnitXmlFile writes it: product, connections and
    /// static geometry. Sizes and places are text in mm ("w,h", "x,y,z").
    /// </summary>
    public unsafe class CAHUData
    {
        public string blockId = "";
        public string qpdClass = "";
        public string productId = "";
        public string productCode = "";
        public string description = "";
        public string soundSurrounding = "";
        public string hexType = "";
        public List<CAHUConnectionData> ductConnections = new List<CAHUConnectionData>();
        public CGmModel* gmModel = null;
    }

    /// <summary>
    /// One duct connection of an AHU block (system "supply", "outdoor", "extract" or "exhaust").
    /// </summary>
    public class CAHUConnectionData
    {
        public string connectionId = "";
        public string systemType = "";
        public string dimension_mm = "";
        public string position_mm = "";
        public string direction = "";
        public string normal = "";
        public string flow_ls = "";
        public string pressureDrop_pa = "";
        public string soundGeneration = "";
        public string soundAttenuation = "";
    }

    /// <summary>
    /// The connectors of a placed AHU by system (as its XML names them) and the project's mechanical systems each
    /// can join: supply and outdoor air to supply-air systems, extract air to return-air systems, exhaust air to
    /// exhaust-air systems. The systems dialog sets the chosen ones (by name; "Undefined" or an unknown name: none).
    /// </summary>
    public class CAhuSystems
    {
        private List<Connector> m_supplyConnectors = new List<Connector>();
        private List<Connector> m_outdoorConnectors = new List<Connector>();
        private List<Connector> m_extractConnectors = new List<Connector>();
        private List<Connector> m_exhaustConnectors = new List<Connector>();
        private List<MechanicalSystem> m_supplySystems = new List<MechanicalSystem>();
        private List<MechanicalSystem> m_extractSystems = new List<MechanicalSystem>();
        private List<MechanicalSystem> m_exhaustSystems = new List<MechanicalSystem>();
        private MechanicalSystem m_selectedSupplySystem;
        private MechanicalSystem m_selectedOutdoorSystem;
        private MechanicalSystem m_selectedExtractSystem;
        private MechanicalSystem m_selectedExhaustSystem;

        public CAhuSystems(FamilyInstance ahu)
        {
            foreach (Connector connector in ahu.MEPModel.ConnectorManager.Connectors)
            {
                string soundData = "";
                double airFlow = 0.0, pressureRise = 0.0;
                int systemType = 0;
                if (!CAhuFamilyCreator.getConnectorData(connector, ref soundData, ref airFlow, ref pressureRise, ref systemType))
                {
                    continue;
                }
                switch (systemType)
                {
                    case 51: m_supplyConnectors.Add(connector); break;
                    case 52: m_extractConnectors.Add(connector); break;
                    case 53: m_outdoorConnectors.Add(connector); break;
                    case 54: m_exhaustConnectors.Add(connector); break;
                }
            }
            foreach (Element e in new FilteredElementCollector(ahu.Document).OfClass(typeof(MechanicalSystem)))
            {
                MechanicalSystem system = (MechanicalSystem)e;
                if (system.SystemType == DuctSystemType.SupplyAir) m_supplySystems.Add(system);
                else if (system.SystemType == DuctSystemType.ReturnAir) m_extractSystems.Add(system);
                else if (system.SystemType == DuctSystemType.ExhaustAir) m_exhaustSystems.Add(system);
            }
        }

        public List<Connector> supplyConnectors { get { return m_supplyConnectors; } }
        public List<Connector> outdoorConnectors { get { return m_outdoorConnectors; } }
        public List<Connector> extractConnectors { get { return m_extractConnectors; } }
        public List<Connector> exhaustConnectors { get { return m_exhaustConnectors; } }
        public List<MechanicalSystem> supplySystems { get { return m_supplySystems; } }
        public List<MechanicalSystem> outdoorSystems { get { return m_supplySystems; } }
        public List<MechanicalSystem> extractSystems { get { return m_extractSystems; } }
        public List<MechanicalSystem> exhaustSystems { get { return m_exhaustSystems; } }
        public MechanicalSystem selectedSupplySystem { get { return m_selectedSupplySystem; } }
        public MechanicalSystem selectedOutdoorSystem { get { return m_selectedOutdoorSystem; } }
        public MechanicalSystem selectedExtractSystem { get { return m_selectedExtractSystem; } }
        public MechanicalSystem selectedExhaustSystem { get { return m_selectedExhaustSystem; } }

        public void setSelectedSupplySystem(string name) { m_selectedSupplySystem = find(m_supplySystems, name); }
        public void setSelectedOutdoorSystem(string name) { m_selectedOutdoorSystem = find(m_supplySystems, name); }
        public void setSelectedExtractSystem(string name) { m_selectedExtractSystem = find(m_extractSystems, name); }
        public void setSelectedExhaustSystem(string name) { m_selectedExhaustSystem = find(m_exhaustSystems, name); }

        private static MechanicalSystem find(List<MechanicalSystem> systems, string name)
        {
            return systems.Find(s => s.Name == name);
        }
    }
}
