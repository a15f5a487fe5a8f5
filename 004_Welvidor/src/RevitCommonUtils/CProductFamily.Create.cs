using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using Autodesk.Revit.DB;
using Welvidor.RevitQpdUtils.Attributes;

namespace Welvidor.RevitCommonUtils
{
    /**
    <summary>
    Product families from the product data: the factory by part class and the reading of the product data.
    Lengths in the rfa parameter strings are in millimetres.
    </summary>
    */
    unsafe public partial class CProductFamily
    {
        public CProductFamily()
        {
        }

        public CProductFamily(int partClassId, int rfaCategory, string productId, string rfaParams, string familyName,
            string symbolName, string twoDFilename, CMcSymbolModel* mcs2Dsymbol, short hostType)
        {
            setFamilyAttributes(partClassId, rfaCategory, productId, rfaParams, familyName, symbolName, twoDFilename, mcs2Dsymbol, hostType);
        }

        private void setFamilyAttributes(int partClassId, int rfaCategory, string productId, string rfaParams, string familyName,
            string symbolName, string twoDFilename, CMcSymbolModel* mcs2Dsymbol, short hostType)
        {
            m_partClassId = partClassId;
            m_rfaCategory = rfaCategory;
            m_productId = productId;
            m_rfaParams = rfaParams;
            m_familyName = familyName;
            m_symbolName = symbolName;
            m_twoDFilename = twoDFilename;
            m_mcs2Dsymbol = mcs2Dsymbol;
            m_hostType = hostType;
        }

        /// <summary>
        /// The product family of the part class (the class the dictionary names for it) for the product productId
        /// of qb. The family gets the name rfaName when one is given, else the one of the product data; its type
        /// (symbol) is named partNumber.
        /// </summary>
        public static CProductFamily createProductFamily(CQbase* qb, int partClassId, string productId, string rfaName, string partNumber)
        {
            CProductFamily productFamily = null;
            List<CRevFamilyConnector> rfaConnectors = null;
            string familyClass = null;
            string familyName = null;
            string rfaParams = null;
            string twoDFilename = null;
            CMcSymbolModel* mcs2Dsymbol = null;
            int rfaCategory = 0;
            short hostType = 0;
            double pipeSize = 0.0;
            double length = 0.0;
            double height = 0.0;

            if (QpdUtils.copyFamilyAttributes(qb, partClassId, productId) != true)
            {
                return (null);
            }

            familyClass = new string(CQbase.familyClassOf(qb, partClassId));
            rfaCategory = CQbase.rfaCategory(qb);
            rfaParams = new string(CQbase.rfaParams(qb));
            familyName = string.IsNullOrEmpty(rfaName) ? new string(CQbase.familyName(qb)) : rfaName;
            twoDFilename = new string(CQbase.twoDFilename(qb));
            hostType = CQbase.hostType(qb);
            pipeSize = qbValue(qb, "pipeSize");
            length = qbValue(qb, "length");
            height = qbValue(qb, "height");
            mcs2Dsymbol = CQbase.symbol2D(qb);
            rfaConnectors = qbConnectors(qb);

            switch (familyClass)
            {
                case "CAirTerminalFamily":
                    productFamily = new CAirTerminalFamily();
                    break;
                case "CDuctComponentFamily":
                    productFamily = new CDuctComponentFamily();
                    break;
                case "CFanFamily":
                    productFamily = new CFanFamily();
                    break;
                case "CStdAhuFamily":
                    productFamily = new CStdAhuFamily();
                    break;
                case "CPluginAhuFamily":
                    productFamily = new CPluginAhuFamily();
                    break;
                case "CElectricalFamily":
                    productFamily = new CElectricalFamily();
                    break;
                case "CCoolingBeamFamily":
                    productFamily = new CCoolingBeamFamily(partClassId, rfaCategory, productId, rfaParams, familyName, partNumber, twoDFilename,
                        mcs2Dsymbol, qbValue(qb, "heatingPipeSize") / 304.8, qbValue(qb, "coolingPipeSize") / 304.8,
                        CQbase.ductSize(qb), CQbase.airArrowSymbol(qb), rfaConnectors);
                    break;
                case "CFanCoilFamily":
                    productFamily = new CFanCoilFamily(partClassId, rfaCategory, productId, rfaParams, familyName, partNumber, twoDFilename,
                        mcs2Dsymbol, qbValue(qb, "heatingPipeSize") / 304.8, qbValue(qb, "coolingPipeSize") / 304.8, rfaConnectors);
                    break;
                case "CPipeDeviceFamily":
                    productFamily = new CPipeDeviceFamily(partClassId, rfaCategory, productId, rfaParams, familyName, partNumber, twoDFilename,
                        mcs2Dsymbol, qbValue(qb, "heatingPipeSize") / 304.8, qbValue(qb, "coolingPipeSize") / 304.8, rfaConnectors);
                    break;
                case "CRadiatorFamily":
                    productFamily = new CRadiatorFamily(partClassId, rfaCategory, productId, rfaParams, familyName, partNumber, twoDFilename,
                        mcs2Dsymbol, pipeSize, (short)length, (short)height, rfaConnectors, hostType, new string(CQbase.productCode(qb)));
                    break;
                case "CPumpFamily":
                    productFamily = new CPumpFamily(partClassId, rfaCategory, productId, rfaParams, familyName, partNumber, twoDFilename, mcs2Dsymbol);
                    break;
                case "CGasDeviceFamily":
                    productFamily = new CGasDeviceFamily(partClassId, rfaCategory, productId, rfaParams, familyName, partNumber, twoDFilename, mcs2Dsymbol, hostType);
                    break;
                case "CSewerPointFamily":
                    productFamily = new CSewerPointFamily(partClassId, rfaCategory, productId, rfaParams, familyName, partNumber, twoDFilename, mcs2Dsymbol);
                    break;
                case "CWaterPointFamily":
                    productFamily = new CWaterPointFamily(partClassId, rfaCategory, productId, rfaParams, familyName, partNumber, twoDFilename, mcs2Dsymbol);
                    break;
                case "COutdoorWellFamily":
                    productFamily = new COutdoorWellFamily(partClassId, rfaCategory, productId, rfaParams, familyName, partNumber, twoDFilename, mcs2Dsymbol);
                    break;
                case "CSprinklerFamily":
                    productFamily = new CSprinklerFamily(partClassId, rfaCategory, productId, rfaParams, familyName, partNumber, twoDFilename, mcs2Dsymbol);
                    break;
                case "CPipeComponentFamily":
                    productFamily = new CPipeComponentFamily(partClassId, rfaCategory, productId, rfaParams, familyName, partNumber, twoDFilename,
                        mcs2Dsymbol, pipeSize, CQbase.shapeSize(qb));
                    break;
                case "CManifoldFamily":
                    productFamily = new CManifoldFamily(partClassId, rfaCategory, productId, rfaParams, familyName, partNumber, twoDFilename,
                        mcs2Dsymbol, pipeSize, CQbase.shapeSize(qb));
                    break;
                case "CGasComponentFamily":
                    productFamily = new CGasComponentFamily(partClassId, rfaCategory, productId, rfaParams, familyName, partNumber, twoDFilename,
                        mcs2Dsymbol, pipeSize, CQbase.shapeSize(qb));
                    break;
                case "CSewerComponentFamily":
                    productFamily = new CSewerComponentFamily(partClassId, rfaCategory, productId, rfaParams, familyName, partNumber, twoDFilename,
                        mcs2Dsymbol, pipeSize, CQbase.shapeSize(qb));
                    break;
                default:
                    if (mcs2Dsymbol != null)
                    {
                        Module1.ebj(mcs2Dsymbol, 1u);
                    }
                    return (null);
            }

            if (productFamily.m_productId == null)
            {   // made by the default constructor
                productFamily.setFamilyAttributes(partClassId, rfaCategory, productId, rfaParams, familyName, partNumber, twoDFilename,
                    mcs2Dsymbol, hostType);
            }
            // the product's connectors the family class takes (given to the pipe device and radiator classes)
            productFamily.m_rfaConnectors.RemoveAll(c => productFamily.skipConnector(c.qmdTypeID));
            return (productFamily);
        }

        /// <summary>
        /// Reads the product's data from qb (the product selected): base part, then what the family class adds.
        /// </summary>
        public virtual bool init(CQbase* qb)
        {
            return (initQpdData(qb));
        }

        /// <summary>
        /// The product data the constructors do not take: family id, geometry type, host type, device type,
        /// versions and the static geometry model.
        /// </summary>
        protected virtual bool readProductQpdData(CQbase* qb)
        {
            m_familyId = new string(CQbase.familyId(qb));
            m_sizingMode = CQbase.sizingMode(qb);
            m_hostType = CQbase.hostType(qb);
            m_familyGeometryType = CQbase.familyGeometryType(qb);
            m_qbVersionId = new string(CQbase.qbVersionId(qb));
            m_deviceType = new string(CQbase.deviceType(qb));
            if (m_gmModel == null)
            {
                m_gmModel = CQbase.gmModel(qb);
            }
            m_initOk = true;
            return (true);
        }

        /// <summary>
        /// Stores the product data on the family type: the product data entity (family id, QPD bytes, 2D symbol
        /// file, what the family class adds) and the type's model (product id) and type mark (product code).
        /// </summary>
        public bool addMagiProductData(CQbase* qb, FamilySymbol symbol)
        {
            CMagiProductData magiData = null;
            List<byte> qpd = null;
            byte* data = null;
            int size = 0;
            Parameter param = null;

            magiData = new CMagiProductData(symbol);

            data = CQbase.qpdData(qb);
            size = CQbase.qpdSize(qb);
            qpd = new List<byte>(size);
            for (int i = 0; i < size; i++)
            {
                qpd.Add(data[i]);
            }

            magiData.productFamilyId = m_familyId;
            magiData.qpdHex = new CQbDataConverter(qpd).ToString();
            magiData.symbolFileName = m_twoDFilename;
            magiData.partTypeId = m_partClassId;
            setMagiProductData(ref magiData);

            param = symbol.get_Parameter(BuiltInParameter.ALL_MODEL_MODEL);
            if (param != null)
            {
                param.Set(m_productId);
            }
            param = symbol.get_Parameter(BuiltInParameter.ALL_MODEL_TYPE_MARK);
            if (param != null)
            {
                param.Set(new string(CQbase.productCode(qb)));
            }
            return (true);
        }

        /// <summary>
        /// Overrides variables of the parametric model: paramsString "NAME=value;..." (values in mm).
        /// </summary>
        public bool overrideQModelParams(CQbase* qb, string paramsString)
        {
            string[] nameValue = null;
            double value = 0.0;

            foreach (string item in paramsString.Split(';'))
            {
                if (item.Trim() == "")
                {
                    continue;
                }
                nameValue = item.Split('=');
                if (nameValue.Length != 2 || nameValue[0].Trim() == "")
                {
                    return (false);
                }
                value = StaticUtils.StringToDouble(nameValue[1].Trim());
                fixed (char* name = nameValue[0].Trim())
                {
                    CQbase.setQmodelParam(qb, name, value);
                }
            }
            return (true);
        }

        #region rfa params of the connectors

        /// <summary>
        /// Adds the size parameters of the duct connectors with type ids from..to: MC_R (round) or MC_B and MC_H
        /// (rectangular), numbered as the family's connectors are (no number when it has one); R, B and H stand
        /// for sizes the product data does not give.
        /// </summary>
        public string addMissingRfaParams(CQbase* qb, string rfaParamString, int from, int to, double R, double B, double H)
        {
            List<int> connectors = familyConnectors(qb);

            for (int i = 0; i < connectors.Count; i++)
            {
                CQpdConnector* c = CQbase.connector(qb, connectors[i]);
                string suffix = connectors.Count > 1 ? Convert.ToString(i + 1) : "";
                if (c->typeId < from || c->typeId > to)
                {
                    continue;
                }
                if (c->shape == 0)
                {
                    rfaParamString = addMissingRfaParams(rfaParamString, "MC_R" + suffix, mm(c->diameter > 0 ? c->diameter / 2 : R));
                }
                else
                {
                    rfaParamString = addMissingRfaParams(rfaParamString, "MC_B" + suffix, mm(c->width > 0 ? c->width : B));
                    rfaParamString = addMissingRfaParams(rfaParamString, "MC_H" + suffix, mm(c->height > 0 ? c->height : H));
                }
            }
            return (rfaParamString);
        }

        /// <summary>
        /// Adds the radius parameters MC_R of the pipe connectors with type ids from..to; r (mm) stands for a
        /// radius the product data does not give.
        /// </summary>
        public string addMissingRfaParams(CQbase* qb, string rfaParamString, int from, int to, double r)
        {
            List<int> connectors = familyConnectors(qb);

            for (int i = 0; i < connectors.Count; i++)
            {
                CQpdConnector* c = CQbase.connector(qb, connectors[i]);
                if (c->typeId >= from && c->typeId <= to)
                {
                    rfaParamString = addMissingRfaParams(rfaParamString, "MC_R" + (connectors.Count > 1 ? Convert.ToString(i + 1) : ""),
                        mm(c->diameter > 0 ? c->diameter / 2 : r));
                }
            }
            return (rfaParamString);
        }

        /// <summary>
        /// Size parameters of a device with duct and pipe connectors: duct ones from ductSize (else the
        /// connector's own), heating (3x1-3x3, 381-389) and cooling (341-349, 371-379, 391-399) pipe radii from
        /// the pipe sizes (in feet).
        /// </summary>
        public string addMissingRfaParams(CQbase* qb, string rfaParamString, CQpdDuctSize* ductSize, double heatingPipeSize, double coolingPipeSize)
        {
            List<int> connectors = familyConnectors(qb);

            for (int i = 0; i < connectors.Count; i++)
            {
                CQpdConnector* c = CQbase.connector(qb, connectors[i]);
                string suffix = connectors.Count > 1 ? Convert.ToString(i + 1) : "";
                if (c->typeId >= 201 && c->typeId <= 259)
                {
                    double d = ductSize != null ? ductSize->diameter : c->diameter;
                    double w = ductSize != null ? ductSize->width : c->width;
                    double h = ductSize != null ? ductSize->height : c->height;
                    if (d > 0)
                    {
                        rfaParamString = addMissingRfaParams(rfaParamString, "MC_R" + suffix, mm(d / 2));
                    }
                    else
                    {
                        rfaParamString = addMissingRfaParams(rfaParamString, "MC_B" + suffix, mm(w));
                        rfaParamString = addMissingRfaParams(rfaParamString, "MC_H" + suffix, mm(h));
                    }
                }
                else if (c->typeId >= 301 && c->typeId <= 399)
                {
                    bool cooling = (c->typeId >= 341 && c->typeId <= 349) || (c->typeId >= 371 && c->typeId <= 379) || (c->typeId >= 391 && c->typeId <= 399);
                    double size = (cooling ? coolingPipeSize : heatingPipeSize) * 304.8;
                    rfaParamString = addMissingRfaParams(rfaParamString, "MC_R" + suffix, mm(size > 0 ? size / 2 : c->diameter / 2));
                }
            }
            return (rfaParamString);
        }

        /// <summary>
        /// Adds the named values of the product data (mm) that the string does not have yet.
        /// </summary>
        public string addMissingRfaParams(CQbase* qb, string rfaParamString, List<string> paramNames)
        {
            foreach (string name in paramNames)
            {
                double value = 0.0;
                fixed (char* n = name)
                {
                    if (CQbase.value(qb, n, &value))
                    {
                        rfaParamString = addMissingRfaParams(rfaParamString, name, mm(value));
                    }
                }
            }
            return (rfaParamString);
        }

        /// <summary>
        /// Indexes of the product's connectors that this family keeps, in type id order.
        /// </summary>
        private List<int> familyConnectors(CQbase* qb)
        {
            List<int> connectors = new List<int>();
            int count = CQbase.connectorCount(qb);

            for (int i = 0; i < count; i++)
            {
                if (!skipConnector(CQbase.connector(qb, i)->typeId))
                {
                    connectors.Add(i);
                }
            }
            connectors.Sort((a, b) => CQbase.connector(qb, a)->typeId.CompareTo(CQbase.connector(qb, b)->typeId));
            return (connectors);
        }

        #endregion

        private static string mm(double value)
        {
            return (value.ToString("0.###", CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// A named value of the selected product (0 when it has none).
        /// </summary>
        protected static double qbValue(CQbase* qb, string name)
        {
            double value = 0.0;
            fixed (char* n = name)
            {
                CQbase.value(qb, n, &value);
            }
            return (value);
        }

        /// <summary>
        /// A named text of the selected product ("" when it has none).
        /// </summary>
        protected static string qbText(CQbase* qb, string name)
        {
            char* text = null;
            fixed (char* n = name)
            {
                text = CQbase.text(qb, n);
            }
            return (text == null ? "" : new string(text));
        }

        /// <summary>
        /// The product's connectors as family connectors: place and direction in feet, pipe size in feet.
        /// </summary>
        private static List<CRevFamilyConnector> qbConnectors(CQbase* qb)
        {
            List<CRevFamilyConnector> connectors = new List<CRevFamilyConnector>();
            int count = CQbase.connectorCount(qb);

            for (int i = 0; i < count; i++)
            {
                CQpdConnector* c = CQbase.connector(qb, i);
                CRevFamilyConnector rfaConnector = new CRevFamilyConnector();
                rfaConnector.qmdTypeID = c->typeId;
                rfaConnector.origin = new XYZ(c->position[0] / 304.8, c->position[1] / 304.8, c->position[2] / 304.8);
                rfaConnector.direction = new XYZ(c->direction[0], c->direction[1], c->direction[2]);
                rfaConnector.qmdNormal = new XYZ(c->normal[0], c->normal[1], c->normal[2]);
                rfaConnector.pipeSize = c->diameter / 304.8;
                rfaConnector.rotation = 0.0;
                connectors.Add(rfaConnector);
            }
            connectors.Sort(CRevFamilyConnector.sortByTypeId);
            return (connectors);
        }
    }
}
