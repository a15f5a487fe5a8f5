/*
 * Makes arcs for sketch profiles: either a full circle wrapped in a CurveArray, or a single arc
 * between two given angles.
 */
namespace Welvidor.RevitCommonUtils
{
   using Autodesk.Revit.ApplicationServices; 
   using Autodesk.Revit.DB;

   public class Profile
   {
      public Autodesk.Revit.DB.CurveArray CircularProfile(Autodesk.Revit.ApplicationServices.Application m_revit, Autodesk.Revit.DB.Plane plane, double radius)
      {
         Autodesk.Revit.DB.CurveArray circularProfile = null; 		 

         circularProfile = new Autodesk.Revit.DB.CurveArray();
         // Angles are in radians, measured in the plane from its X direction around the plane's
         // origin. Going from 0 to 2π closes the circle.
         circularProfile.Append(Arc.Create(plane, radius, 0, 2 * System.Math.PI));

         return circularProfile;
      }

      public Autodesk.Revit.DB.Arc ArcProfile(Autodesk.Revit.ApplicationServices.Application m_revit, Autodesk.Revit.DB.Plane plane, double radius, double startAngle, double endAngle)
      {
         Autodesk.Revit.DB.Arc arc = null;

         arc = Arc.Create(plane, radius, startAngle, endAngle);
      
         return arc;
      }

   }
}
