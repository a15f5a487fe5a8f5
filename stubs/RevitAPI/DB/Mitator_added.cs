// Plain stand-in of the host API (see README.md, Stand-ins): members the Mitator add-in (009) calls.
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
	public partial class Connector
	{
		/// <summary>The description of the connector: an instance's connector reads its family's connector element.</summary>
		public string Description => (Owner as FamilyInstance)?.connectorElementOf(this)?.get_Parameter(BuiltInParameter.RBS_CONNECTOR_DESCRIPTION)?.AsString() ?? "";
	}

	public partial class FamilyInstance
	{
		internal ConnectorElement connectorElementOf(Connector c)
		{
			List<ConnectorElement> ces = familyConnectors();
			int i = MEPModel.ConnectorManager.m_connectors.IndexOf(c);
			return i >= 0 && i < ces.Count ? ces[i] : null;
		}
	}
}
