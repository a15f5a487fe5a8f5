namespace Welvidor.RevitCommonUtils
{
   using System;
   using System.Collections.Generic;
   using Autodesk.Revit.DB;
   using static Welvidor.RevitCommonUtils.NativeModule;

   /// <summary>
   /// Static geometry: the primitives of a GM model become family forms (one QMD* object each),
   /// its connection points become entries of ConList.
   /// </summary>
   public unsafe partial class GmModelToRfa
   {
      private int m_errCount;
      private string m_errorInfo;

      public GmModelToRfa()
      {
         m_conList = new List<CMagiConnector>();
         m_conList_Dim = new List<CMagiConnector>();
         m_gmModel = null;
         m_qmd = null;
      }

      public int errCount
      {
         get { return m_errCount; }
      }

      public string errInfo
      {
         get { return m_errorInfo; }
      }

      /// <summary>
      /// Reads a QMD file (static geometry) and builds it into the family document.
      /// </summary>
      public bool createGeometry(Autodesk.Revit.ApplicationServices.Application app, Document familyDocument, string qmdFileName)
      {
         if (m_qmd == null) m_qmd = CReadQmd.create();
         if (m_gmModel != null) delCGmModel(m_gmModel);
         m_gmModel = null;
         fixed (char* path = qmdFileName)
         {
            if (CReadQmd.readFile(m_qmd, path)) m_gmModel = CReadQmd.createGmModel(m_qmd);
         }
         if (m_gmModel == null)
         {
            m_errCount++;
            m_errorInfo += "GmModelToRfa/Reading QMD file: " + new string(CReadQmd.lastError(m_qmd)) + "\r\n";
            return false;
         }
         return createGeometry(app, familyDocument, m_gmModel);
      }

      /// <summary>
      /// Builds every primitive of the GM model into the family document (inside the caller's open
      /// transaction) and fills ConList with the model's connection points. False if a primitive failed.
      /// </summary>
      public bool createGeometry(Autodesk.Revit.ApplicationServices.Application app, Document familyDocument, CGmModel* gmModel)
      {
         int i;
         CGmNode* node = null;
         QMDBase qmd = null;

         m_revit = app;
         m_familyDocument = familyDocument;
         m_conList.Clear();
         m_conList_Dim.Clear();
         m_errCount = 0;
         m_errorInfo = "";

         if (gmModel == null)
         {
            m_errCount++;
            m_errorInfo = "GmModelToRfa: no GM model\r\n";
            return false;
         }

         for (i = 0; i < Module1.gik(gmModel); i++)
         {
            node = CGmModel.node(gmModel, i);
            try
            {
               if (node->type == 17)
               {
                  addConnector(node);
                  continue;
               }
               qmd = createPrimitive(node);
               if (qmd == null) continue;
               if (qmd.errCount > 0)
               {
                  m_errCount += qmd.errCount;
                  m_errorInfo += qmd.errInfo;
               }
            }
            catch (Exception e)
            {
               m_errCount++;
               m_errorInfo += "GmModelToRfa/Unexpected exceptions occur When converting node " + i + " : " + e.ToString() + "\r\n";
            }
         }
         return m_errCount == 0;
      }

      private double feet(double mm)
      {
         return mm / 304.8;
      }

      private XYZ point(double* xyz)
      {
         return new XYZ(feet(xyz[0]), feet(xyz[1]), feet(xyz[2]));
      }

      private XYZ vector(double* xyz)
      {
         return new XYZ(xyz[0], xyz[1], xyz[2]).Normalize();
      }

      private List<XYZ> points(CGmNode* node, int first)
      {
         List<XYZ> list = new List<XYZ>();
         for (int i = first; i < node->nPoints; i++) list.Add(point(node->points + 3 * i));
         return list;
      }

      /// <summary>
      /// One QMD object for the node, its properties set and its build method called.
      /// </summary>
      private QMDBase createPrimitive(CGmNode* node)
      {
         Autodesk.Revit.ApplicationServices.Application app = m_revit;
         Document doc = m_familyDocument;
         List<XYZ> pts = points(node, 0);
         QMDBase qmd = null;

         switch (node->type)
         {
            case 1:
               QMDBox box = new QMDBox();
               box.ExtrusionThickness = feet(node->v[0]);
               box.ProfilePointArray = pts;
               qmd = box;
               break;
            case 2:
               QMDCylinder cylinder = new QMDCylinder();
               cylinder.Diameter = feet(node->v[0]);
               cylinder.Height = feet(node->v[1]);
               qmd = cylinder;
               break;
            case 3:
               QMDCone cone = new QMDCone();
               cone.Diameter1 = feet(node->v[0]);
               cone.Diameter2 = feet(node->v[1]);
               cone.Height = feet(node->v[2]);
               cone.NonCentralDistance = feet(node->v[3]);
               qmd = cone;
               break;
            case 4:
               QMDBall ball = new QMDBall();
               ball.Radius = feet(node->v[0]);
               qmd = ball;
               break;
            case 5:
               QMDBallsegment segment = new QMDBallsegment();
               segment.Radius1 = feet(node->v[0]);
               segment.Radius2 = feet(node->v[1]);
               segment.SegmentLength = feet(node->v[2]);
               segment.BallRadius = feet(node->v[3]);
               segment.FullSegLength = feet(node->v[4]);
               segment.DirVector = vector(node->points);
               qmd = segment;
               break;
            case 6:
               QMDElbow elbow = new QMDElbow();
               elbow.Radius1 = feet(node->v[0]);
               elbow.Diameter1 = feet(node->v[1]);
               elbow.Angle = node->v[2];
               elbow.CenterArcSp = pts[0];
               elbow.CenterArcEp = pts[1];
               elbow.CenterArcMp = pts[2];
               qmd = elbow;
               break;
            case 7:
               QMDTorus torus = new QMDTorus();
               torus.Radius1 = feet(node->v[0]);
               torus.Radius2 = feet(node->v[1]);
               qmd = torus;
               break;
            case 8:
               QMDCir_Rect_Reduction reduction = new QMDCir_Rect_Reduction();
               reduction.Diameter1 = feet(node->v[0]);
               reduction.Length = feet(node->v[1]);
               reduction.Width = feet(node->v[2]);
               reduction.Height = feet(node->v[3]);
               reduction.Angle = node->v[4];
               reduction.TopPoint = pts[0];
               reduction.StartDir = vector(node->points + 3);
               qmd = reduction;
               break;
            case 9:
               QMDCPCollar collar = new QMDCPCollar();
               collar.Diameter = feet(node->v[0]);
               collar.BackLength = feet(node->v[1]);
               collar.BasePoint_Duct = pts[0];
               collar.BasePoint_Plane = pts[1];
               collar.Normal_Plane = vector(node->points + 6);
               qmd = collar;
               break;
            case 10:
               QMDNut nut = new QMDNut();
               nut.Diameter1 = feet(node->v[0]);
               nut.Height = feet(node->v[1]);
               nut.NmbOfCorners = node->flags;
               qmd = nut;
               break;
            case 11:
               QMDThreePFace face3 = new QMDThreePFace();
               face3.Point1 = pts[0];
               face3.Point2 = pts[1];
               face3.Point3 = pts[2];
               qmd = face3;
               break;
            case 12:
               QMDFourPFace face4 = new QMDFourPFace();
               face4.Point1 = pts[0];
               face4.Point2 = pts[1];
               face4.Point3 = pts[2];
               face4.Point4 = pts[3];
               qmd = face4;
               break;
            case 13:
               QMDCircularFace circular = new QMDCircularFace();
               circular.Radius1 = feet(node->v[0]);
               circular.Radius2 = feet(node->v[1]);
               qmd = circular;
               break;
            case 14:
               QMDSectorFace sector = new QMDSectorFace();
               sector.Radius1 = feet(node->v[0]);
               sector.Angle = node->v[1];
               sector.StartP = pts[0];
               sector.EndP = pts[1];
               sector.PointOnArc = pts[2];
               qmd = sector;
               break;
            case 15:
               QMDSegmentFace segmentFace = new QMDSegmentFace();
               segmentFace.Radius1 = feet(node->v[0]);
               segmentFace.Angle = node->v[1];
               segmentFace.StartP = pts[0];
               segmentFace.EndP = pts[1];
               segmentFace.PointOnArc = pts[2];
               qmd = segmentFace;
               break;
            case 16:
               QMDArcCornerFaceZeroWidth corner = new QMDArcCornerFaceZeroWidth();
               corner.PointsArray = pts;
               qmd = corner;
               break;
            default:
               m_errorInfo += "GmModelToRfa: node type " + node->type + " skipped\r\n";
               return null;
         }

         qmd.BasePoint = point(node->basePoint);
         qmd.Normal = vector(node->normal);
         qmd.FaceThickness = feet(node->faceThickness);
         qmd.subCategoryName = new string(node->subCategory);
         qmd.red = node->red;
         qmd.green = node->green;
         qmd.blue = node->blue;

         switch (node->type)
         {
            case 1: ((QMDBox)qmd).Box(app, doc); break;
            case 2: ((QMDCylinder)qmd).Cylinder(app, doc, node->flags); break;
            case 3: ((QMDCone)qmd).Cone(app, doc); break;
            case 4: ((QMDBall)qmd).Ball(app, doc); break;
            case 5:
               if (node->flags == 2) ((QMDBallsegment)qmd).Ballsegment2(app, doc);
               else if (node->flags == 3) ((QMDBallsegment)qmd).Ballsegment3(app, doc);
               else ((QMDBallsegment)qmd).Ballsegment(app, doc);
               break;
            case 6: ((QMDElbow)qmd).Elbow(app, doc); break;
            case 7: ((QMDTorus)qmd).Torus(app, doc); break;
            case 8: ((QMDCir_Rect_Reduction)qmd).Cir_Rect_Reduction(app, doc); break;
            case 9: ((QMDCPCollar)qmd).CPCollar(app, doc); break;
            case 10: ((QMDNut)qmd).Nut(app, doc); break;
            case 11: ((QMDThreePFace)qmd).ThreePFace(app, doc); break;
            case 12: ((QMDFourPFace)qmd).FourPFace(app, doc); break;
            case 13: ((QMDCircularFace)qmd).CircularFace(app, doc); break;
            case 14: ((QMDSectorFace)qmd).SectorFace(app, doc); break;
            case 15: ((QMDSegmentFace)qmd).SegmentFace(app, doc); break;
            case 16: ((QMDArcCornerFaceZeroWidth)qmd).ArcCornerFaceZeroWidth(app, doc); break;
         }
         return qmd;
      }

      /// <summary>
      /// A connection point: position (feet, and spherical R in mm with its angles), direction, normal, size (mm).
      /// </summary>
      private void addConnector(CGmNode* node)
      {
         CMagiConnector con = new CMagiConnector();
         XYZ origin = point(node->basePoint);
         XYZ direction = vector(node->normal);
         double r = Math.Sqrt(node->basePoint[0] * node->basePoint[0] + node->basePoint[1] * node->basePoint[1] + node->basePoint[2] * node->basePoint[2]);

         con.ConTypeID = (short)node->connectorTypeId;
         con.ConcTypeCode = node->flags;
         con.Origin = origin;
         con.Direction = direction;
         con.Normal = vector(node->points);
         con.ConLocR = r;
         con.ConcLocTheta = (r > 0.0) ? Math.Acos(node->basePoint[2] / r) : 0.0;
         con.ConcLocPhi = Math.Atan2(node->basePoint[1], node->basePoint[0]);
         con.ConcDirTheta = Math.Acos(Math.Max(-1.0, Math.Min(1.0, direction.Z)));
         con.ConcDirPhi = Math.Atan2(direction.Y, direction.X);
         if (node->flags == 0)
         {
            con.Dim1 = node->v[0];
         }
         else
         {
            con.Dim1 = node->v[1];
            con.Dim2 = node->v[2];
         }
         m_conList.Add(con);
         if (con.Dim1 > 0.0) m_conList_Dim.Add(con);
      }
   }
}
