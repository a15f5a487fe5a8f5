// Plain stand-in of the host API (see README.md, Stand-ins): MEP connectors, ducts, pipes and systems.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.DB.Electrical;

namespace Autodesk.Revit.DB
{
	public enum Domain { DomainUndefined, DomainHvac, DomainElectrical, DomainPiping, DomainCableTrayConduit }
	public enum ConnectorType { Invalid = 0, End = 1, Curve = 2, Physical = 19, Logical = 64, Reference = 128, NodeReference = 256, MasterSurface = 512, BlankEnd = 1024, Composite = 2048, AnyEnd = 4096 }
	public enum ConnectorProfileType { Invalid = -1, Round = 0, Rectangular = 1, Oval = 2 }
	public enum FlowDirectionType { Bidirectional, In, Out }

	public partial class Connector
	{
		internal Connector(Element owner, int id, Domain domain, ConnectorProfileType shape, XYZ origin, XYZ direction)
		{
			Owner = owner; Id = id; Domain = domain; Shape = shape; m_origin = origin;
			CoordinateSystem = frame(origin, direction);
		}
		internal static Transform frame(XYZ origin, XYZ dir)
		{
			Transform t = Transform.Identity;
			XYZ z = dir.Normalize();
			XYZ x = Plane.AnyPerpendicular(z);
			t.Origin = origin; t.BasisZ = z; t.BasisX = x; t.BasisY = z.CrossProduct(x);
			return t;
		}
		private XYZ m_origin;
		internal readonly List<Connector> m_refs = new List<Connector>();
		public int Id { get; }
		public Element Owner { get; }
		public Domain Domain { get; }
		public ConnectorProfileType Shape { get; }
		public ConnectorType ConnectorType { get; internal set; } = ConnectorType.End;
		public Transform CoordinateSystem { get; internal set; }
		public XYZ Origin { get => m_origin; set { m_origin = value; CoordinateSystem = new Transform(CoordinateSystem) { Origin = value }; (Owner as MEPCurve)?.moveEnd(this, value); } }
		/// <summary>The direction of flow in the connector (the host API's Connector.Direction; the placement is CoordinateSystem).</summary>
		public FlowDirectionType Direction => AssignedFlowDirection;
		public double Radius { get; set; }
		public double Width { get; set; }
		public double Height { get; set; }
		public DuctSystemType DuctSystemType { get; internal set; } = DuctSystemType.UndefinedSystemType;
		public PipeSystemType PipeSystemType { get; internal set; } = PipeSystemType.UndefinedSystemType;
		public ElectricalSystemType ElectricalSystemType { get; internal set; } = ElectricalSystemType.UndefinedSystemType;
		/// <summary>Flow direction as the connector was defined in the family.</summary>
		public FlowDirectionType AssignedFlowDirection { get; internal set; } = FlowDirectionType.Bidirectional;
		public MEPSystem MEPSystem { get; internal set; }
		public ConnectorManager ConnectorManager => (Owner as MEPCurve)?.ConnectorManager ?? (Owner as FamilyInstance)?.MEPModel?.ConnectorManager;
		public bool IsConnected => m_refs.Count > 0;
		public ConnectorSet AllRefs { get { ConnectorSet s = new ConnectorSet(); foreach (Connector c in m_refs) s.Insert(c); return s; } }
		public void ConnectTo(Connector other)
		{
			Owner.Document.checkModifiable();
			if (other == null || other == this) throw new Autodesk.Revit.Exceptions.ArgumentException("The connector cannot be connected to itself.");
			if (other.Domain != Domain) throw new Autodesk.Revit.Exceptions.InvalidOperationException("The connectors are of different domains.");
			if (!m_refs.Contains(other)) m_refs.Add(other);
			if (!other.m_refs.Contains(this)) other.m_refs.Add(this);
			if (other.MEPSystem != null && MEPSystem == null) other.MEPSystem.join(this);
			else if (MEPSystem != null && other.MEPSystem == null) MEPSystem.join(other);
		}
		public void DisconnectFrom(Connector other)
		{
			Owner.Document.checkModifiable();
			m_refs.Remove(other); other.m_refs.Remove(this);
		}
		public override string ToString()
		{
			Func<double, string> mm = v => Math.Round(v * 304.8, 1).ToString(System.Globalization.CultureInfo.InvariantCulture);
			XYZ d = CoordinateSystem.BasisZ;
			return Domain + " " + Shape + " " + (Shape == ConnectorProfileType.Round ? "D=" + mm(Radius * 2) : mm(Width) + "x" + mm(Height)) + " mm"
				+ " at (" + mm(Origin.X) + ", " + mm(Origin.Y) + ", " + mm(Origin.Z) + ") mm, direction (" + Math.Round(d.X, 3) + ", " + Math.Round(d.Y, 3) + ", " + Math.Round(d.Z, 3) + ")"
				+ (IsConnected ? ", connected to " + string.Join(",", m_refs.Select(r => r.Owner.Id.IntegerValue)) : "");
		}
	}


	public partial class ConnectorSet : IEnumerable
	{
		internal readonly List<Connector> m_items = new List<Connector>();
		public void Insert(Connector c) { if (!m_items.Contains(c)) m_items.Add(c); }
		public int Size => m_items.Count;
		public IEnumerator GetEnumerator() => m_items.GetEnumerator();
	}

	public partial class ConnectorManager
	{
		internal readonly List<Connector> m_connectors = new List<Connector>();
		internal ConnectorManager(Element owner) { Owner = owner; }
		public Element Owner { get; }
		public ConnectorSet Connectors { get { ConnectorSet s = new ConnectorSet(); foreach (Connector c in m_connectors) s.Insert(c); return s; } }
		public Connector Lookup(int index) => m_connectors.FirstOrDefault(c => c.Id == index);
	}

	public partial class MEPModel
	{
		internal MEPModel(FamilyInstance owner) { ConnectorManager = new ConnectorManager(owner); }
		public ConnectorManager ConnectorManager { get; }
	}

	public partial class FamilyInstance
	{
		private MEPModel m_mepModel;
		/// <summary>Connectors of the instance: the family's connector elements, placed by the instance's transform.</summary>
		public MEPModel MEPModel
		{
			get
			{
				if (m_mepModel == null)
				{
					m_mepModel = new MEPModel(this);
					buildConnectors();
				}
				else refreshConnectors();
				return m_mepModel;
			}
		}
		private List<ConnectorElement> familyConnectors()
		{
			Document src = Symbol?.Family?.m_source;
			return src == null ? new List<ConnectorElement>() : src.elements.OfType<ConnectorElement>().OrderBy(c => c.Id.IntegerValue).ToList();
		}
		private void buildConnectors()
		{
			int i = 1;
			foreach (ConnectorElement ce in familyConnectors())
			{
				Connector c = new Connector(this, i++, ce.Domain, ce.Shape, XYZ.Zero, XYZ.BasisZ);
				c.ConnectorType = ConnectorType.End;
				m_mepModel.ConnectorManager.m_connectors.Add(c);
			}
			refreshConnectors();
		}
		/// <summary>Keeps the connectors on the instance's place, rotation and current type sizes.</summary>
		internal void refreshConnectors()
		{
			List<ConnectorElement> ces = familyConnectors();
			Transform t = GetTransform();
			for (int i = 0; i < ces.Count && i < m_mepModel.ConnectorManager.m_connectors.Count; i++)
			{
				ConnectorElement ce = ces[i];
				Connector c = m_mepModel.ConnectorManager.m_connectors[i];
				if (c.fixedPlace) continue;
				Transform cs = t.Multiply(ce.frameFor(this));
				c.CoordinateSystem = cs;
				c.Origin = cs.Origin;
				c.Radius = sized(ce, BuiltInParameter.CONNECTOR_RADIUS, ce.Radius);
				c.Width = sized(ce, BuiltInParameter.CONNECTOR_WIDTH, ce.Width);
				c.Height = sized(ce, BuiltInParameter.CONNECTOR_HEIGHT, ce.Height);
				c.AssignedFlowDirection = ce.Direction;
				c.DuctSystemType = ce.DuctSystemType; c.PipeSystemType = ce.PipeSystemType;
			}
		}
		private double sized(ConnectorElement ce, BuiltInParameter bip, double fallback)
		{
			// a size driven by a family parameter takes this instance's (or its type's) value
			Parameter p = ce.get_Parameter(bip);
			FamilyParameter fp = p?.m_associated;
			if (fp == null) return fallback;
			Parameter mine = LookupParameter(fp.Definition.Name);
			return mine != null ? mine.AsDouble() : fallback;
		}
	}

	public partial class ConnectorElement : Element
	{
		internal ConnectorElement(Document doc, Domain domain, ConnectorProfileType shape, Transform cs) : base(doc)
		{
			Domain = domain; Shape = shape; CoordinateSystem = cs;
			Category = doc.Settings.Categories.get_Item(BuiltInCategory.OST_ConnectorElem);
			AddParameter(BuiltInParameter.CONNECTOR_RADIUS, StorageType.Double);
			AddParameter(BuiltInParameter.CONNECTOR_WIDTH, StorageType.Double);
			AddParameter(BuiltInParameter.CONNECTOR_HEIGHT, StorageType.Double);
			AddParameter(BuiltInParameter.CONNECTOR_PROFILE_TYPE, StorageType.Integer).init((int)shape);
			AddParameter(BuiltInParameter.RBS_CONNECTOR_DESCRIPTION, StorageType.String);
		}
		public Domain Domain { get; }
		public ConnectorProfileType Shape { get; }
		public Transform CoordinateSystem { get => frame(); internal set => m_cs = value; }
		public XYZ Origin => CoordinateSystem.Origin;
		public double Radius { get => get_Parameter(BuiltInParameter.CONNECTOR_RADIUS).AsDouble(); set => get_Parameter(BuiltInParameter.CONNECTOR_RADIUS).init(value); }
		public double Width { get => get_Parameter(BuiltInParameter.CONNECTOR_WIDTH).AsDouble(); set => get_Parameter(BuiltInParameter.CONNECTOR_WIDTH).init(value); }
		public double Height { get => get_Parameter(BuiltInParameter.CONNECTOR_HEIGHT).AsDouble(); set => get_Parameter(BuiltInParameter.CONNECTOR_HEIGHT).init(value); }
		private FlowDirectionType m_flow = FlowDirectionType.Bidirectional;
		/// <summary>The flow direction its parameter gives (when set), else the one it was made with.</summary>
		public FlowDirectionType Direction
		{
			get { Parameter p = get_Parameter(Domain == Domain.DomainHvac ? BuiltInParameter.RBS_DUCT_FLOW_DIRECTION_PARAM : BuiltInParameter.RBS_PIPE_FLOW_DIRECTION_PARAM); return p != null && p.HasValue ? (FlowDirectionType)p.AsInteger() : m_flow; }
			set { m_flow = value; }
		}
		public DuctSystemType DuctSystemType { get; set; } = DuctSystemType.UndefinedSystemType;
		public PipeSystemType PipeSystemType { get; set; } = PipeSystemType.UndefinedSystemType;
		public ElectricalSystemType ElectricalSystemType { get; set; } = ElectricalSystemType.UndefinedSystemType;
		public bool IsPrimary { get; internal set; }

		private static ConnectorElement make(Document doc, Domain d, ConnectorProfileType shape, Transform cs)
		{
			doc.checkModifiable();
			if (!doc.IsFamilyDocument) throw new Autodesk.Revit.Exceptions.InvalidOperationException("Connectors can only be made in a family document.");
			return doc.addElement(new ConnectorElement(doc, d, shape, cs));
		}
		/// <summary>Makes a connector on a placement frame; used by the stand-in's creation methods.</summary>
		internal static ConnectorElement create(Document doc, Domain d, ConnectorProfileType shape, XYZ origin, XYZ direction) => make(doc, d, shape, Connector.frame(origin, direction));
	}

	// ---------------- MEP curves and systems ----------------

	public abstract partial class MEPCurve : Element
	{
		protected MEPCurve() { }
		internal MEPCurve(Document doc, XYZ p0, XYZ p1, Domain domain, ConnectorProfileType shape) : base(doc)
		{
			Location = new LocationCurve(Line.CreateBound(p0, p1));
			ConnectorManager = new ConnectorManager(this);
			XYZ d = p1.Subtract(p0).Normalize();
			ConnectorManager.m_connectors.Add(new Connector(this, 0, domain, shape, p0, d.Negate()));
			ConnectorManager.m_connectors.Add(new Connector(this, 1, domain, shape, p1, d));
			AddParameter(BuiltInParameter.RBS_CURVE_DIAMETER_PARAM, StorageType.Double);
			AddParameter(BuiltInParameter.RBS_CURVE_WIDTH_PARAM, StorageType.Double);
			AddParameter(BuiltInParameter.RBS_CURVE_HEIGHT_PARAM, StorageType.Double);
		}
		public ConnectorManager ConnectorManager { get; }
		public MEPSystem MEPSystem => ConnectorManager.m_connectors.Select(c => c.MEPSystem).FirstOrDefault(s => s != null);
		public Level ReferenceLevel { get; set; }
		public double Diameter { get => ConnectorManager.m_connectors[0].Radius * 2; set { foreach (Connector c in ConnectorManager.m_connectors) c.Radius = value / 2; get_Parameter(BuiltInParameter.RBS_CURVE_DIAMETER_PARAM).init(value); } }
		public double Width { get => ConnectorManager.m_connectors[0].Width; set { foreach (Connector c in ConnectorManager.m_connectors) c.Width = value; get_Parameter(BuiltInParameter.RBS_CURVE_WIDTH_PARAM).init(value); } }
		public double Height { get => ConnectorManager.m_connectors[0].Height; set { foreach (Connector c in ConnectorManager.m_connectors) c.Height = value; get_Parameter(BuiltInParameter.RBS_CURVE_HEIGHT_PARAM).init(value); } }
		/// <summary>Keeps the end connectors on the ends of the location line after it was changed.</summary>
		internal override void regenerate()
		{
			Curve c = ((LocationCurve)Location).Curve;
			XYZ p0 = c.GetEndPoint(0), p1 = c.GetEndPoint(1), d = p1.Subtract(p0).Normalize();
			ConnectorManager.m_connectors[0].CoordinateSystem = Connector.frame(p0, d.Negate());
			ConnectorManager.m_connectors[0].Origin = p0;
			ConnectorManager.m_connectors[1].CoordinateSystem = Connector.frame(p1, d);
			ConnectorManager.m_connectors[1].Origin = p1;
		}
		internal override void onDeleted() { foreach (Connector c in ConnectorManager.m_connectors) foreach (Connector o in c.m_refs.ToList()) { o.m_refs.Remove(c); } }
	}

	public partial class MEPCurveType : ElementType
	{
		protected MEPCurveType() { }
		internal MEPCurveType(Document doc) : base(doc) { }
		public ConnectorProfileType Shape { get; internal set; }
	}

	public abstract partial class MEPSystem : Element
	{
		protected MEPSystem() { }
		internal MEPSystem(Document doc) : base(doc) { }
		internal readonly List<Connector> m_connectors = new List<Connector>();
		public ElementSet Elements { get { ElementSet s = new ElementSet(); foreach (Connector c in m_connectors) s.Insert(c.Owner); return s; } }
		internal void join(Connector c) { if (!m_connectors.Contains(c)) m_connectors.Add(c); c.MEPSystem = this; }
		public void Add(ConnectorSet set) { Document.checkModifiable(); foreach (Connector c in set) join(c); }
		public override string Name { get => base.Name; set { base.Name = value; get_Parameter(BuiltInParameter.RBS_SYSTEM_NAME_PARAM)?.init(value); } }
	}
}

namespace Autodesk.Revit.DB.Mechanical
{
	public enum DuctSystemType { UndefinedSystemType = 0, SupplyAir = 1, ReturnAir = 2, ExhaustAir = 3, OtherAir = 4, Fitting = 5, Global = 6, Hvac = 7 }

	public partial class Duct : MEPCurve
	{
		internal Duct(Document doc, XYZ p0, XYZ p1, ConnectorProfileType shape) : base(doc, p0, p1, Domain.DomainHvac, shape)
		{
			Category = doc.Settings.Categories.get_Item(BuiltInCategory.OST_DuctCurves);
		}
		public DuctType DuctType => Document.GetElement(GetTypeId()) as DuctType;
		public static Duct Create(Document doc, ElementId systemTypeId, ElementId ductTypeId, ElementId levelId, XYZ start, XYZ end)
		{
			doc.checkModifiable();
			DuctType type = (DuctType)doc.GetElement(ductTypeId);
			Duct d = doc.addElement(new Duct(doc, start, end, type.Shape) { Name = type.Name });
			d.m_typeId = ductTypeId; d.LevelId = levelId; d.ReferenceLevel = doc.GetElement(levelId) as Level;
			if (doc.GetElement(systemTypeId) is MechanicalSystemType st) foreach (Connector c in d.ConnectorManager.m_connectors) c.DuctSystemType = st.SystemClassification;
			return d;
		}
	}
	public partial class DuctType : MEPCurveType
	{
		internal DuctType(Document doc, string name, ConnectorProfileType shape) : base(doc) { Name = name; Shape = shape; }
	}
	public partial class MechanicalSystemType : ElementType
	{
		internal MechanicalSystemType(Document doc, string name, DuctSystemType c) : base(doc) { Name = name; SystemClassification = c; }
		public DuctSystemType SystemClassification { get; }
	}
	public partial class MechanicalSystem : MEPSystem
	{
		internal MechanicalSystem(Document doc, DuctSystemType type) : base(doc)
		{
			SystemType = type;
			Category = doc.Settings.Categories.get_Item(BuiltInCategory.OST_DuctSystem);
			AddParameter(BuiltInParameter.RBS_SYSTEM_NAME_PARAM, StorageType.String);
		}
		public DuctSystemType SystemType { get; }
		public static MechanicalSystem Create(Document doc, ElementId systemTypeId, string name)
		{
			doc.checkModifiable();
			MechanicalSystemType st = (MechanicalSystemType)doc.GetElement(systemTypeId);
			MechanicalSystem s = doc.addElement(new MechanicalSystem(doc, st.SystemClassification) { Name = name });
			s.m_typeId = systemTypeId;
			return s;
		}
	}
}

namespace Autodesk.Revit.DB.Plumbing
{
	public enum PipeSystemType
	{
		UndefinedSystemType = 0, SupplyHydronic = 7, ReturnHydronic = 8, Sanitary = 16, DomesticHotWater = 17, DomesticColdWater = 18,
		OtherPipe = 19, FireProtectWet = 20, FireProtectDry = 21, FireProtectPreaction = 22, FireProtectOther = 23,
		Fitting = 28, Global = 29, Vent = 30, Storm = 31, Igas = 32
	}

	public partial class Pipe : MEPCurve
	{
		internal Pipe(Document doc, XYZ p0, XYZ p1) : base(doc, p0, p1, Domain.DomainPiping, ConnectorProfileType.Round)
		{
			Category = doc.Settings.Categories.get_Item(BuiltInCategory.OST_PipeCurves);
		}
		public PipeType PipeType => Document.GetElement(GetTypeId()) as PipeType;
		public static Pipe Create(Document doc, ElementId systemTypeId, ElementId pipeTypeId, ElementId levelId, XYZ start, XYZ end)
		{
			doc.checkModifiable();
			Pipe p = doc.addElement(new Pipe(doc, start, end) { Name = ((PipeType)doc.GetElement(pipeTypeId)).Name });
			p.m_typeId = pipeTypeId; p.LevelId = levelId; p.ReferenceLevel = doc.GetElement(levelId) as Level;
			if (doc.GetElement(systemTypeId) is PipingSystemType st) foreach (Connector c in p.ConnectorManager.m_connectors) c.PipeSystemType = st.SystemClassification;
			return p;
		}
	}
	public partial class PipeType : MEPCurveType
	{
		internal PipeType(Document doc, string name) : base(doc) { Name = name; Shape = ConnectorProfileType.Round; }
	}
	public partial class PipingSystemType : ElementType
	{
		internal PipingSystemType(Document doc, string name, PipeSystemType c) : base(doc) { Name = name; SystemClassification = c; }
		public PipeSystemType SystemClassification { get; }
	}
	public partial class PipingSystem : MEPSystem
	{
		internal PipingSystem(Document doc, PipeSystemType type) : base(doc)
		{
			SystemType = type;
			Category = doc.Settings.Categories.get_Item(BuiltInCategory.OST_PipingSystem);
			AddParameter(BuiltInParameter.RBS_SYSTEM_NAME_PARAM, StorageType.String);
			AddParameter(BuiltInParameter.RBS_PIPE_FLUID_TEMPERATURE_PARAM, StorageType.Double);
		}
		public PipeSystemType SystemType { get; }
		public static PipingSystem Create(Document doc, ElementId systemTypeId, string name)
		{
			doc.checkModifiable();
			PipingSystemType st = (PipingSystemType)doc.GetElement(systemTypeId);
			PipingSystem s = doc.addElement(new PipingSystem(doc, st.SystemClassification) { Name = name });
			s.m_typeId = systemTypeId;
			return s;
		}
	}
}

namespace Autodesk.Revit.DB.Electrical
{
	public enum ElectricalSystemType { UndefinedSystemType = 0, Data = 21, PowerCircuit = 22, PowerBalanced = 23, PowerUnBalanced = 24, Telephone = 25, Security = 26, FireAlarm = 27, NurseCall = 28, Controls = 29, Communication = 30, Lighting = 31, PowerSwitchboard = 32 }
}
