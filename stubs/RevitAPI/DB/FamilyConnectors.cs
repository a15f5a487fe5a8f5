// Additions to the plain stand-in of the host API (see README.md, Stand-ins) for the family creation from
// product data (004 CPluginFamilyCreator and its builders): connectors made on faces, the faces of the
// connector holder, family-type parameters, identity data of family types, linked connectors.
//
// The connector holder: a family instance with the instance parameters concLocR, concLocTheta, concLocPhi,
// concDirTheta and concDirPhi stands for the small nested family that carries a connector. Its symbol geometry
// is one planar face at its origin facing +z; the instance is placed by those parameters: at the point of
// spherical coordinates (concLocR, theta from the z axis, phi from the x axis) with its z axis along the
// direction (concDirTheta, concDirPhi). A connector made on that face follows the holder's parameters, and in
// a project each instance's connector follows the values of the family parameters driving them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
	public partial class Reference
	{
		/// <summary>For a face: its frame in the element's coordinates (origin on the face, z its outward normal).</summary>
		internal Transform m_faceFrame;
	}

	public partial class Solid : GeometryObject
	{
		internal readonly FaceArray m_faces = new FaceArray();
		public FaceArray Faces => m_faces;
	}

	public partial class FaceArray : IEnumerable
	{
		internal readonly List<Face> m_items = new List<Face>();
		public IEnumerator GetEnumerator() => m_items.GetEnumerator();
	}

	public abstract partial class Face : GeometryObject
	{
		public Reference Reference { get; internal set; }
	}

	public partial class PlanarFace : Face
	{
		/// <summary>A face of the element with the frame given (element coordinates).</summary>
		internal PlanarFace(Element owner, Transform frame)
		{
			Origin = frame.Origin; FaceNormal = frame.BasisZ;
			Reference = new Reference(owner) { m_faceFrame = frame };
		}
		public XYZ Origin { get; }
		public XYZ FaceNormal { get; }
	}

	public partial class GeometryInstance : GeometryObject
	{
		private readonly GeometryElement m_symbolGeometry;
		internal GeometryInstance(GeometryElement symbolGeometry) { m_symbolGeometry = symbolGeometry; }
		public GeometryElement GetSymbolGeometry() => m_symbolGeometry;
	}

	public partial class FamilyInstance
	{
		internal static readonly string[] HolderParameters = { "concLocR", "concLocTheta", "concLocPhi", "concDirTheta", "concDirPhi" };

		/// <summary>A connector holder's geometry (see the top of this file); other instances have none here.</summary>
		public override GeometryElement get_Geometry(Options options)
		{
			GeometryElement g = new GeometryElement();
			if (!ConnectorElement.isHolder(this)) return g;
			Solid s = new Solid();
			s.m_faces.m_items.Add(new PlanarFace(this, Transform.Identity));
			GeometryElement symbolGeometry = new GeometryElement();
			symbolGeometry.m_items.Add(s);
			g.m_items.Add(new GeometryInstance(symbolGeometry));
			return g;
		}
	}

	public partial class Family
	{
		/// <summary>Renaming a family renames it in its types too.</summary>
		public override string Name
		{
			get => base.Name;
			set { base.Name = value; if (Document != null) foreach (FamilySymbol s in Document.elements.OfType<FamilySymbol>().Where(s => s.Family == this)) s.FamilyName = value; }
		}
	}

	public partial class FamilySymbol
	{
		private static readonly BuiltInParameter[] s_identityData =
			{ BuiltInParameter.ALL_MODEL_MODEL, BuiltInParameter.ALL_MODEL_MANUFACTURER, BuiltInParameter.ALL_MODEL_DESCRIPTION, BuiltInParameter.ALL_MODEL_TYPE_MARK };

		/// <summary>Every family type has the text parameters of its identity data.</summary>
		public override Parameter get_Parameter(BuiltInParameter id)
		{
			Parameter p = base.get_Parameter(id);
			if (p == null && Array.IndexOf(s_identityData, id) >= 0) p = AddParameter(id, StorageType.String);
			return p;
		}
	}

	public partial class FamilyManager
	{
		/// <summary>A family type parameter: its value is a type (symbol id) of a nested family of the category.</summary>
		public FamilyParameter AddParameter(string name, BuiltInParameterGroup group, Category familyCategory, bool isInstance)
		{
			FamilyParameter p = AddParameter(name, group, ParameterType.FamilyType, isInstance);
			p.m_familyCategory = familyCategory;
			return p;
		}
	}

	public partial class FamilyParameter
	{
		internal Category m_familyCategory;

		/// <summary>The parameter this family parameter gives a type or an instance of the family (built-in ones under their id).</summary>
		internal Parameter elementParameter(Element owner)
		{
			BuiltInParameter bip = ((InternalDefinition)Definition).BuiltInParameter;
			if (bip != BuiltInParameter.INVALID) return owner.addParam(Parameter.Key(bip), new Parameter(owner, bip, StorageType));
			return owner.addParam(Definition.Name, new Parameter(owner, Definition.Name, StorageType, Definition.ParameterType, Definition.ParameterGroup) { GUID = GUID });
		}
	}

	public partial class ConnectorElement
	{
		/// <summary>The element whose face the connector was made on, and the face's frame in its coordinates.</summary>
		internal ElementId m_hostId;
		internal Transform m_hostFace;
		private Transform m_cs;
		private ElementId m_linkedId = ElementId.InvalidElementId;

		// the parameters of a connector of the domain: flows, fixture units, flow configuration and direction, electrical data
		private static readonly BuiltInParameter[] s_ductParameters = { BuiltInParameter.RBS_DUCT_FLOW_PARAM, BuiltInParameter.RBS_ELEM_AIR_FLOW_PARAM,
			BuiltInParameter.RBS_DUCT_FLOW_CONFIGURATION_PARAM, BuiltInParameter.RBS_DUCT_FLOW_DIRECTION_PARAM };
		private static readonly BuiltInParameter[] s_pipeParameters = { BuiltInParameter.RBS_PIPE_FLOW_PARAM,
			BuiltInParameter.RBS_PIPE_FLOW_CONFIGURATION_PARAM, BuiltInParameter.RBS_PIPE_FLOW_DIRECTION_PARAM, BuiltInParameter.RBS_PIPE_FIXTURE_UNITS_PARAM };
		private static readonly BuiltInParameter[] s_electricalParameters = { BuiltInParameter.RBS_ELEC_APPARENT_LOAD, BuiltInParameter.RBS_ELEC_POWER_FACTOR,
			BuiltInParameter.RBS_ELEC_VOLTAGE, BuiltInParameter.RBS_ELEC_NUMBER_OF_POLES, BuiltInParameter.RBS_ELEC_LOADCLASSIFICATION };
		private static StorageType storageOf(BuiltInParameter bip) =>
			bip.ToString().Contains("CONFIGURATION") || bip.ToString().Contains("DIRECTION") || bip == BuiltInParameter.RBS_ELEC_NUMBER_OF_POLES
			|| bip == BuiltInParameter.RBS_ELEC_LOADCLASSIFICATION ? StorageType.Integer : StorageType.Double;

		private static ConnectorElement onFace(Document doc, Domain d, ConnectorProfileType shape, Reference face)
		{
			Element host = doc.GetElement(face);
			if (host == null || face.m_faceFrame == null) throw new Autodesk.Revit.Exceptions.ArgumentException("The reference is not a planar face of the document.");
			Transform place = isHolder(host) ? holderPlace(host) : host is FamilyInstance fi ? fi.GetTransform() : Transform.Identity;
			ConnectorElement c = make(doc, d, shape, place.Multiply(face.m_faceFrame));
			if (isHolder(host)) { c.m_hostId = host.Id; c.m_hostFace = face.m_faceFrame; }
			foreach (BuiltInParameter bip in d == Domain.DomainHvac ? s_ductParameters : d == Domain.DomainPiping ? s_pipeParameters : s_electricalParameters)
				c.AddParameter(bip, storageOf(bip));
			return c;
		}
		public static ConnectorElement CreateDuctConnector(Document doc, Mechanical.DuctSystemType systemType, ConnectorProfileType profileType, Reference face)
		{
			ConnectorElement c = onFace(doc, Domain.DomainHvac, profileType, face);
			c.DuctSystemType = systemType;
			return c;
		}
		public static ConnectorElement CreatePipeConnector(Document doc, Plumbing.PipeSystemType systemType, Reference face)
		{
			ConnectorElement c = onFace(doc, Domain.DomainPiping, ConnectorProfileType.Round, face);
			c.PipeSystemType = systemType;
			return c;
		}
		public static ConnectorElement CreateElectricalConnector(Document doc, Electrical.ElectricalSystemType systemType, Reference face)
		{
			ConnectorElement c = onFace(doc, Domain.DomainElectrical, ConnectorProfileType.Round, face);
			c.ElectricalSystemType = systemType;
			return c;
		}

		public void SetLinkedConnectorElement(ConnectorElement other)
		{
			Document.checkModifiable();
			if (other == null || other.Domain != Domain) throw new Autodesk.Revit.Exceptions.ArgumentException("The connectors cannot be linked.");
			m_linkedId = other.Id; other.m_linkedId = Id;
		}

		/// <summary>
		/// Some family builders of 004 name connector parameters by number: the radius (with "MC_R" size parameters),
		/// the description (with texts), the pipe flow (with flow parameters), the fixture units, the pipe flow direction
		/// (with 1 in, 2 out, 0 both) and configuration (0 calculated, 1 preset) are the same parameters here.
		/// </summary>
		public override Parameter get_Parameter(BuiltInParameter id)
		{
			switch ((int)id)
			{
				case -1133401: return base.get_Parameter(BuiltInParameter.CONNECTOR_RADIUS);
				case -1140000: return base.get_Parameter(BuiltInParameter.RBS_CONNECTOR_DESCRIPTION);
				case -1140213: return base.get_Parameter(BuiltInParameter.RBS_PIPE_FLOW_PARAM);
				case -1140223: return base.get_Parameter(BuiltInParameter.RBS_PIPE_FIXTURE_UNITS_PARAM);
				case -1140248: return base.get_Parameter(BuiltInParameter.RBS_PIPE_FLOW_DIRECTION_PARAM);
				case -1140249: return base.get_Parameter(BuiltInParameter.RBS_PIPE_FLOW_CONFIGURATION_PARAM);
				default: return base.get_Parameter(id);
			}
		}

		internal static bool isHolder(Element e) => e != null && FamilyInstance.HolderParameters.All(n => e.LookupParameter(n) != null);

		/// <summary>The holder's placement from its parameter values (internal units: feet, radians).</summary>
		private static Transform holderFrame(Func<string, double> value)
		{
			double r = value("concLocR"), t = value("concLocTheta"), p = value("concLocPhi"), dt = value("concDirTheta"), dp = value("concDirPhi");
			XYZ origin = new XYZ(r * Math.Sin(t) * Math.Cos(p), r * Math.Sin(t) * Math.Sin(p), r * Math.Cos(t));
			XYZ dir = new XYZ(Math.Sin(dt) * Math.Cos(dp), Math.Sin(dt) * Math.Sin(dp), Math.Cos(dt));
			return Connector.frame(origin, dir);
		}

		private static Transform holderPlace(Element holder) => holderFrame(n => holder.LookupParameter(n)?.AsDouble() ?? 0.0);

		/// <summary>Current frame: a connector on a holder's face follows the holder's parameters.</summary>
		private Transform frame()
		{
			Element host = m_hostId == null ? null : Document?.GetElement(m_hostId);
			if (host == null) return m_cs;
			return holderPlace(host).Multiply(m_hostFace);
		}

		/// <summary>
		/// The frame in a project instance of the family: holder parameters driven by family parameters take the
		/// instance's (or its type's) values of those.
		/// </summary>
		internal Transform frameFor(FamilyInstance instance)
		{
			Element host = m_hostId == null ? null : Document?.GetElement(m_hostId);
			if (host == null) return CoordinateSystem;
			return holderFrame(n =>
			{
				Parameter hp = host.LookupParameter(n);
				Parameter ip = hp?.m_associated == null ? null : instance.LookupParameter(hp.m_associated.Definition.Name);
				return ip != null ? ip.AsDouble() : hp?.AsDouble() ?? 0.0;
			}).Multiply(m_hostFace);
		}
	}
}

namespace Autodesk.Revit.DB.Architecture
{
	/// <summary>Rooms (CRevFamilyConnector imports this namespace; nothing here calls it).</summary>
	public partial class Room : Element
	{
		internal Room(Document doc) : base(doc) { }
	}
}
