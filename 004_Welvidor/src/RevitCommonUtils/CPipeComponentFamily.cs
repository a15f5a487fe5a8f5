/*
 * Describes an inline pipe component as a Revit family with one pipe size in feet and an owned
 * native shape size. setRfaParams derives the connector radius and the 2D symbol length and width
 * from these values. setConnectorParams turns connectors 301–619 into Global pipe connectors with
 * neutral flow settings. setBuiltInFamilyParams and addFamilyParams add a host offset default and
 * the 2D symbol parameters. Disposal deletes the native shape size.
 */
using System;
using System.Linq;
using Autodesk.Revit.DB; //Revit
using Autodesk.Revit.DB.Plumbing; //Revit
using Welvidor.RevitAPI.Categories;
using Welvidor.RevitAPI.Common;
using WelvidorRevitAPI151;
using static Welvidor.RevitCommonUtils.NativeModule;

namespace Welvidor.RevitCommonUtils
{
    /// <summary>
    /// The class CPipeComponentFamily contains all properties of the pipe component BIM-object beeing created. 
    /// </summary>
    public class CPipeComponentFamily : CProductFamily
    {
        //pipeSize
        protected double m_pipeSize; //feet

        //shapeSize
        protected unsafe CQpdSize *m_shapeSize;
 
        /// <summary>
        /// Full pipe size in feet as given to the constructor. setRfaParams halves it for the
        /// radius and uses it unchanged as the 2D width.
        /// </summary>
        public double pipeSize
        {
            get { return m_pipeSize; }
        }

        /// <summary>
        /// Native pointer owned by this object and deleted on disposal; setRfaParams reads its
        /// first float as the 2D length.
        /// </summary>
        public unsafe CQpdSize* shapeSize
        {
            get { return m_shapeSize; }
        }

        /// <summary>
        /// Takes ownership of shapeSize; the caller must not free it, since cleanupUnmanagedData
        /// deletes it.
        /// </summary>
        public unsafe CPipeComponentFamily(int partClassId, int rfaCategory, string productId, string rfaParams, string familyName,
            string symbolName, string twoDFilename, CMcSymbolModel* mcs2Dsymbol, double pipeSize, CQpdSize* shapeSize)
            : base(partClassId, rfaCategory, productId, rfaParams, familyName, symbolName, twoDFilename, mcs2Dsymbol, 0)
        {
            m_pipeSize = pipeSize;
            m_shapeSize = shapeSize;
        }

        /// <summary>
        /// Returns one fixed visibility code when neither a 2D file name nor a 2D symbol is set,
        /// and another when either exists.
        /// </summary>
        public override unsafe int geometryVisibility
        {
            get
            {
                if (String.IsNullOrEmpty(m_twoDFilename) && (m_mcs2Dsymbol == null))
                {
                    return 57406;
                }
                else
                {
                    return 32830;
                }
            }
        }

        /// <summary>
        /// Standard parameters to be set into the RFA-file
        /// Parameters prefixed with "*"" are type parameters, the others are instance parameters.
        /// </summary>
        public override unsafe void setRfaParams(CQbase* qb)
        {
            // Connector parameters are radius-based, so the size is halved first, e.g. a 0.1 ft
            // pipe gives 0.05 ft.
            double d = m_pipeSize;
            d = d / 2;

            // The radius is applied to connectors in the 301–319 type range.
            m_rfaParams = addMissingRfaParams(qb, m_rfaParams,
                301, 319,
                d);

            // Reads the first float stored at the shape-size pointer as the 2D length. This
            // requires m_shapeSize to be non-null and that float to be its first field.
            float l = *(float*)m_shapeSize;
            m_rfaParams = addMissingRfaParams(m_rfaParams, "L2D", l.ToString());

            // The 2D width is the full pipe size, not the radius. Both numbers are formatted with
            // the current culture's ToString.
            double w = m_pipeSize;
            m_rfaParams = addMissingRfaParams(m_rfaParams, "W2D", w.ToString());
        
        }

        /// <summary>
        /// Set the connector properties
        /// </summary>
        public override void setConnectorParams(Autodesk.Revit.DB.Document doc)
        {

            CRevFamilyConnector c = null;
            String cid = null;
            // Suffix counter: 0 keeps names bare for a single connector, and several connectors
            // are numbered from 1.
            int cpx = 0;

            if (m_rfaConnectors.Count > 1)
            {
                cpx = 1; //set family parameter -> add cid to family parameter name
            }

            foreach (CRevFamilyConnector connector in m_rfaConnectors)
            {
                c = connector;

                if (cpx == 0) { cid = ""; }
                else { cid = Convert.ToString(cpx); }

                //pipe connector
                if (c.qmdTypeID >= 301 && c.qmdTypeID <= 619)
                {
                    // Unlike the device families, the creation method and holder names are set
                    // only inside this range; other connectors are left unchanged.
                    c.creationMethod = CConnectorCreationMethod.REVIT_ADD_ASSEMBLY;

                    c.mepDiscipline = CMepDiscipline.PIPE;

                    // Every handled connector gets the Global system whatever its exact ID; there
                    // are no supply or return subranges here.
                    c.pSystemType = PipeSystemType.Global; //29

                    // Flow configuration and direction both get 0 here, where the device families
                    // use 1 or 2.
                    c.connectorParamsAdd(BuiltInParameter.RBS_PIPE_FLOW_CONFIGURATION_PARAM, new CRevParamValue(0));
                    c.connectorParamsAdd(BuiltInParameter.RBS_PIPE_FLOW_DIRECTION_PARAM, new CRevParamValue(0));

                    // The MC_R binding is added only for non-parametric families; parametric ones
                    // keep the connector radius unbound.
                    if (isParametric == false)   //set assoicated family parameter name only for non-parametric families
                    {
                        c.connectorParamsAdd(BuiltInParameter.CONNECTOR_RADIUS,
                            "MC_R" + cid, ParameterType.PipeSize,
                            BuiltInParameterGroup.PG_MECHANICAL_DUCTCALCULATEDSIZE, false);
                    }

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

                    c.holderFamilyName = "XYZconnectorHolder";
                    c.holderSymbolName = "XYZconnectorHolder";

                }

                // Counts every connector, handled or not, so suffixes follow list position.
                cpx++;
            }

        }

        /// <summary>
        /// Keeps only 301–379, a narrower set than the 301–619 handled in setConnectorParams.
        /// </summary>
        public override Boolean skipConnector(int qmdConnectorTypeId)
        {
            if (qmdConnectorTypeId >= 301 && qmdConnectorTypeId <= 379) { return false; }
            else { return true; }
        }


        /// <summary>
        /// Registers a default for the host offset built-in parameter on this family's category.
        /// </summary>
        public override void setBuiltInFamilyParams()
        {
            String defaultValue = null;
            CParamDef pDef = null;

            var cat = builtInCategory;

            pDef = new CParamDef();
            pDef.paramId = (int)BuiltInParameter.HOST_OFFSET_PARAM;
            defaultValue = "";
            // Part class 307 gets a default of "4" and every other part class "20"; the value is
            // passed on as text.
            if (307 == m_partClassId)
            {
                defaultValue = "4";
            }
            else
            {
                defaultValue = "20";
            }

            // The binding stores the default as text in the fourth argument.
            pDef.categoryBindings.Add(new CCategoryBinding(cat, false, false, defaultValue, ""));

            m_builtInFamilyParams.Add(pDef);

        }

        /// <summary>
        /// Adds five geometry parameters for the 2D symbol, each bound to this family's built-in
        /// category.
        /// </summary>
        public override unsafe void addFamilyParams(CQbase* qb)
        {
            CFamilyParamDef fp = null;
            var cat = builtInCategory;

            fp = new CFamilyParamDef("ang2D", ParameterType.Angle, BuiltInParameterGroup.PG_GEOMETRY);
            fp.categoryBindings.Add(new CCategoryBinding(cat, true, false, "", "")); //instance parameter
            m_familyParams.Add(fp);

            fp = new CFamilyParamDef("W2D", ParameterType.Length, BuiltInParameterGroup.PG_GEOMETRY);
            // Width and both length parameters default to "10"; setRfaParams supplies the actual
            // W2D and L2D values.
            fp.categoryBindings.Add(new CCategoryBinding(cat, false, false, "10", "")); //type parameter, allow values from this parameter to export
            m_familyParams.Add(fp);

            fp = new CFamilyParamDef("L2D", ParameterType.Length, BuiltInParameterGroup.PG_GEOMETRY);
            fp.categoryBindings.Add(new CCategoryBinding(cat, false, false, "10", "")); //type parameter, allow values from this parameter to export
            m_familyParams.Add(fp);

            fp = new CFamilyParamDef("L2D_Min", ParameterType.Length, BuiltInParameterGroup.PG_GEOMETRY);
            fp.categoryBindings.Add(new CCategoryBinding(cat, false, false, "10", "")); //type parameter, allow values from this parameter to export
            m_familyParams.Add(fp);

            // This name contains blanks, unlike the connector parameter names built with suffixes.
            fp = new CFamilyParamDef("Use Minimum Symbol Size", ParameterType.YesNo, BuiltInParameterGroup.PG_GEOMETRY);
            fp.categoryBindings.Add(new CCategoryBinding(cat, true, false, "", "")); //instance parameter
            m_familyParams.Add(fp);

        }

        /// <summary>
        /// Lets corrupted-state exceptions from deleting native memory reach this method's
        /// exception handling under .NET Framework.
        /// </summary>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        protected override void Dispose(Boolean disposing)
        {

            // Both paths delete the native shape size; they differ only in the flag passed to the
            // base Dispose.
            if (disposing)
            {
                try
                {
                    cleanupManagedData();
                }
                finally
                {
                    // In finally so the base class is always disposed, even if the native delete
                    // throws.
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
        }

        private void cleanupManagedData()
        {
            cleanupUnmanagedData();
        }

        /// <summary>
        /// Deletes the shape size when the pointer is non-null. The field is not reset afterwards,
        /// so Dispose is meant to run once.
        /// </summary>
        private unsafe void cleanupUnmanagedData()
        {
            if (m_shapeSize != null)
            {
                delete(m_shapeSize);
            }

        }
    }

}
