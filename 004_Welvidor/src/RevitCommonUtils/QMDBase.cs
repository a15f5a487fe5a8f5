/*
 * Base holding state shared by geometry builders: placement, subcategory name, colour components
 * and error counters. Callers set values through write-only properties, and subclasses read them
 * through the protected fields. Only geomErr can be both read and written from outside, while
 * errCount and errInfo are read-only.
 */
namespace Welvidor.RevitCommonUtils
{
   using Autodesk.Revit.DB;

   public class QMDBase
   {
      protected int m_errCount;
      protected string m_errorInfo;
      protected XYZ m_basePoint;
      protected XYZ m_normal;
      protected double m_faceThickness;
      protected string SubCategoryLabel;

      protected int m_red;
      protected int m_green;
      protected int m_blue;

      private int m_geomErr;

      public XYZ BasePoint
      {
         set { m_basePoint = value; }
      }
      public XYZ Normal
      {
         set { m_normal = value; }
      }
      public double FaceThickness
      {
         set { m_faceThickness = value; }
      }
      public int geomErr
      {
         set { m_geomErr = value; }
         get { return m_geomErr; }
      }
      public string subCategoryName
      {
         set { SubCategoryLabel = value; }
      }

      public int red
      {
         set { m_red = value; }
      }
      public int green
      {
         set { m_green = value; }
      }
      public int blue
      {
         set { m_blue = value; }
      }
      public int errCount
      {
         get { return m_errCount; }
      }
      public string errInfo
      {
         get { return m_errorInfo; }
      }     
   }
}
