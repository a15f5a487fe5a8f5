/*
 * Describes a pipe device product family. It stores the heating and cooling pipe sizes given to
 * the constructor and configures plumbing connectors from each connector's type ID. The type ID
 * selects the pipe system type, the flow direction value and which shared flow parameter is bound.
 * Every connector, whatever its type, gets the same creation method and holder family. The family
 * holds no native objects, so disposing reaches only the base.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using System;
using System.Collections.Generic;
using Welvidor.RevitAPI.Utils;
using WelvidorRevitAPI151;

namespace Welvidor.RevitCommonUtils
{
    /// <summary>
    /// Create pipe device family
    /// </summary>
    public class CPipeDeviceFamily : CProductFamily
    {
        /// <summary>
        /// Pipe device data
        /// </summary>
        protected double m_heatingPipeSize;
        /// <summary>
        /// Like m_heatingPipeSize, this is set only by the constructor and exposed read-only.
        /// </summary>
        protected double m_coolingPipeSize;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="partClassId"></param>
        /// <param name="rfaCategory"></param>
        /// <param name="productId"></param>
        /// <param name="rfaParams"></param>
        /// <param name="familyName"></param>
        /// <param name="symbolName"></param>
        /// <param name="twoDFilename"></param>
        /// <param name="mcs2Dsymbol"></param>
        /// <param name="heatingPipeSize"></param>
        /// <param name="coolingPipeSize"></param>
        /// <param name="rfaConnectors"></param>
        unsafe public CPipeDeviceFamily(int partClassId, int rfaCategory, string productId, string rfaParams, string familyName, string symbolName, string twoDFilename, CMcSymbolModel* mcs2Dsymbol, double heatingPipeSize, double coolingPipeSize, List<CRevFamilyConnector> rfaConnectors)
            : base(partClassId, rfaCategory, productId, rfaParams, familyName, symbolName, twoDFilename, mcs2Dsymbol, 0)
        {
            // Passes 0 as the last base argument, the slot the radiator family fills with its host
            // type. The connector list is stored by reference, so later changes to the caller's
            // list are visible here.
            this.m_heatingPipeSize = heatingPipeSize;
            this.m_coolingPipeSize = coolingPipeSize;
            this.m_rfaConnectors = rfaConnectors;
            // Connectors get position parameters and may be added on demand; their rotation is not
            // checked.
            options.connectorsHasPositionParams = true;
            options.connectorsOnDemandAdd = true;
            options.connectorsRotationCheck = false;
        }

        /// <summary>
        /// Empty, because this family holds no objects to release.
        /// </summary>
        void freeManagedObjects()
        {

        }

        /// <summary>
        /// Returns pipe device heating pipe size.
        /// </summary>
        /// <returns></returns>
        public double heatingPipeSize { get { return m_heatingPipeSize; } }

        /// <summary>
        /// Returns pipe device cooling pipe size.
        /// </summary>
        /// <returns></returns>
        public double coolingPipeSize { get { return m_coolingPipeSize; } }
        
        /// <summary>
        /// Always false for this family.
        /// </summary>
        override public bool hexDataForAllSizes { get { return false; } }

        override public void setConnectorParams(Autodesk.Revit.DB.Document doc)
        {
            CRevFamilyConnector rfaConnector = null;
            string description = null;
            int i;
            // The suffix is numbered from 1 when there are several connectors and empty for a
            // single connector. It advances for every connector, including those left
            // unconfigured.
            if (m_rfaConnectors.Count > 1) i = 1; else i = 0;

            m_rfaConnectors.ForEach(delegate(CRevFamilyConnector e)
            {
                rfaConnector = e;

                if (i == 0) description = "";
                else description = Convert.ToString(i);

                // Only types 301–619 are configured. Each gets the plumbing discipline and its
                // type ID as text in the connector description, for example "341".
                if (rfaConnector.qmdTypeID >= 301 && rfaConnector.qmdTypeID <= 619)
                {
                    rfaConnector.mepDiscipline = CMepDiscipline.Plumbing;
                    rfaConnector.connectorParamsAdd(BuiltInParameter.RBS_CONNECTOR_DESCRIPTION, new CRevParamValue(Convert.ToString(rfaConnector.qmdTypeID)));

                    // Blocks of ten select the setup: 301–319 are fittings, 321–349 supply and
                    // 351–379 return. The 341–349 and 371–379 blocks bind the cooling flow
                    // parameter and the rest bind the piping one. Supply uses direction 1,
                    // fittings 1 and return 2.
                    if (rfaConnector.qmdTypeID >= 301 && rfaConnector.qmdTypeID <= 319)
                    {
                        rfaConnector.pSystemType = Autodesk.Revit.DB.Plumbing.PipeSystemType.Fitting;
                        rfaConnector.connectorParamsAdd(doc, BuiltInParameter.RBS_PIPE_FLOW_PARAM, CSharedParamId.piping_qv);
                        rfaConnector.connectorParamsAdd(BuiltInParameter.RBS_PIPE_FLOW_DIRECTION_PARAM, new CRevParamValue(1));
                    }

                    else if (rfaConnector.qmdTypeID >= 321 && rfaConnector.qmdTypeID <= 329)
                    {
                        rfaConnector.pSystemType = Autodesk.Revit.DB.Plumbing.PipeSystemType.SupplyHydronic;
                        rfaConnector.connectorParamsAdd(doc, BuiltInParameter.RBS_PIPE_FLOW_PARAM, CSharedParamId.piping_qv);
                        rfaConnector.connectorParamsAdd(BuiltInParameter.RBS_PIPE_FLOW_DIRECTION_PARAM, new CRevParamValue(1));
                    }

                    else if (rfaConnector.qmdTypeID >= 331 && rfaConnector.qmdTypeID <= 339)
                    {
                        rfaConnector.pSystemType = Autodesk.Revit.DB.Plumbing.PipeSystemType.SupplyHydronic;
                        rfaConnector.connectorParamsAdd(doc, BuiltInParameter.RBS_PIPE_FLOW_PARAM, CSharedParamId.piping_qv);
                        rfaConnector.connectorParamsAdd(BuiltInParameter.RBS_PIPE_FLOW_DIRECTION_PARAM, new CRevParamValue(1));
                    }

                    else if (rfaConnector.qmdTypeID >= 341 && rfaConnector.qmdTypeID <= 349)
                    {
                        rfaConnector.pSystemType = Autodesk.Revit.DB.Plumbing.PipeSystemType.SupplyHydronic;
                        rfaConnector.connectorParamsAdd(doc, BuiltInParameter.RBS_PIPE_FLOW_PARAM, CSharedParamId.cooling_qv);
                        rfaConnector.connectorParamsAdd(BuiltInParameter.RBS_PIPE_FLOW_DIRECTION_PARAM, new CRevParamValue(1));
                    }

                    else if (rfaConnector.qmdTypeID >= 351 && rfaConnector.qmdTypeID <= 359)
                    {
                        rfaConnector.pSystemType = Autodesk.Revit.DB.Plumbing.PipeSystemType.ReturnHydronic;
                        rfaConnector.connectorParamsAdd(doc, BuiltInParameter.RBS_PIPE_FLOW_PARAM, CSharedParamId.piping_qv);
                        rfaConnector.connectorParamsAdd(BuiltInParameter.RBS_PIPE_FLOW_DIRECTION_PARAM, new CRevParamValue(2));
                    }

                    else if (rfaConnector.qmdTypeID >= 361 && rfaConnector.qmdTypeID <= 369)
                    {
                        rfaConnector.pSystemType = Autodesk.Revit.DB.Plumbing.PipeSystemType.ReturnHydronic;
                        rfaConnector.connectorParamsAdd(doc, BuiltInParameter.RBS_PIPE_FLOW_PARAM, CSharedParamId.piping_qv);
                        rfaConnector.connectorParamsAdd(BuiltInParameter.RBS_PIPE_FLOW_DIRECTION_PARAM, new CRevParamValue(2));
                    }

                    else if (rfaConnector.qmdTypeID >= 371 && rfaConnector.qmdTypeID <= 379)
                    {
                        rfaConnector.pSystemType = Autodesk.Revit.DB.Plumbing.PipeSystemType.ReturnHydronic;
                        rfaConnector.connectorParamsAdd(doc, BuiltInParameter.RBS_PIPE_FLOW_PARAM, CSharedParamId.cooling_qv);
                        rfaConnector.connectorParamsAdd(BuiltInParameter.RBS_PIPE_FLOW_DIRECTION_PARAM, new CRevParamValue(2));
                    }

                    else if (rfaConnector.qmdTypeID >= 381 && rfaConnector.qmdTypeID <= 389)
                    {
                        // In the 381–389 block only 381 is supply, with direction 1; 382 to 389
                        // are return, with direction 2. Flow binds the piping parameter either
                        // way.
                        if (rfaConnector.qmdTypeID == 381)
                        {
                            rfaConnector.pSystemType = Autodesk.Revit.DB.Plumbing.PipeSystemType.SupplyHydronic;
                            rfaConnector.connectorParamsAdd(BuiltInParameter.RBS_PIPE_FLOW_DIRECTION_PARAM, new CRevParamValue(1));
                        }
                        else
                        {
                            rfaConnector.pSystemType = Autodesk.Revit.DB.Plumbing.PipeSystemType.ReturnHydronic;
                            rfaConnector.connectorParamsAdd(BuiltInParameter.RBS_PIPE_FLOW_DIRECTION_PARAM, new CRevParamValue(2));
                        }
                        rfaConnector.connectorParamsAdd(doc, BuiltInParameter.RBS_PIPE_FLOW_PARAM, CSharedParamId.piping_qv);
                    }

                    else if (rfaConnector.qmdTypeID >= 391 && rfaConnector.qmdTypeID <= 399)
                    {
                        // The same split as the 381–389 block, but flow binds the cooling
                        // parameter. For example, 391 is supply and 395 is return.
                        if (rfaConnector.qmdTypeID == 391)
                        {
                            rfaConnector.pSystemType = Autodesk.Revit.DB.Plumbing.PipeSystemType.SupplyHydronic;
                            rfaConnector.connectorParamsAdd(BuiltInParameter.RBS_PIPE_FLOW_DIRECTION_PARAM, new CRevParamValue(1));
                        }
                        else
                        {
                            rfaConnector.pSystemType = Autodesk.Revit.DB.Plumbing.PipeSystemType.ReturnHydronic;
                            rfaConnector.connectorParamsAdd(BuiltInParameter.RBS_PIPE_FLOW_DIRECTION_PARAM, new CRevParamValue(2));
                        }
                        rfaConnector.connectorParamsAdd(doc, BuiltInParameter.RBS_PIPE_FLOW_PARAM, CSharedParamId.cooling_qv);
                    }

                    else
                    {
                        // Types that are in range but in none of the blocks, such as 320, 330 or
                        // anything from 400 to 619, land here. They are treated as fittings with
                        // piping flow and direction 1.
                        rfaConnector.pSystemType = Autodesk.Revit.DB.Plumbing.PipeSystemType.Fitting;
                        rfaConnector.connectorParamsAdd(doc, BuiltInParameter.RBS_PIPE_FLOW_PARAM, CSharedParamId.piping_qv);
                        rfaConnector.connectorParamsAdd(BuiltInParameter.RBS_PIPE_FLOW_DIRECTION_PARAM, new CRevParamValue(1));
                    }

                    // Flow configuration 1 is set for every configured connector. Unlike the duct
                    // families, the radius is bound to the suffixed MC_R name without checking
                    // m_rfaParams, whenever the family is not parametric.
                    rfaConnector.connectorParamsAdd(BuiltInParameter.RBS_PIPE_FLOW_CONFIGURATION_PARAM, new CRevParamValue(1)); 
                    if (!isParametric) rfaConnector.connectorParamsAdd(BuiltInParameter.CONNECTOR_RADIUS, "MC_R" + description, ParameterType.PipeSize, BuiltInParameterGroup.PG_MECHANICAL_DUCTCALCULATEDSIZE, true);

                    // Holder parameters carry the connector suffix, for example concLocPhi1 and
                    // concLocPhi2 for two connectors.
                    rfaConnector.holderParamsAdd("concLocR", "concLocR" + description, ParameterType.Length, BuiltInParameterGroup.PG_GEOMETRY, true);
                    rfaConnector.holderParamsAdd("concLocTheta", "concLocTheta" + description, ParameterType.Angle, BuiltInParameterGroup.PG_GEOMETRY, true);
                    rfaConnector.holderParamsAdd("concLocPhi", "concLocPhi" + description, ParameterType.Angle, BuiltInParameterGroup.PG_GEOMETRY, true);
                    rfaConnector.holderParamsAdd("concDirTheta", "concDirTheta" + description, ParameterType.Angle, BuiltInParameterGroup.PG_GEOMETRY, true);
                    rfaConnector.holderParamsAdd("concDirPhi", "concDirPhi" + description, ParameterType.Angle, BuiltInParameterGroup.PG_GEOMETRY, true);
                }

                // These three settings and the counter step run for every connector, including
                // those outside 301–619.
                rfaConnector.creationMethod = CConnectorCreationMethod.ShouldNotBeUsed;
                rfaConnector.holderFamilyName = "XYZconnectorHolder";
                rfaConnector.holderSymbolName = "XYZconnectorHolder";
                i = i + 1;
            });
        }

        /// <summary>
        /// Skips types outside 301–399, so only that part of the 301–619 range configured above is
        /// kept. For example, 400 is skipped and 399 is kept.
        /// </summary>
        override public bool skipConnector(int qmdConnectorTypeId)
        {
            if (qmdConnectorTypeId < 301 || qmdConnectorTypeId > 399) return true;
            else return false;
        }
        
        /// <summary>
        /// Exception handling for where the current Revit version throws an exception for corruption.
        /// http://social.microsoft.com/Forums/en-US/accessdev/thread/2e403fa3-8eec-49d1-ac5c-984176cad065/
        /// http://blog.codeascraft.com/post/620123406/handleprocesscorruptedstateexceptions
        /// </summary>
        /// <param name="disposing"></param>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        override protected void Dispose(bool disposing)
        {
            // Only the explicit path calls freeManagedObjects, which does nothing. base.Dispose
            // runs in finally so it is still reached if that throws, and the finalizer path goes
            // straight to the base.
            if (disposing)
            {
                try
                {
                    freeManagedObjects();
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            else
            {
                base.Dispose(false);
            }
        }
    }
}
