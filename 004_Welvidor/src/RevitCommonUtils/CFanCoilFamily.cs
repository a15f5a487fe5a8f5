/*
 * Describes a fan-coil unit as a Revit family on top of the pipe-device family, without native
 * state of its own, so it relies entirely on the base class for disposal. setConnectorParams walks
 * the connector list once, numbering parameter names when there are several connectors. It gives
 * duct connectors (221–249) and pipe connectors (301–379) their discipline, system type, flow
 * settings and holder parameters from their qmdTypeID subrange. skipConnector keeps only type IDs
 * 201–399.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;
using Welvidor.RevitAPI.Utils;
using WelvidorRevitAPI151;

namespace Welvidor.RevitCommonUtils
{
    /// <summary>
    /// The class CFanCoilFamily contains all properties of the heating/ cooling BIM-object beeing created. 
    /// </summary>
    public class CFanCoilFamily : CPipeDeviceFamily
    {

        /// <summary>
        /// Constructor
        /// </summary>
        public unsafe CFanCoilFamily(
            int partClassId,
            int rfaCategory,
            String productId,
            String rfaParams,
            String familyName,
            String symbolName,
            String twoDFilename,
            CMcSymbolModel* mcs2Dsymbol,

            double heatingPipeSize, //in feet!
            double coolingPipeSize, //in feet!

            List<CRevFamilyConnector> rfaConnectors)
            : base(
              partClassId,
              rfaCategory,
              productId,
              rfaParams,
              familyName,
              symbolName,
              twoDFilename,
              mcs2Dsymbol,
              heatingPipeSize,
              coolingPipeSize,
              rfaConnectors)
        
        {
            // Becomes true only after the constructor body finishes, so the finally block disposes
            // the base object only when an exception escaped.
            bool end = false;

            try
            {

                // The one extra setting this family applies over its base; if setting it throws,
                // the base is disposed before the exception propagates.
                options.connectorsRotationCheck = true;

                end = true;
            }
            finally
            {
                if (!end)
                {
                    // Called on the base directly, so base resources are freed right away instead
                    // of waiting for the finalizer.
                    base.Dispose(true);
                }
            }
        }

        /// <summary>
        /// Set the connector properties
        /// </summary>
        public override void setConnectorParams(Autodesk.Revit.DB.Document doc)
        {

            CRevFamilyConnector c = null;
            String cid = null;
            // Suffix counter: it stays 0 for a single connector (names without a number) and
            // starts at 1 otherwise.
            int cpx = 0;

            if (m_rfaConnectors.Count > 1)
            {
                cpx = 1; //set family parameter -> add cid to family parameter name
            }

            foreach (CRevFamilyConnector connector in m_rfaConnectors)
            {
                c = connector;

                // Converts the counter into the text appended to MC_R, MC_B, MC_H and the holder
                // names, e.g. connector 2 of 3 gets "2".
                if (cpx == 0) { cid = ""; }
                else { cid = Convert.ToString(cpx); }

                // Connectors 201–220 fall in the range kept by skipConnector but get neither duct
                // nor pipe settings here, only the creation method and holder names.
                if (c.qmdTypeID >= 221 && c.qmdTypeID <= 249)
                {
                    //duct connector
                    c.mepDiscipline = CMepDiscipline.DUCT;

                    // Supply air 221–229 sets only flow configuration 2, with no flow direction or
                    // flow value.
                    if (c.qmdTypeID >= 221 && c.qmdTypeID <= 229) //qmdTypeID = 221 .. 229
                    {
                        c.dSystemType = DuctSystemType.SupplyAir; //= 1
                        c.connectorParamsAdd(BuiltInParameter.RBS_DUCT_FLOW_CONFIGURATION_PARAM, new CRevParamValue(2));
                    }
                    else if (c.qmdTypeID >= 231 && c.qmdTypeID <= 239) //qmdTypeID = 231 .. 239
                    {
                        // Supply air 231–239 is the only duct group that also gets a flow
                        // direction and a flow value, the latter bound to the ducting_qv shared
                        // parameter.
                        c.dSystemType = DuctSystemType.SupplyAir; //= 1
                        c.connectorParamsAdd(BuiltInParameter.RBS_DUCT_FLOW_CONFIGURATION_PARAM, new CRevParamValue(1));
                        c.connectorParamsAdd(BuiltInParameter.RBS_DUCT_FLOW_DIRECTION_PARAM, new CRevParamValue(1));
                        c.connectorParamsAdd(doc, BuiltInParameter.RBS_DUCT_FLOW_PARAM, CSharedParamId.ducting_qv);
                    }
                    else if (c.qmdTypeID >= 241 && c.qmdTypeID <= 249) //qmdTypeID = 241 .. 249
                    {
                        // Return air 241–249 gets flow configuration 1 only. IDs 230 and 240 match
                        // no subrange and keep just the duct discipline.
                        c.dSystemType = DuctSystemType.ReturnAir; //= 2
                        c.connectorParamsAdd(BuiltInParameter.RBS_DUCT_FLOW_CONFIGURATION_PARAM, new CRevParamValue(1));
                    }

                    // The round profile is chosen when the RFA parameter string contains this
                    // connector's suffixed radius name. That is a substring test, so the text must
                    // already be complete before this method runs.
                    if (m_rfaParams.Contains("MC_R" + cid))
                    {
                        c.connectorParamsAdd(BuiltInParameter.CONNECTOR_PROFILE_TYPE, new CRevParamValue(0)); //round
                        //Parameter names must not contain blanks!

                        if (isParametric == false)   //set assoicated family parameter name only for non-parametric families
                        {
                            c.connectorParamsAdd(BuiltInParameter.CONNECTOR_RADIUS,
                                "MC_R" + cid, ParameterType.HVACDuctSize,
                                BuiltInParameterGroup.PG_MECHANICAL_DUCTCALCULATEDSIZE, false);
                        }
                    }

                    // Checked even when the radius name matched, so a string holding both names
                    // adds the round and then the rectangular profile type.
                    if (m_rfaParams.Contains("MC_B" + cid))
                    {
                        c.connectorParamsAdd(BuiltInParameter.CONNECTOR_PROFILE_TYPE, new CRevParamValue(1)); //rectangular
                        //Parameter names must not contain blanks!

                        if (isParametric == false)   //set assoicated family parameter name only for non-parametric families
                        {
                            c.connectorParamsAdd(BuiltInParameter.CONNECTOR_WIDTH,
                                "MC_B" + cid, ParameterType.HVACDuctSize,
                                BuiltInParameterGroup.PG_MECHANICAL_DUCTCALCULATEDSIZE, false);

                            c.connectorParamsAdd(BuiltInParameter.CONNECTOR_HEIGHT,
                                "MC_H" + cid, ParameterType.HVACDuctSize,
                                BuiltInParameterGroup.PG_MECHANICAL_DUCTCALCULATEDSIZE, false);
                        }
                    }

                    // Duct holder parameters pass false as the final flag, where the pipe branch
                    // passes true.
                    c.holderParamsAdd("concLocR",
                        "concLocR" + cid, ParameterType.Length,
                        BuiltInParameterGroup.PG_GEOMETRY, false);

                    c.holderParamsAdd("concLocTheta",
                        "concLocTheta" + cid, ParameterType.Angle,
                        BuiltInParameterGroup.PG_GEOMETRY, false);

                    c.holderParamsAdd("concLocPhi",
                        "concLocPhi" + cid, ParameterType.Angle,
                        BuiltInParameterGroup.PG_GEOMETRY, false);

                    c.holderParamsAdd("concDirTheta",
                        "concDirTheta" + cid, ParameterType.Angle,
                        BuiltInParameterGroup.PG_GEOMETRY, false);

                    c.holderParamsAdd("concDirPhi",
                        "concDirPhi" + cid, ParameterType.Angle,
                        BuiltInParameterGroup.PG_GEOMETRY, false);

                }

                // Handled pipe IDs stop at 379, matching the subranges below, which use the same
                // mapping as the cooling beam family for 301–379.
                if (c.qmdTypeID >= 301 && c.qmdTypeID <= 379)
                {

                    c.mepDiscipline = CMepDiscipline.PIPE;

                    c.connectorParamsAdd(BuiltInParameter.RBS_CONNECTOR_DESCRIPTION, new CRevParamValue(System.Convert.ToString(c.qmdTypeID)));

                    // Tens decide the system. 301–319 is Global, 321–349 supply with configuration
                    // 1, and 351–379 return with configuration 2. The 34x and 37x groups use
                    // cooling_qv, the rest piping_qv. For example, 372 gives ReturnHydronic with
                    // cooling_qv.
                    if (c.qmdTypeID >= 301 && c.qmdTypeID <= 319) //qmdTypeID = 301 .. 319
                    {
                        c.pSystemType = PipeSystemType.Global; //29
                        c.connectorParamsAdd(doc, BuiltInParameter.RBS_PIPE_FLOW_PARAM, CSharedParamId.piping_qv);
                        c.connectorParamsAdd(BuiltInParameter.RBS_PIPE_FLOW_CONFIGURATION_PARAM, new CRevParamValue(1));
                    }
                    else if (c.qmdTypeID >= 321 && c.qmdTypeID <= 329) //qmdTypeID = 321 .. 329
                    {
                        c.pSystemType = PipeSystemType.SupplyHydronic;
                        c.connectorParamsAdd(doc, BuiltInParameter.RBS_PIPE_FLOW_PARAM, CSharedParamId.piping_qv);
                        c.connectorParamsAdd(BuiltInParameter.RBS_PIPE_FLOW_CONFIGURATION_PARAM, new CRevParamValue(1));
                    }
                    else if (c.qmdTypeID >= 331 && c.qmdTypeID <= 339) //qmdTypeID = 331 .. 339
                    {
                        c.pSystemType = PipeSystemType.SupplyHydronic;
                        c.connectorParamsAdd(doc, BuiltInParameter.RBS_PIPE_FLOW_PARAM, CSharedParamId.piping_qv);
                        c.connectorParamsAdd(BuiltInParameter.RBS_PIPE_FLOW_CONFIGURATION_PARAM, new CRevParamValue(1));
                    }
                    else if (c.qmdTypeID >= 341 && c.qmdTypeID <= 349) //qmdTypeID = 341 .. 349
                    {
                        c.pSystemType = PipeSystemType.SupplyHydronic;
                        c.connectorParamsAdd(doc, BuiltInParameter.RBS_PIPE_FLOW_PARAM, CSharedParamId.cooling_qv);
                        c.connectorParamsAdd(BuiltInParameter.RBS_PIPE_FLOW_CONFIGURATION_PARAM, new CRevParamValue(1));
                    }
                    else if (c.qmdTypeID >= 351 && c.qmdTypeID <= 359) //qmdTypeID = 351 .. 359
                    {
                        c.pSystemType = PipeSystemType.ReturnHydronic;
                        c.connectorParamsAdd(doc, BuiltInParameter.RBS_PIPE_FLOW_PARAM, CSharedParamId.piping_qv);
                        c.connectorParamsAdd(BuiltInParameter.RBS_PIPE_FLOW_CONFIGURATION_PARAM, new CRevParamValue(2));
                    }
                    else if (c.qmdTypeID >= 361 && c.qmdTypeID <= 369) //qmdTypeID = 361 .. 369
                    {
                        c.pSystemType = PipeSystemType.ReturnHydronic;
                        c.connectorParamsAdd(doc, BuiltInParameter.RBS_PIPE_FLOW_PARAM, CSharedParamId.piping_qv);
                        c.connectorParamsAdd(BuiltInParameter.RBS_PIPE_FLOW_CONFIGURATION_PARAM, new CRevParamValue(2));
                    }
                    else if (c.qmdTypeID >= 371 && c.qmdTypeID <= 379) //qmdTypeID = 371 .. 379
                    {
                        c.pSystemType = PipeSystemType.ReturnHydronic;
                        c.connectorParamsAdd(doc, BuiltInParameter.RBS_PIPE_FLOW_PARAM, CSharedParamId.cooling_qv);
                        c.connectorParamsAdd(BuiltInParameter.RBS_PIPE_FLOW_CONFIGURATION_PARAM, new CRevParamValue(2));
                    }
                    else
                    {
                        // Only the gap IDs 320, 330, …, 370 reach this branch; they are treated
                        // like 301–319.
                        c.pSystemType = PipeSystemType.Global; //29
                        c.connectorParamsAdd(doc, BuiltInParameter.RBS_PIPE_FLOW_PARAM, CSharedParamId.piping_qv);
                        c.connectorParamsAdd(BuiltInParameter.RBS_PIPE_FLOW_CONFIGURATION_PARAM, new CRevParamValue(1));
                    }

                    // The flow direction is the same value for every pipe connector, supply or
                    // return.
                    c.connectorParamsAdd(BuiltInParameter.RBS_PIPE_FLOW_DIRECTION_PARAM, new CRevParamValue(1));

                    if (isParametric == false)   //set assoicated family parameter name only for non-parametric families
                    {
                        // The radius is bound to the suffixed MC_R name only for non-parametric
                        // families, here with the pipe-size parameter type.
                        c.connectorParamsAdd(BuiltInParameter.CONNECTOR_RADIUS,
                            "MC_R" + cid, ParameterType.PipeSize,
                            BuiltInParameterGroup.PG_MECHANICAL_DUCTCALCULATEDSIZE, true);
                    }

                    c.holderParamsAdd("concLocR",
                        "concLocR" + cid, ParameterType.Length,
                        BuiltInParameterGroup.PG_GEOMETRY, true);

                    c.holderParamsAdd("concLocTheta",
                        "concLocTheta" + cid, ParameterType.Angle,
                        BuiltInParameterGroup.PG_GEOMETRY, true);

                    c.holderParamsAdd("concLocPhi",
                        "concLocPhi" + cid, ParameterType.Angle,
                        BuiltInParameterGroup.PG_GEOMETRY, true);

                    c.holderParamsAdd("concDirTheta",
                        "concDirTheta" + cid, ParameterType.Angle,
                        BuiltInParameterGroup.PG_GEOMETRY, true);

                    c.holderParamsAdd("concDirPhi",
                        "concDirPhi" + cid, ParameterType.Angle,
                        BuiltInParameterGroup.PG_GEOMETRY, true);
                }

                //generate connectors which are later inserted during execution of Revit addAssemblyInstance()

                c.creationMethod = CConnectorCreationMethod.REVIT_ADD_ASSEMBLY;

                // Set for every connector, including those outside both ranges, so each one is
                // created through the assembly insertion with the same holder family.
                c.holderFamilyName = "XYZconnectorHolder";
                c.holderSymbolName = "XYZconnectorHolder";

                // Advances the suffix even for connectors that got no discipline, so numbering
                // follows list position.
                cpx++;
            }

        }

        /// <summary>
        /// Same filter as the cooling beam family: keeps 201–399 and skips the rest.
        /// </summary>
        public override Boolean skipConnector(int qmdConnectorTypeId)
        {
            if (qmdConnectorTypeId >= 201 && qmdConnectorTypeId <= 399) { return false; }
            else { return true; }
        }


    }

}
