/*
 * Describes an air terminal product family for Revit family generation. It takes a duct size and
 * an air-arrow symbol model from the native product data, sets up duct connectors whose type IDs
 * lie in 201–259, and adds one built-in family parameter. Both pointers stay null until
 * readProductQpdData has run, so airArrowSymbol and setMagiProductData yield nothing before that
 * call. setConnectorParams reads the parameter string in m_rfaParams, which setRfaParams fills
 * from the native data only while it is still empty. Both native objects are released through
 * Dispose, on both the explicit path and the finalizer path.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using System;
using System.Windows;
using Welvidor.RevitAPI.Categories;
using Welvidor.RevitAPI.Common;
using WelvidorRevitAPI151;

namespace Welvidor.RevitCommonUtils
{
    /// <summary>
    /// Air terminal product family.
    /// </summary>
    public class CAirTerminalFamily : CProductFamily
    {
        /// <summary>
        /// QMD duct size object.
        /// </summary>
        unsafe private CQpdDuctSize* m_ductSize;

        /// <summary>
        /// Pointer to the airArrow symbol model.
        /// </summary>
        unsafe private CMcSymbolModel* m_airArrowSymbol;

        /// <summary>
        /// Called on the explicit Dispose path. The class holds no managed members of its own, so
        /// this only forwards to the native release.
        /// </summary>
        unsafe private void freeManagedObjects()
        {
            freeUnmanagedObjects();
        }

        /// <summary>
        /// Releases the two native objects this family holds, each only when its pointer is
        /// non-null. The duct size goes through the native delete, and the arrow symbol through
        /// destroySymbolModel with the argument 1u.
        /// </summary>
        unsafe private void freeUnmanagedObjects()
        {
            if (m_ductSize != null) NativeModule.delete(m_ductSize);
            if (m_airArrowSymbol != null) NativeModule.destroySymbolModel(m_airArrowSymbol, 1u);
        }

        /// <summary>
        /// Null until readProductQpdData has run and the native data has supplied a size.
        /// </summary>
        unsafe public CQpdDuctSize* ductSize { get { return m_ductSize; } }

        /// <summary>
        /// Overrides the base so that this family always reports false.
        /// </summary>
        override public bool hexDataForAllSizes 
        { 
            get 
            { 
                return false; 
            } 
        }

        /// <summary>
        /// Null until readProductQpdData has run; setMagiProductData reads it.
        /// </summary>
        unsafe public CMcSymbolModel* airArrowSymbol { get { return m_airArrowSymbol; } }

        /// <summary>
        /// Runs the base reader first and returns false if it fails, leaving both pointers
        /// untouched. Each pointer is fetched only while it is still null, so a second call keeps
        /// the objects from the first call rather than replacing them.
        /// </summary>
        unsafe override protected bool readProductQpdData(CQbase* qb)
        {
            if (!base.readProductQpdData(qb)) return false;
            if (m_ductSize == null) m_ductSize = CQbase.ductSize(qb);
            if (m_airArrowSymbol == null) m_airArrowSymbol = CQbase.airArrowSymbol(qb);
            return true;
        }

        unsafe override public void setRfaParams(CQbase* qb)
        {
            // Only an empty parameter string is filled, and a non-empty one is kept as it is.
            // addMissingRfaParams receives the same 201–259 connector range that
            // setConnectorParams and skipConnector use, plus three arguments of 100.
            if (m_rfaParams == ("")) m_rfaParams = addMissingRfaParams(qb, m_rfaParams, 201, 259, 100, 100, 100);
        }

        override public void setConnectorParams(Autodesk.Revit.DB.Document doc)
        {
            CRevFamilyConnector rfaConnector = null;
            string description = null;
            int i;
            // The suffix counter starts at 1 when there are several connectors, so parameter names
            // become MC_R1, MC_R2 and so on. With a single connector it starts at 0 and names
            // carry no suffix. For example, three connectors give the suffixes "1", "2" and "3".
            if (m_rfaConnectors.Count > 1) i = 1; else i = 0;

            // Duct connectors (types 201–259) are counted first, because the flow parameter chosen
            // below depends on how many there are.
            int nrOfPossibleLoops = 0;
            m_rfaConnectors.ForEach(delegate(CRevFamilyConnector e)
            {
                if (e.qmdTypeID >= 201 && e.qmdTypeID <= 259) nrOfPossibleLoops++;
            });

            m_rfaConnectors.ForEach(delegate(CRevFamilyConnector e)
            {
                rfaConnector = e;

                // The suffix follows the connector's position in the whole list, not only among
                // duct connectors, because i grows for every element.
                if (i == 0) description = "";
                else description = Convert.ToString(i);

                // Connectors outside 201–259 get no settings here, but they still advance the
                // suffix counter.
                if (rfaConnector.qmdTypeID >= 201 && rfaConnector.qmdTypeID <= 259)
                {
                    rfaConnector.creationMethod = CConnectorCreationMethod.ShouldNotBeUsed;
                    rfaConnector.mepDiscipline = CMepDiscipline.Mechanical;
                    rfaConnector.connectorParamsAdd(BuiltInParameter.RBS_DUCT_FLOW_CONFIGURATION_PARAM, new CRevParamValue(1));

                    // The part class picks the system type and the flow direction value. Classes
                    // 201 and 207 are supply air with directions 1 and 2, 202 is return air with
                    // 2, and 208 is exhaust air with 1. Any other class leaves both unset.
                    if (m_partClassId == 201)
                    {
                        rfaConnector.dSystemType = Autodesk.Revit.DB.Mechanical.DuctSystemType.SupplyAir;
                        rfaConnector.connectorParamsAdd(BuiltInParameter.RBS_DUCT_FLOW_DIRECTION_PARAM, new CRevParamValue(1));
                    }
                    else if (m_partClassId == 207)
                    {
                        rfaConnector.dSystemType = Autodesk.Revit.DB.Mechanical.DuctSystemType.SupplyAir;
                        rfaConnector.connectorParamsAdd(BuiltInParameter.RBS_DUCT_FLOW_DIRECTION_PARAM, new CRevParamValue(2));
                    }
                    else if (m_partClassId == 202)
                    {
                        rfaConnector.dSystemType = Autodesk.Revit.DB.Mechanical.DuctSystemType.ReturnAir;
                        rfaConnector.connectorParamsAdd(BuiltInParameter.RBS_DUCT_FLOW_DIRECTION_PARAM, new CRevParamValue(2));
                    }
                    else if (m_partClassId == 208)
                    {
                        rfaConnector.dSystemType = Autodesk.Revit.DB.Mechanical.DuctSystemType.ExhaustAir;
                        rfaConnector.connectorParamsAdd(BuiltInParameter.RBS_DUCT_FLOW_DIRECTION_PARAM, new CRevParamValue(1));
                    }

                    // The connector profile follows which size names occur in m_rfaParams: a
                    // radius name gives profile 0 and a width name gives profile 1. The test is a
                    // plain substring search over the whole string. When both names are present,
                    // both profile values are added, radius first.
                    if (m_rfaParams.Contains("MC_R" + description))
                    {
                        rfaConnector.connectorParamsAdd(BuiltInParameter.CONNECTOR_PROFILE_TYPE, new CRevParamValue(0));
                        // Only non-parametric families bind the connector radius to the family
                        // parameter by name.
                        if (!isParametric) rfaConnector.connectorParamsAdd(BuiltInParameter.CONNECTOR_RADIUS, "MC_R" + description, ParameterType.HVACDuctSize, BuiltInParameterGroup.PG_ELECTRICAL, false);
                    }
                    if (m_rfaParams.Contains("MC_B" + description))
                    {
                        rfaConnector.connectorParamsAdd(BuiltInParameter.CONNECTOR_PROFILE_TYPE, new CRevParamValue(1));
                        // Width and height are bound together. Only the MC_B name is tested, and
                        // the MC_H name with the same suffix is bound whenever MC_B is present.
                        if (!isParametric)
                        {
                            rfaConnector.connectorParamsAdd(BuiltInParameter.CONNECTOR_WIDTH, "MC_B" + description, ParameterType.HVACDuctSize, BuiltInParameterGroup.PG_ELECTRICAL, false);
                            rfaConnector.connectorParamsAdd(BuiltInParameter.CONNECTOR_HEIGHT, "MC_H" + description, ParameterType.HVACDuctSize, BuiltInParameterGroup.PG_ELECTRICAL, false);
                        }
                    }

                    // A single duct connector binds airflow to "Flow". With several, each binds to
                    // "Flow_Per_Connector", so two duct connectors both get the per-connector
                    // name. With none, no flow parameter is bound.
                    if (nrOfPossibleLoops == 1)
                    {
                        rfaConnector.connectorParamsAdd(BuiltInParameter.RBS_ELEM_AIR_FLOW_PARAM, "Flow", ParameterType.HVACAirflow, BuiltInParameterGroup.PG_MECHANICAL_AIRFLOW, true);
                    }

                    else if (nrOfPossibleLoops > 1)
                    {
                        rfaConnector.connectorParamsAdd(BuiltInParameter.RBS_ELEM_AIR_FLOW_PARAM, "Flow_Per_Connector", ParameterType.HVACAirflow, BuiltInParameterGroup.PG_MECHANICAL_AIRFLOW, true);
                    }

                    // Five holder position and direction parameters map to family parameters
                    // carrying the connector suffix, for example concLocR2 for the second of
                    // several connectors.
                    rfaConnector.holderParamsAdd("concLocR", "concLocR" + description, ParameterType.Length, BuiltInParameterGroup.PG_GEOMETRY, false);
                    rfaConnector.holderParamsAdd("concLocTheta", "concLocTheta" + description, ParameterType.Angle, BuiltInParameterGroup.PG_GEOMETRY, false);
                    rfaConnector.holderParamsAdd("concLocPhi", "concLocPhi" + description, ParameterType.Angle, BuiltInParameterGroup.PG_GEOMETRY, false);
                    rfaConnector.holderParamsAdd("concDirTheta", "concDirTheta" + description, ParameterType.Angle, BuiltInParameterGroup.PG_GEOMETRY, false);
                    rfaConnector.holderParamsAdd("concDirPhi", "concDirPhi" + description, ParameterType.Angle, BuiltInParameterGroup.PG_GEOMETRY, false);

                    // Every duct connector uses the same holder family and symbol name.
                    rfaConnector.holderFamilyName = "XYZconnectorHolder";
                    rfaConnector.holderSymbolName = "XYZconnectorHolder";
                }

                i = i + 1;
            });
        }

        /// <summary>
        /// Returns true for any type outside 201–259, the range setConnectorParams configures. For
        /// example, 200 and 260 are skipped, while 201 and 259 are kept.
        /// </summary>
        override public bool skipConnector(int qmdConnectorTypeId)
        {
            if (qmdConnectorTypeId < 201 || qmdConnectorTypeId > 259) return true; else return false;
        }

        /// <summary>
        /// Adds one built-in parameter definition with a fixed id, bound to this family's built-in
        /// category with the default value "1".
        /// </summary>
        override public void setBuiltInFamilyParams()
        {
            CParamDef builtInPar = null;

            BuiltInCategory builtInCat = builtInCategory;
            builtInPar = new CParamDef();
            builtInPar.paramId = -1114399;
            builtInPar.categoryBindings.Add(new CCategoryBinding(builtInCat, true, false, "1", ""));
            m_builtInFamilyParams.Add(builtInPar);
        }

        /// <summary>
        /// Sets the data of the magiData struct.
        /// </summary>
        /// <param name="magiData"></param>
        unsafe override protected void setMagiProductData(ref CMagiProductData magiData)
        {
            // Without an arrow symbol the struct is left unchanged. Otherwise the symbol's id
            // characters become a new managed string, read up to the first null character.
            if (m_airArrowSymbol != null) magiData.additionalSymbolId = new string(m_airArrowSymbol->symbolId);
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
            // The explicit path frees native objects through freeManagedObjects, while the
            // finalizer path calls freeUnmanagedObjects directly. On both paths base.Dispose runs
            // in finally, so the base is released even if freeing throws.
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
                try
                {
                    freeUnmanagedObjects();
                }
                finally
                {
                    base.Dispose(false);
                }
            }
        }
    }
}
