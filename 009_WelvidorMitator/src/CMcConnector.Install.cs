using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Collections.Generic;

using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;

using Welvidor.RevitCommonUtils;
using Welvidor.RevitQpdUtils.Attributes;

namespace Welvidor.Mitator
{
	public class AirSystem : ProductSystem
	{
		public MechanicalSystem System;
	}
	public class PipeSystem : ProductSystem
	{
		public PipingSystem System;
	}

	public partial class CMcConn
	{
		// The product XML (CreateFamily) becomes a family; the systems are chosen, the instance placed and joined to them.
		public bool createAndInstallFamily(UIDocument uiDoc, Autodesk.Revit.ApplicationServices.Application app, Stream inputStream)
		{
			string productID = "";
			MemoryStream xmlStream = new MemoryStream();
			using (CXmlParser parser = new CXmlParser())
			{
				// UTF-8 with a byte order mark (written by CXmlParser) or UTF-16 without one (the clipboard text)
				if (!parser.openXmlForRead(new StreamReader(inputStream, Encoding.Unicode, true)))
				{
					MessageBox.Show("Cannot read the product data:\n" + parser.errorDesc(), "Mitator Revit Plugin", MessageBoxButtons.OK);
					return false;
				}
				parser.insertStringValue("TemplateFolder", m_templateFolder);
				parser.insertStringValue("DDQ/Filename", m_ddqFilePath);
				parser.queryStringValue("//ProductID", ref productID);
				parser.queryStringValue("//QPD/Filename", ref m_qpdFilePath);
				if (!parser.saveXmlStream(xmlStream))
				{
					MessageBox.Show("Can't save XML stream:\n" + parser.errorDesc(), "Mitator Revit Plugin", MessageBoxButtons.OK);
					return false;
				}
			}

			FamilySymbol symbol = null;
			using (CPluginFamilyCreator familyCreator = new CPluginFamilyCreator(app, uiDoc.Document, xmlStream))
			{
				symbol = familyCreator.createFamily();
			}
			if (symbol == null)
			{
				MessageBox.Show("Cannot create the product family", "Mitator Revit Plugin", MessageBoxButtons.OK);
				return false;
			}

			m_supplyAirSystems = getAirSystems(uiDoc, DuctSystemType.SupplyAir);
			m_supplyCoolingPipeSystems = getPipingSystems(uiDoc, PipeSystemType.SupplyHydronic, true);
			m_returnCoolingPipeSystems = getPipingSystems(uiDoc, PipeSystemType.ReturnHydronic, true);
			m_supplyHeatingPipeSystems = getPipingSystems(uiDoc, PipeSystemType.SupplyHydronic, false);
			m_returnHeatingPipeSystems = getPipingSystems(uiDoc, PipeSystemType.ReturnHydronic, false);

			MechanicalSystem supplyAir;
			PipingSystem supplyCooling, returnCooling, supplyHeating, returnHeating;
			using (CSystemsDialog dlg = new CSystemsDialog(getCoilType(productID), m_supplyAirSystems, m_supplyCoolingPipeSystems, m_returnCoolingPipeSystems, m_supplyHeatingPipeSystems, m_returnHeatingPipeSystems))
			{
				if (dlg.ShowDialog() != DialogResult.OK)
					return false;
				supplyAir = getSelectedAirSystem(dlg.m_selSupplyAirSystem, m_supplyAirSystems);
				supplyCooling = CPluginUtils.GetSelectedPipingSystem(dlg.m_selSupplyCoolingSystem, m_supplyCoolingPipeSystems);
				returnCooling = CPluginUtils.GetSelectedPipingSystem(dlg.m_selReturnCoolingSystem, m_returnCoolingPipeSystems);
				supplyHeating = CPluginUtils.GetSelectedPipingSystem(dlg.m_selSupplyHeatingSystem, m_supplyHeatingPipeSystems);
				returnHeating = CPluginUtils.GetSelectedPipingSystem(dlg.m_selReturnHeatingSystem, m_returnHeatingPipeSystems);
			}

			List<FamilyInstance> instances = placeInstances(uiDoc, symbol);
			if (instances.Count == 0)
				return false;
			using (Transaction tr = new Transaction(uiDoc.Document, "Add to systems"))
			{
				tr.Start();
				foreach (FamilyInstance instance in instances)
					addToSystems(instance, supplyAir, supplyCooling, returnCooling, supplyHeating, returnHeating);
				tr.Commit();
			}
			return true;
		}

		// "0" air only, "1" cooling, "2" cooling and heating: the product's pipe connectors (381.. heating, 391.. cooling)
		unsafe string getCoilType(string productID)
		{
			bool cooling = false;
			bool heating = false;
			CQbase* qb = CQbase.init((CQbase*)C.clnew((ulong)sizeof(CQbase)));
			try
			{
				bool selected = QpdUtils.openQb(qb, m_ddqFilePath, m_qpdFilePath, false);
				fixed (char* id = productID)
				{
					selected = selected && CQbase.selectProduct(qb, id);
				}
				for (int i = 0; selected && i < CQbase.connectorCount(qb); i++)
				{
					int typeId = CQbase.connector(qb, i)->typeId;
					cooling |= typeId >= 391 && typeId <= 399;
					heating |= typeId >= 381 && typeId <= 389;
				}
			}
			finally
			{
				CQbase.end(qb);
				C.cldelete(qb);
			}
			return cooling ? (heating ? "2" : "1") : "0";
		}

		// The instances the user placed (none when the placement was cancelled at once)
		List<FamilyInstance> placeInstances(UIDocument uiDoc, FamilySymbol symbol)
		{
			List<int> before = new List<int>();
			foreach (FamilyInstance instance in instancesOf(uiDoc.Document, symbol))
				before.Add(instance.Id.IntegerValue);
			try
			{
				uiDoc.PromptForFamilyInstancePlacement(symbol);
			}
			catch (Autodesk.Revit.Exceptions.OperationCanceledException)
			{
			}
			List<FamilyInstance> placed = new List<FamilyInstance>();
			foreach (FamilyInstance instance in instancesOf(uiDoc.Document, symbol))
			{
				if (!before.Contains(instance.Id.IntegerValue))
					placed.Add(instance);
			}
			return placed;
		}

		List<FamilyInstance> instancesOf(Document doc, FamilySymbol symbol)
		{
			List<FamilyInstance> instances = new List<FamilyInstance>();
			FilteredElementCollector collector = new FilteredElementCollector(doc);
			collector.OfClass(typeof(FamilyInstance));
			foreach (Element element in collector)
			{
				FamilyInstance instance = element as FamilyInstance;
				if (instance != null && instance.Symbol.Id.IntegerValue == symbol.Id.IntegerValue)
					instances.Add(instance);
			}
			return instances;
		}

		// Air connectors of the system's classification join the air system; the pipe connectors are told apart
		// by their description, the product's connector type (381 heating supply, 382.. return; 391 cooling supply, 392.. return).
		void addToSystems(FamilyInstance instance, MechanicalSystem supplyAir, PipingSystem supplyCooling, PipingSystem returnCooling, PipingSystem supplyHeating, PipingSystem returnHeating)
		{
			ConnectorSet air = new ConnectorSet();
			ConnectorSet coolingIn = new ConnectorSet();
			ConnectorSet coolingOut = new ConnectorSet();
			ConnectorSet heatingIn = new ConnectorSet();
			ConnectorSet heatingOut = new ConnectorSet();
			foreach (Connector connector in instance.MEPModel.ConnectorManager.Connectors)
			{
				if (connector.Domain == Domain.DomainHvac)
				{
					if (supplyAir != null && connector.DuctSystemType == supplyAir.SystemType)
						air.Insert(connector);
				}
				else if (connector.Domain == Domain.DomainPiping)
				{
					int typeId = 0;
					int.TryParse(connector.Description, out typeId);
					if (typeId == 391)
						coolingIn.Insert(connector);
					else if (typeId > 391 && typeId <= 399)
						coolingOut.Insert(connector);
					else if (typeId == 381)
						heatingIn.Insert(connector);
					else if (typeId > 381 && typeId <= 389)
						heatingOut.Insert(connector);
				}
			}
			addConnectors(supplyAir, air);
			addConnectors(supplyCooling, coolingIn);
			addConnectors(returnCooling, coolingOut);
			addConnectors(supplyHeating, heatingIn);
			addConnectors(returnHeating, heatingOut);
		}

		static void addConnectors(MEPSystem system, ConnectorSet connectors)
		{
			if (system != null && connectors.Size > 0)
				system.Add(connectors);
		}
	}
}
