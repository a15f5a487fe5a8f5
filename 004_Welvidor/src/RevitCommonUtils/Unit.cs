/*
 * Converts millimetres to feet by multiplying by 1/304.8. PI returns a fixed approximation of pi.
 */
namespace Welvidor.RevitCommonUtils
{
   public class Unit
   {
      double pi;

      public double mmTofeet(double mm)
      {
         return mm * 0.00328083989501312;
      }

      public double PI
      {
         get
         {
            pi = 3.14159265358979;
            return pi;
         }
      }
   }
}
