/*
 * Keeps the measurement units in which the browser presents flow, pressure drop, velocity and
 * radiator values, and applies them to product calculators. The static constructor stores
 * CUnits.current for every flow process and for radiators. The three setters write unit ids into
 * CUnits.current. The applyActivePresentationUnits extensions read the stored unit objects and
 * push them onto a calculator: per diagram process for flow products, the radiator units for
 * radiators, and one air or liquid set for unit and pump calculators. Units are therefore set
 * before a calculator receives them.
 */
using System.Collections.Generic;
using System.Linq;
using TorviLix;

namespace QProductBrowse.Common
{
   internal static class CProcessPresentation
   {
      // Initialize from EP parameters upon opening browser
      // Parameters in EP can/will be cheked against these
      private static Dictionary<processId, CUnits> sm_presenUnits;
      /// <summary>
      /// Units for radiator calculators, which carry mass flow, power, temperature and volume units
      /// rather than flow process units.
      /// </summary>
      private static CUnits sm_radiatorUnits;

      static CProcessPresentation()
      {
         // Initialize presentation units with current
         sm_presenUnits = new Dictionary<processId, CUnits>();
         sm_presenUnits[processId.AIR_SUPPLY_FLOW] = CUnits.current;
         sm_presenUnits[processId.AIR_EXTRACT_FLOW] = CUnits.current;
         sm_presenUnits[processId.AIR_SUPPLYEXTRACT_FLOW] = CUnits.current;
         sm_presenUnits[processId.LIQUID_FLOW] = CUnits.current;
         sm_presenUnits[processId.PACKAGE_FLOW] = CUnits.current;

         sm_radiatorUnits = CUnits.current;
      }

      public static void setVentilationPresentationUnits(
      unitId qvUnit,
      unitId dpUnit,
      unitId veUnit)
      {
         CUnits.current.airQvUnitId = qvUnit;
         CUnits.current.airDpUnitId = dpUnit;
         CUnits.current.airVeUnitId = veUnit;
      }

      public static void setPipingPresentationUnits(
            unitId qvUnit,
            unitId dpUnit,
            unitId veUnit)
      {
         CUnits.current.liqQvUnitId = qvUnit;
         CUnits.current.liqDpUnitId = dpUnit;
         CUnits.current.liqVeUnitId = veUnit;
      }

      public static void setRadiatorPresentationUnits(
            unitId massUnit,
            unitId powerUnit,
            unitId tempUnit,
            unitId volUnit)
      {
         CUnits.current.massUnitId = massUnit;
         CUnits.current.powerUnitId = powerUnit;
         CUnits.current.tempUnitId = tempUnit;
         CUnits.current.volUnitId = volUnit;
      }

      public static void applyActivePresentationUnits(this CFlowProductCalculator fpc)
      {
         // Starts empty and is filled by reference with the processes this calculator can draw
         // diagrams for.
         processId[] availableProcessIds = new processId[] { };
         fpc.getProcessIdsForDiagram(ref availableProcessIds);

         foreach (processId procId in availableProcessIds)
         {
            // Processes with no stored units entry keep whatever units the calculator already has.
            if (sm_presenUnits.ContainsKey(procId))
            {
               // Liquid and package flows take the liquid unit ids; the air processes in the map
               // take the air unit ids.
               if (procId == processId.LIQUID_FLOW || procId == processId.PACKAGE_FLOW)
               {
                  fpc.setQvPresentationUnit(procId, sm_presenUnits[procId].liqQvUnitId);
                  fpc.setDpPresentationUnit(procId, sm_presenUnits[procId].liqDpUnitId);
                  fpc.setVePresentationUnit(procId, sm_presenUnits[procId].liqVeUnitId);
               }
               else
               {
                  fpc.setQvPresentationUnit(procId, sm_presenUnits[procId].airQvUnitId);
                  fpc.setDpPresentationUnit(procId, sm_presenUnits[procId].airDpUnitId);
                  fpc.setVePresentationUnit(procId, sm_presenUnits[procId].airVeUnitId);
               }
            }
         }
      }

      public static void applyActivePresentationUnits(this CRadiatorCalculator rpc)
      {
         // With no radiator units stored, the calculator's units are left unchanged.
         if (sm_radiatorUnits != null)
         {
            rpc.setMassFlowPresentationUnit(sm_radiatorUnits.massUnitId);
            rpc.setPowerPresentationUnit(sm_radiatorUnits.powerUnitId);
            rpc.setTemperaturePresentationUnit(sm_radiatorUnits.tempUnitId);
            rpc.setVolumePresentationUnit(sm_radiatorUnits.volUnitId);
         }
      }

      public static void applyActivePresentationUnits(this CAHUCalculator apc)
      {
         // Uses the first air entry met while enumerating the map; these calculators take one unit
         // per quantity, with no process id.
         foreach (KeyValuePair<processId, CUnits> kvp in sm_presenUnits)
         {
            if (kvp.Key == processId.AIR_SUPPLY_FLOW ||
                kvp.Key == processId.AIR_SUPPLYEXTRACT_FLOW ||
                kvp.Key == processId.AIR_EXTRACT_FLOW)
            {
               apc.setQvPresentationUnit(kvp.Value.airQvUnitId);
               apc.setDpPresentationUnit(kvp.Value.airDpUnitId);

               break; // Should be the same in all flows coming from EP
                      // so taking just the first is OK
            }
         }
      }

      public static void applyActivePresentationUnits(this CPumpCalculator ppc)
      {
         foreach (KeyValuePair<processId, CUnits> kvp in sm_presenUnits)
         {
            // Only the liquid flow entry feeds pump units; the package flow entry is not consulted
            // here.
            if (kvp.Key == processId.LIQUID_FLOW)
            {
               ppc.setQvPresentationUnit(kvp.Value.liqQvUnitId);
               ppc.setDpPresentationUnit(kvp.Value.liqDpUnitId);

               break; // Should be the same in all flows coming from EP
                      // so taking just the first is OK
            }
         }
      }
   }
}
