/*
 * Represents one operating point of a product in a process: volume flow in litres per second,
 * velocity in metres per second, total pressure drop in pascals, plus an adjustment value and a
 * sound value. Flow and velocity are linked through the connection's cross-section area. setQv and
 * init therefore set the flow and derive the velocity when a connection size is given.
 * getPresentationValues turns the stored SI values into display units. The range checks compare
 * the stored SI values directly.
 */
using TorviLix;



namespace QProductBrowse.Common
{
   public class COperationPoint
   {
      /// <summary>
      /// Non-SI properties
      /// </summary>
      private float m_adjustment;      // adjustment value, eg. 2 turns open for a valve

      /// <summary>
      /// SI properties
      /// </summary>
      private float m_qv_ls;           // Quantity of volume (Q_i / Density)
      private float m_v_ms;            // Velocity (ms)
      private float m_dpTot_pa;        // Total Pressure
      private processId m_processId;   // To what process the point belongs
      private float m_totalSound;

      public COperationPoint()
      {
         // A point built without data belongs to no process until one is assigned.
         processId = processId.undefinedProcess;
      }

      public COperationPoint(
         processId prId,
         float qvls,
         float dpTotpa,
         CConnectionSize cs)
      {
         init(prId, qvls, dpTotpa, cs);
      }

      public float adjustment
      {
         get { return m_adjustment; }
         set { m_adjustment = value; }
      }

      public float qv_ls
      {
         get { return m_qv_ls; }
         private set { m_qv_ls = value; }
      }

      public float v_ms
      {
         get { return m_v_ms; }
         private set { m_v_ms = value; }
      }

      public float dpTot_pa
      {
         get { return m_dpTot_pa; }
         set { m_dpTot_pa = value; }
      }

      public float totalSound
      {
         get { return m_totalSound; }
         set { m_totalSound = value; }
      }

      public processId processId
      {
         get { return m_processId; }
         set { m_processId = value; }
      }

      /// <summary>
      /// All three conversions are tried; the outputs keep the raw SI values unless every one
      /// succeeds, and the return value tells which case applied.
      /// </summary>
      public bool getPresentationValues(out float qv, out float dp, out float v, CUnits units = null)
      {
         if (units == null)
            units = CUnits.current;

         double newQv = qv_ls;
         double newDp = dpTot_pa;
         double newV = v_ms;

         qv = qv_ls;
         dp = dpTot_pa;
         v = v_ms;

         bool converted = units.convertQvUnits(processId, false, ref newQv);
         if (!units.convertDpUnits(processId, false, ref newDp))
            converted = false;
         if (!units.convertVeUnits(processId, false, ref newV))
            converted = false;

         if (converted)
         {
            qv = (float)newQv;
            dp = (float)newDp;
            v = (float)newV;
         }
         return converted;
      }

      /// <summary>
      /// Copies flow, velocity, pressure, process and sound, but not the adjustment value.
      /// </summary>
      public void copyFrom(COperationPoint op)
      {
         qv_ls = op.qv_ls;
         v_ms = op.v_ms;
         dpTot_pa = op.dpTot_pa;
         processId = op.processId;
         totalSound = op.totalSound;
      }

      public static float velocityToFlow(float vm_s, CConnectionSize cs)
      {
         if (cs != null)
         {
            double area = CCommonUtils.area_m2(cs);
            // Metres per second times square metres gives cubic metres per second, and times 1000
            // gives litres per second; for example, 2 m/s through 0.01 m² gives 20 l/s.
            double qv_ls = vm_s * area * 1000.0;

            return (float)qv_ls;
         }
         return 0;
      }

      public static float flowToVelocity(float qvls, CConnectionSize cs)
      {
         if (cs != null)
         {
            double area = CCommonUtils.area_m2(cs);
            // The inverse of velocityToFlow: 20 l/s / 1000 / 0.01 m² gives 2 m/s; without a
            // connection size both helpers return 0.
            double v_ms = qvls / 1000.0 / area;

            return (float)v_ms;
         }
         return 0;
      }

      public void init(processId prId, float qvls, float dpTotpa, CConnectionSize cs)
      {
         setQv(qvls, cs);
         dpTot_pa = dpTotpa;
         processId = prId;
      }

      public void init(processId prId, float qvls, float dpTotpa, float adjstmnt, CConnectionSize cs)
      {
         init(prId, qvls, dpTotpa, cs);
         adjustment = adjstmnt;
      }

      public bool isInDpRange(float dpMin_pa, float dpMax_pa)
      {
         // Both bounds are inclusive.
         return dpTot_pa >= dpMin_pa && dpTot_pa <= dpMax_pa;
      }

      public bool isInFlowRange(float qvMin_ls, float qvMax_ls)
      {
         return qv_ls >= qvMin_ls && qv_ls <= qvMax_ls;
      }

      public void setQv(float qvls, CConnectionSize cs)
      {
         qv_ls = qvls;
         // Velocity is recomputed only when a connection size is given; otherwise its previous
         // value is kept.
         if (cs != null)
         {
            v_ms = flowToVelocity(qvls, cs);
         }
      }
   }
}
