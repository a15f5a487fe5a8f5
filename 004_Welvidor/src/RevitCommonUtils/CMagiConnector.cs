/*
 * Plain data holder for one connector, with no checks on its values. The builders read ConLocR in
 * millimetres and convert it to feet, and treat the location and direction angles as radians.
 * Origin, Direction and Normal hold the vectors used to build a product connector from ConList.
 */
namespace Welvidor.RevitCommonUtils{
   using Autodesk.Revit.DB;
   public class CMagiConnector
   {
      private short m_conTypeID;
      private double m_concLocR;
      private double m_concLocTheta;
      private double m_concLocPhi;
      private double m_concDirTheta;
      private double m_concDirPhi;
      private Autodesk.Revit.DB.XYZ m_origin;
      private Autodesk.Revit.DB.XYZ m_direction;
      private Autodesk.Revit.DB.XYZ m_normal;
      private int m_concTypeCode;
      private double m_dim1;
      private double m_dim2;
      private double m_dim3;

      /// <summary>
      /// The type id that skipConnector and the numeric type ranges in the builders are tested
      /// against.
      /// </summary>
      public short ConTypeID
      {
         get { return m_conTypeID; }
         set { m_conTypeID = value; }
      }

      /// <summary>
      /// The property name differs from the concLocR spelling of the family parameters it is
      /// written to.
      /// </summary>
      public double ConLocR
      {
         get { return m_concLocR; }
         set { m_concLocR = value; }
      }

      public double ConcLocTheta
      {
         get { return m_concLocTheta; }
         set { m_concLocTheta = value; }
      }

      public double ConcLocPhi
      {
         get { return m_concLocPhi; }
         set { m_concLocPhi = value; }
      }

      public double ConcDirTheta
      {
         get { return m_concDirTheta; }
         set { m_concDirTheta = value; }
      }

      public double ConcDirPhi
      {
         get { return m_concDirPhi; }
         set { m_concDirPhi = value; }
      }

      public Autodesk.Revit.DB.XYZ Origin
      {
         get { return m_origin; }
         set { m_origin = value; }
      }

      public Autodesk.Revit.DB.XYZ Direction
      {
         get { return m_direction; }
         set { m_direction = value; }
      }

      public Autodesk.Revit.DB.XYZ Normal
      {
         get { return m_normal; }
         set { m_normal = value; }
      }

      public int ConcTypeCode
      {
         get { return m_concTypeCode; }
         set { m_concTypeCode = value; }
      }

      public double Dim1
      {
         get { return m_dim1; }
         set { m_dim1 = value; }
      }

      public double Dim2
      {
         get { return m_dim2; }
         set { m_dim2 = value; }
      }

      public double Dim3
      {
         get { return m_dim3; }
         set { m_dim3 = value; }
      }
   }
}
