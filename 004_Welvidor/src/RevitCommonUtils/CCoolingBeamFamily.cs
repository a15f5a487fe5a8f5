/*
 * Describes a cooling/heating beam as a Revit family. It extends the pipe-device family with a
 * native duct size and an air-arrow symbol, held as raw pointers that this object frees when
 * disposed, so callers hand over ownership of both. setRfaParams merges the duct size and the two
 * pipe sizes into the RFA parameter string. setConnectorParams later searches that string for
 * MC_R/MC_B names, so what setRfaParams adds can change the duct profile chosen.
 * setConnectorParams gives each connector a discipline, system type, flow settings and suffixed
 * parameter names from its qmdTypeID range, and skipConnector filters type IDs outside 201–399.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;
using Welvidor.RevitAPI.Utils;
using WelvidorRevitAPI151;
using static Welvidor.RevitCommonUtils.NativeModule;

namespace Welvidor.RevitCommonUtils
{
    /// <summary>
    /// The class CCoolingBeamFamily contains all properties of the heating/ cooling BIM-object beeing created 
    /// </summary>
    public class CCoolingBeamFamily : CPipeDeviceFamily
    {

        //elefant parameters of the symbol which shall be created
        private unsafe CQpdDuctSize *m_ductSize;
 
        //arrow symbol to display the air flow in the beam 
        private unsafe CMcSymbolModel* m_airArrowSymbol;

        /// <summary>
        /// Constructor
        /// </summary>
        public unsafe CCoolingBeamFamily(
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

            //elefant parameters
            CQpdDuctSize* ductSize,
            CMcSymbolModel* airArrowSymbol,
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
            heatingPipeSize, //in feet!
            coolingPipeSize, //in feet!
            rfaConnectors)
        {

            // Stays false until every assignment below has run, so the finally block can tell a
            // completed constructor from one that threw.
            bool end = false;

            try
            {

                // Switches on the inherited rotation check for this family's connectors.
                options.connectorsRotationCheck = true;
                // From here on this object owns the native duct size and arrow symbol;
                // cleanupUnmanagedData deletes them, so the caller must not free them too.
                m_ductSize = ductSize;
                m_airArrowSymbol = airArrowSymbol;

                end = true;
            }
            finally
            {
                // Only on an exception: base.Dispose(true) is called directly to release what the
                // base constructor acquired before the exception leaves the constructor.
                if (!end)
                {
                    base.Dispose(true);
                }
            }
        }

        /// <summary>
        /// Returns the owned native pointer without copying it; it stops being valid once Dispose
        /// has run cleanupUnmanagedData.
        /// </summary>
        public unsafe CQpdDuctSize* ductSize
        {
            get { return m_ductSize; }
        }

        /// <summary>
        /// Same ownership rule as ductSize: the pointer is deleted and set to null on disposal.
        /// </summary>
        public unsafe CMcSymbolModel* airArrowSymbol
        {
            get { return m_airArrowSymbol; }
        }

        /// <summary>
        /// Standard parameters to be set into the RFA-file
        /// Parameters prefixed with "*"" are type parameters, the others are instance parameters.
        /// </summary>
        public override unsafe void setRfaParams(CQbase* qb)
        {
            //Do not set m_rfaParams = "" in this place!

            m_rfaParams = addMissingRfaParams(qb, m_rfaParams, m_ductSize, m_heatingPipeSize, m_coolingPipeSize);
        }

        /// <summary>
        /// Set the connector properties
        /// </summary>
        public override void setConnectorParams(Autodesk.Revit.DB.Document doc)
        {

            CRevFamilyConnector c = null;
            String cid = null;
            // Running index used to suffix family parameter names; it stays 0 only when the family
            // has a single connector.
            int cpx = 0;

            // With several connectors, numbering starts at 1 so every connector gets a distinct
            // suffix. For example, three connectors produce MC_R1, MC_R2 and MC_R3, while a lone
            // connector uses the bare name MC_R.
            if (m_rfaConnectors.Count > 1)
            {
                cpx = 1; //set family parameter -> add cid to family parameter name
            }

            foreach (CRevFamilyConnector connector in m_rfaConnectors)
            {
                c = connector;

                if (cpx == 0) { cid = ""; }
                else { cid = Convert.ToString(cpx); }

                //special code for creating connectors for cooling/heating beams
                if (c.qmdTypeID >= 201 && c.qmdTypeID <= 229)
                {
                    //duct connector
                    c.mepDiscipline = CMepDiscipline.DUCT;
                    // Type IDs 201–229 are treated as supply-air duct connectors; this method has
                    // no other duct subtype.
                    c.dSystemType = DuctSystemType.SupplyAir; //= 1

                    c.connectorParamsAdd(BuiltInParameter.RBS_DUCT_FLOW_CONFIGURATION_PARAM, new CRevParamValue(1));

                    // The profile is chosen by a substring search of the RFA parameter string for
                    // this connector's suffixed radius name, so the string must already hold the
                    // parameters added by setRfaParams or the constructor.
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

                    // This check does not depend on the MC_R check above; if both names are
                    // present, both profile types are added, round first and rectangular second.
                    if (m_rfaParams.Contains("MC_B" + cid))
                    {
                        c.connectorParamsAdd(BuiltInParameter.CONNECTOR_PROFILE_TYPE, new CRevParamValue(1)); //rectangular
                        //Parameter names must not contain blanks!

                        if (isParametric == false)   //set assoicated family parameter name only for non-parametric families
                        {
                            // A rectangular duct needs both width and height; only MC_B is
                            // searched for, and MC_H with the same suffix is assumed to exist
                            // alongside it.
                            c.connectorParamsAdd(BuiltInParameter.CONNECTOR_WIDTH,
                                "MC_B" + cid, ParameterType.HVACDuctSize,
                                BuiltInParameterGroup.PG_MECHANICAL_DUCTCALCULATEDSIZE, false);

                            c.connectorParamsAdd(BuiltInParameter.CONNECTOR_HEIGHT,
                                "MC_H" + cid, ParameterType.HVACDuctSize,
                                BuiltInParameterGroup.PG_MECHANICAL_DUCTCALCULATEDSIZE, false);
                        }
                    }

                    c.connectorParamsAdd(BuiltInParameter.RBS_DUCT_FLOW_DIRECTION_PARAM, new CRevParamValue(1));

                    // This overload takes the document because the flow value is bound to a shared
                    // parameter (ducting_qv) rather than a literal.
                    c.connectorParamsAdd(doc, BuiltInParameter.RBS_DUCT_FLOW_PARAM, CSharedParamId.ducting_qv);

                    //non Revit connector properties

                    c.holderParamsAdd("concLocR",
                        "concLocR" + cid, ParameterType.Length,
                        BuiltInParameterGroup.PG_GEOMETRY, false);

                    // The holder parameters place the connector in polar form: one length plus
                    // four angles, for location and for direction.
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
                // This range is checked independently of the duct range, so IDs 230–300 fall
                // through with only the creation method and holder names set.
                if (c.qmdTypeID >= 301 && c.qmdTypeID <= 619)
                {

                    c.mepDiscipline = CMepDiscipline.PIPE;

                    // The numeric type ID is written as the connector description, e.g. 345
                    // becomes "345".
                    c.connectorParamsAdd(BuiltInParameter.RBS_CONNECTOR_DESCRIPTION, new CRevParamValue(System.Convert.ToString(c.qmdTypeID)));

                    // Subranges are picked by tens. Supply ones (321–349) get flow configuration 1
                    // and return ones (351–379) get 2. The 34x and 37x groups take the cooling
                    // flow parameter and the others the general piping one. For example, 345 gives
                    // SupplyHydronic with cooling_qv, and 357 gives ReturnHydronic with piping_qv.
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
                    else if (c.qmdTypeID >= 381 && c.qmdTypeID <= 389) //qmdTypeID = 381 .. 389
                    {
                        // Within 381–389 only 381 is supply; 382–389 are all treated as return.
                        // The flow parameter is added after the branch because both cases share
                        // piping_qv.
                        if (c.qmdTypeID == 381) //heating
                        {
                            c.pSystemType = PipeSystemType.SupplyHydronic;
                            c.connectorParamsAdd(BuiltInParameter.RBS_PIPE_FLOW_CONFIGURATION_PARAM, new CRevParamValue(1));
                        }
                        else //heating
                        {
                            c.pSystemType = PipeSystemType.ReturnHydronic;
                            c.connectorParamsAdd(BuiltInParameter.RBS_PIPE_FLOW_CONFIGURATION_PARAM, new CRevParamValue(2));
                        }
                        c.connectorParamsAdd(doc, BuiltInParameter.RBS_PIPE_FLOW_PARAM, CSharedParamId.piping_qv);
                    }
                    else if (c.qmdTypeID >= 391 && c.qmdTypeID <= 399) //qmdTypeID = 391 .. 399
                    {
                        // Same pattern as the 38x group: 391 is supply and 392–399 are return,
                        // both bound to the cooling flow parameter.
                        if (c.qmdTypeID == 391) //cooling
                        {
                            c.pSystemType = PipeSystemType.SupplyHydronic;
                            c.connectorParamsAdd(BuiltInParameter.RBS_PIPE_FLOW_CONFIGURATION_PARAM, new CRevParamValue(1));
                        }
                        else //cooling
                        {
                            c.pSystemType = PipeSystemType.ReturnHydronic;
                            c.connectorParamsAdd(BuiltInParameter.RBS_PIPE_FLOW_CONFIGURATION_PARAM, new CRevParamValue(2));
                        }
                        c.connectorParamsAdd(doc, BuiltInParameter.RBS_PIPE_FLOW_PARAM, CSharedParamId.cooling_qv);
                    }
                    else
                    {
                        // Reached for the gap IDs (320, 330, …, 380, 390) and for 400–619, which
                        // get the same settings as 301–319.
                        c.pSystemType = PipeSystemType.Global; //29
                        c.connectorParamsAdd(doc, BuiltInParameter.RBS_PIPE_FLOW_PARAM, CSharedParamId.piping_qv);
                        c.connectorParamsAdd(BuiltInParameter.RBS_PIPE_FLOW_CONFIGURATION_PARAM, new CRevParamValue(1));
                    }

                    // Set for every pipe connector, after the system-specific settings.
                    c.connectorParamsAdd(BuiltInParameter.RBS_PIPE_FLOW_DIRECTION_PARAM, new CRevParamValue(1));

                    if (isParametric == false)   //set assoicated family parameter name only for non-parametric families
                    {
                        // Pipe connectors pass true as the final flag of connectorParamsAdd and
                        // holderParamsAdd, where duct connectors pass false.
                        c.connectorParamsAdd(BuiltInParameter.CONNECTOR_RADIUS,
                            "MC_R" + cid, ParameterType.PipeSize,
                            BuiltInParameterGroup.PG_MECHANICAL_DUCTCALCULATEDSIZE, true);
                    }

                    //non Revit connector properties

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

                // Every connector gets the shared holder family and symbol name, whatever its type
                // ID, so the assembly insertion can place it.
                c.holderFamilyName = "XYZconnectorHolder";
                c.holderSymbolName = "XYZconnectorHolder";

                // Moves to the next suffix. When cpx started at 0 (single connector), the loop
                // ends after this pass anyway.
                cpx++;
            }

        }

        /// <summary>
        /// Returns false (keep) for type IDs 201–399 and true (skip) for everything else, including
        /// 400–619.
        /// </summary>
        public override Boolean skipConnector(int qmdConnectorTypeId)
        {
            if (qmdConnectorTypeId >= 201 && qmdConnectorTypeId <= 399) { return false; }
            else { return true; }
        }

        /// <summary>
        /// Lets corrupted-state exceptions, such as access violations raised while deleting native
        /// memory, reach this method's exception handling under .NET Framework.
        /// </summary>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        protected override void Dispose(Boolean disposing)
        {
            // Explicit disposal and finalization both end in the same native cleanup; only the
            // flag passed to the base differs.
            if (disposing)
            {
                try
                {
                    cleanupManagedData();
                }
                finally
                {
                    // Sits in finally so the base class releases its resources even if deleting
                    // the native objects throws.
                    base.Dispose(true);
                }
            }
            else
            {
                try
                {
                    cleanupUnmanagedData();
                }
                finally
                {
                    base.Dispose(false);
                }
            }
        } //Dispose

        /// <summary>
        /// Holds no managed state of its own, so it only forwards to the native cleanup.
        /// </summary>
        private void cleanupManagedData()
        {
            cleanupUnmanagedData();
        }

        private unsafe void cleanupUnmanagedData()
        {
            // Each pointer is set to null after deletion, so a second Dispose or a later finalizer
            // finds nothing left to free.
            if (m_ductSize != null)
            {
                delete(m_ductSize);
                m_ductSize = null;
            }

            if (m_airArrowSymbol != null)
            {
                // The arrow symbol is freed through its own native delete routine rather than the
                // generic delete used for the duct size.
                deleteMcSymbolModel(m_airArrowSymbol, 1);
                m_airArrowSymbol = null;
            }

        }
    }

}
