/*
 * Reads and writes a product's properties for a Revit element type, family symbol or family. Each
 * value comes either from named element parameters or from extensible storage through
 * CMagiElementData. Storage is used once the host holds a valid entity under the schema; until
 * then the data counts as legacy and every property is read from parameters, while PartTypeId is
 * always parameter based. readValue caches each string result in m_dataCache, and the byte payload
 * is cached separately in m_qData. The first write of a storage-based property while data is
 * legacy converts everything into a new entity. commitOnChange decides whether each write opens
 * its own transaction or relies on one the caller has open.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Autodesk.Revit.DB;
using Welvidor.RevitAPI.Element;

namespace Welvidor.RevitCommonUtils
{
    /// <summary>
    /// Collection class for storing MagiCAD product information to Revit project.
    /// </summary>
    public partial class CMagiProductData
    {
        /// <summary>
        /// When true, each write starts and commits its own transaction. When false, writes assume
        /// the caller already has one open on the document.
        /// </summary>
        private bool m_commitOnChange;
        /// <summary>
        /// Host element for ElementType and Family hosts; the FamilySymbol constructor leaves it
        /// null.
        /// </summary>
        private Element m_elem;
        /// <summary>
        /// Symbol whose parameters are read and written for FamilySymbol and Family hosts; null for
        /// ElementType hosts.
        /// </summary>
        private FamilySymbol m_fSymbol;
        /// <summary>
        /// Storage wrapper over the host: the family for Family hosts, otherwise the type or symbol
        /// itself.
        /// </summary>
        private CMagiElementData m_extsData;
        private ProductDataHostType m_hostType;
        /// <summary>
        /// Per-property text cache filled by readValue and by successful setValue calls; only reset
        /// clears it.
        /// </summary>
        private readonly Dictionary<MagiProductProperty, object> m_dataCache;
        /// <summary>
        /// Payload cache that readQData loads on first use.
        /// </summary>
        private CQbDataConverter m_qData;

        /// <summary>
        /// Constructor for constructing container from ElementType
        /// </summary>
        /// <param name="eType">Element type related to product</param>
        public CMagiProductData(ElementType eType)
        {
            m_elem = eType;
            m_dataCache = new Dictionary<MagiProductProperty, object>();

            if (m_elem == null)
            {
                throw new ArgumentNullException("eType");
            }

            if (!m_elem.IsValidObject)
            {
                throw new InvalidOperationException("Element type is not a valid.");
            }

            // FamilySymbol derives from ElementType, so a symbol could reach this overload. It is
            // refused because the FamilySymbol overload sets a different host type and parameter
            // source.
            if (typeof(FamilySymbol).IsAssignableFrom(eType.GetType()))
            {
                throw new ArgumentException("Invalid constructor overload for FamilySymbol.","eType");
            }

            commitOnChange = false;
            m_extsData = new CMagiElementData(m_elem);
            m_hostType = ProductDataHostType.ElementType;
        }

        /// <summary>
        /// Constructor for constructing container from FamilySymbol
        /// </summary>
        /// <param name="fs">FamilySymbol related to product</param>
        public CMagiProductData(FamilySymbol fs)
        {
            m_fSymbol = fs;

            m_dataCache = new Dictionary<MagiProductProperty, object>();

            if (m_fSymbol == null)
            {
                throw new ArgumentNullException("fs");
            }

            if (!m_fSymbol.IsValidObject)
            {
                throw new InvalidOperationException("Family symbol is not a valid element.");
            }

            commitOnChange = false;
            // Both storage and parameters live on the symbol itself for this host type.
            m_extsData = new CMagiElementData(m_fSymbol);
            m_hostType = ProductDataHostType.FamilySymbol;
        }

        /// <summary>
        /// Constructor for constructing container from Family
        /// </summary>
        /// <param name="fam">Family related to product</param>
        public CMagiProductData(Family fam)
        {
            m_elem = fam;

            m_dataCache = new Dictionary<MagiProductProperty, object>();

            if (m_elem == null)
            {
                throw new ArgumentNullException("elem");
            }

            if (!m_elem.IsValidObject)
            {
                throw new InvalidOperationException("Element is not a valid.");
            }

            commitOnChange = false;
            // Storage is on the family, while parameters are read from the symbol that
            // LookupSymbol returns below.
            m_extsData = new CMagiElementData(m_elem);

            // A family with no symbols has no element to read parameters from, so it is refused.
            if (!fam.HasSymbols())
            {
                throw new InvalidOperationException("Family without symbols");
            }

            FamilySymbol fs = fam.LookupSymbol();
            m_fSymbol = fs;

            m_hostType = ProductDataHostType.Family;
        }

        /// <summary>
        /// Additional symbol ID accessor
        /// </summary>
        public string additionalSymbolId
        {
            get
            {
                string val = readValue(MagiProductProperty.AdditionalSymbolId);
				return val;
            }
            set
            {
                setValue(MagiProductProperty.AdditionalSymbolId, value);
            }
        }


        /// <summary>
        /// Data flags accessor
        /// </summary>
        public int flags
        {
            get
            {
                string val = null;

                // readValue returns text whatever the source. TryParse leaves 0 on empty or
                // non-numeric text, so a missing parameter reads as 0.
                val = readValue(MagiProductProperty.Flags);
                int retVal = 0;
                Int32.TryParse(val, out retVal);

                return retVal;
            }
            set
            {
                setValue(MagiProductProperty.Flags, value);
            }
        }

        /// <summary>
        /// Part type id accessor
        /// </summary>
        public int partTypeId
        {
            get
            {
                string val = null;

                // PartTypeId always comes from the "magiPartTypeId" parameter, even after
                // conversion to storage.
                val = readValue(MagiProductProperty.PartTypeId);
                int retVal = 0;
                Int32.TryParse(val, out retVal);

                return retVal;
            }
            set
            {
                setValue(MagiProductProperty.PartTypeId, value);
            }
        }

        /// <summary>
        /// Product family ID accessor
        /// </summary>
        public string productFamilyId
        {
            get
            {
                string val = readValue(MagiProductProperty.ProductFamilyId);

                return val;
            }
            set
            {
                setValue(MagiProductProperty.ProductFamilyId, value);
            }
        }

        /// <summary>
        /// Qpd hex string accessor
        /// </summary>
        public string qpdHex
        {
            get
            {
                readQData();

                // Returns empty text rather than null when there is no payload.
                return (m_qData != null) ? m_qData.ToString() : string.Empty;
            }
            set
            {
                setValue(MagiProductProperty.Qpd, value);
            }
        }

        /// <summary>
        /// Qpd data accessor
        /// </summary>
        public CQbDataConverter qpdData
        {
            get
            {
                readQData();

                // May be null when neither parameters nor storage hold a payload.
                return m_qData;
            }
        }

        /// <summary>
        /// 2d symbol filename accessor
        /// </summary>
        public string symbolFileName
        {
            get
            {
                string val = readValue(MagiProductProperty.SymbolFile);

                return val;
            }
            set
            {
                setValue(MagiProductProperty.SymbolFile, value);
            }
        }

        /// <summary>
        /// 2d symbol ID accessor
        /// </summary>
        public string symbolId
        {
            get
            {
                string val = readValue(MagiProductProperty.SymbolId);

                return val;
            }
            set
            {
                setValue(MagiProductProperty.SymbolId, value);
            }
        }

        /// <summary>
        /// XML data accessor
        /// </summary>
        public string XML
        {
            get
            {
                string val = readValue(MagiProductProperty.XML);

                return val;
            }
            set
            {
                setValue(MagiProductProperty.XML, value);
            }
        }

        /// <summary>
        /// Forces data in container to be saved after each value has been set
        /// </summary>
        public bool commitOnChange
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return m_commitOnChange;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                m_commitOnChange = value;
            }
        }

        /// <summary>
        /// Some limits in reading and writing products might be needed to operate
        /// correctly when data is stored in old format.
        /// </summary>
        public bool dataInLegacyFormat
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                // isEmpty is true whenever the host has no valid entity, so an element that never
                // held any product data also counts as legacy and is read from parameters.
                return m_extsData.isEmpty;
            }
        }

        /// <summary>
        /// Family related to selected product or null.
        /// </summary>
        public Family family
        {
            get
            {
                // Family hosts keep the family in m_elem and symbol hosts go through their symbol;
                // ElementType hosts have no symbol and get null.
                if (m_hostType == ProductDataHostType.Family)
                {
                    return (Family)m_elem;
                }
                if (m_fSymbol != null)
                {
                    return m_fSymbol.Family;
                }
                return null;
            }
        }

        /// <summary>
        /// Indicated the kind of datahost used in magi product data. It can be on level of family, element type
        /// or family symbol
        /// </summary>
        public ProductDataHostType hostType { get { return m_hostType; } }

        /// <summary>
        /// Product data can be stored into revit project in parameter fields or in entity
        /// storage (document extensible storage). Former format should be converted from
        /// latter is old data is loaded from project stored earlier.
        /// </summary>
        public void convertFromLegacyFormat()
        {
            // Data already in storage is left alone, so repeated calls do nothing.
            if (!dataInLegacyFormat)
            {
                return;
            }

            //------------
            // Get values
            //------------
            string param_symbolFlag = additionalSymbolId;
            // Every value is read through the getters while the data still counts as legacy, so it
            // comes from parameters. This must happen before reset and initBlank, after which the
            // getters would read the new empty entity. PartTypeId is not copied because it stays
            // on its parameter.
            int param_flags = flags;
            string param_familyId = productFamilyId;
            string param_qpd = qpdHex;
            string param_2dSymbol = symbolFileName;
            string param_2dSymbolId = symbolId;
            string param_XML = XML;

            //-------------
            //save to entity
            //-------------
            reset();

            // The blank entity makes dataInLegacyFormat false before the setters below run.
            // Without it, each setter would call back into this method.
            m_extsData.initBlank();

            //write the old values
            additionalSymbolId = param_symbolFlag;
            // Each setter writes into the new entity and saves it; the qpd hex text is turned back
            // into bytes on the way.
            flags = param_flags;
            productFamilyId = param_familyId;
            qpdHex = param_qpd;
            symbolFileName = param_2dSymbol;
            symbolId = param_2dSymbolId;
            XML = param_XML;

            // For a family host the values were read from a symbol's parameters. The matching
            // parameters are then cleared on every symbol of the family, except PartTypeId.
            if (hostType == ProductDataHostType.Family)
            {
                IEnumerable<FamilySymbol> symbols;
                symbols = family.Symbols();
                foreach (FamilySymbol fs in symbols)
                {//reset also parameters
                    resetParameters(fs);
                }
            }
        }

        /// <summary>
        /// Clears data from container and database.
        /// Use with caution!
        /// </summary>
        public void reset()
        {
            if (m_qData != null)
            {
                if (m_extsData.isEmpty)
                {//if was only in container remove first
                    IDisposable qpdDispose = m_qData as IDisposable;
                    if (qpdDispose != null)
                    {
                        qpdDispose.Dispose();
                    }
                }
                m_qData = null;
            }

            // Only the cached entity is dropped here, so the next access reloads it from the
            // element; the element's stored entity is not removed by this call.
            if (m_extsData != null && !m_extsData.isEmpty)
            {
                m_extsData.reset();
            }

            // With the cache empty, every later read goes back to parameters or storage.
            m_dataCache.Clear();
        }

        /// <summary>
        /// Provides human readable string
        /// </summary>
        /// <returns>Internal state as string</returns>
        public override string ToString()
        {
            StringBuilder ret = new StringBuilder();

            ret.Append("Data in legacy format: ");
            ret.AppendLine(dataInLegacyFormat ? "Yes" : "No");

            ret.Append("Additional symbol: ");
            ret.AppendLine(additionalSymbolId);

            ret.Append("Flags: ");
            ret.AppendLine(flags.ToString());

            ret.Append("Part type: ");
            ret.AppendLine(partTypeId.ToString());

            ret.Append("Family id: ");
            ret.AppendLine(productFamilyId);

            ret.Append("Hex: ");
            // The qpd hex and the XML are cut to their first 20 characters plus "..."; only XML is
            // checked for null before its length is read.
            if (qpdHex.Length > 20)
            {
                ret.AppendLine(qpdHex.Substring(0, 20) + "...");
            }
            else
            {
                ret.AppendLine(qpdHex);
            }

            ret.Append("2d Symbol file: ");
            ret.AppendLine(symbolFileName);

            ret.Append("Symbol id: ");
            ret.AppendLine(symbolId);

            ret.Append("XML: ");
            if (XML != null && XML.Length > 20)
            {
                ret.AppendLine(XML.Substring(0, 20) + "...");
            }
            else
            {
                ret.AppendLine(XML);
            }

            return ret.ToString();
        }

        /// <summary>
        /// Each item in MagiProductProperty is either parameter or datach based. This resolves
        /// correct parameter for item.
        /// </summary>
        /// <param name="prop">Product property</param>
        /// <returns>Parameter name associated to asked property</returns>
        private static string parameterByProperty(MagiProductProperty prop)
        {
            // These names serve legacy reads, PartTypeId at all times, and the clearing done by
            // resetParameters.
            switch (prop)
            {
                case MagiProductProperty.AdditionalSymbolId:
                    return "magi_additionalSymbolId";

                case MagiProductProperty.Flags:
                    return "magiFlags";

				case MagiProductProperty.PartTypeId:
					return "magiPartTypeId";

                case MagiProductProperty.ProductFamilyId:
                    return "magiProductFamilyId";

                case MagiProductProperty.Qpd:
                    return "magiQPD";

                case MagiProductProperty.SymbolFile:
                    return "magi2DFilename";

                case MagiProductProperty.SymbolId:
                    return "magi_symbolId";

                case MagiProductProperty.XML:
                    return "magiXML";

				default:
                    throw new ArgumentException("Unknown property identifier");
            }
        }

        /// <summary>
        /// Some item in MagiProductProperty are entity field based. This resolves
        /// correct field for item.
        /// </summary>
        /// <param name="prop">Product property</param>
        /// <returns>Parameter name associated to asked property</returns>
        private static ElementDataField extFieldByProperty(MagiProductProperty prop)
        {
            // PartTypeId has no storage field and falls to the default throw, which is why
            // isPropertyParameterBased must keep it parameter based.
            switch (prop)
            {
                case MagiProductProperty.AdditionalSymbolId:
                    return ElementDataField.additionalSymbolId;

                case MagiProductProperty.Flags:
                    return ElementDataField.flags;

                case MagiProductProperty.ProductFamilyId:
                    return ElementDataField.family;

                case MagiProductProperty.Qpd:
                    return ElementDataField.qbd;

                case MagiProductProperty.SymbolFile:
                    return ElementDataField.symbolFileName;

                case MagiProductProperty.SymbolId:
                    return ElementDataField.symbolId;

                case MagiProductProperty.XML:
                    return ElementDataField.XML;

                default:
                    throw new ArgumentException("Unknown property identifier");
            }
        }

        /// <summary>
        /// Looks up parameter by name and checks its storage type.
        /// </summary>
        /// <exception cref="System.InvalidOperationException">If parameter with name of another type is found.</exception>
        private Parameter getParameter(Element e, string paramName, StorageType type)
        {
            Parameter param = null;
            if (string.IsNullOrEmpty(paramName))
            {
                throw new ArgumentException("Parameter name null or empty", "paramName");
            }
            // A missing parameter gives null, which the setters report as false. A parameter with
            // the wrong storage type throws instead, for example an integer write to a parameter
            // stored as text.
            param = e.LookupParameter(paramName);
            if (param != null)
            {
                if (param.StorageType != type)
                {
                    throw new InvalidOperationException("Invalid storage type in asked parameter.");
                }
            }
            return param;
        }

        private Element getParameterSourceElement()
        {
            Element retVal = null;
            retVal = m_elem;

            // Family and FamilySymbol hosts read parameters from m_fSymbol; only ElementType hosts
            // use m_elem.
            if (m_hostType != ProductDataHostType.ElementType)
            {
                retVal = m_fSymbol;
            }

            return retVal;
        }

        private string readValue(MagiProductProperty prop)
        {
            string retVal = null;

            // Only the key's presence is checked, so a cached empty or null value is returned
            // without another lookup; null stays null through ?.
            if (m_dataCache.ContainsKey(prop))
            {
                return m_dataCache[prop]?.ToString();
            }

            // In legacy format every property comes from parameters; otherwise only PartTypeId
            // does.
            if (isPropertyParameterBased(prop) || dataInLegacyFormat)
            {
                retVal = readParameterValue(getParameterSourceElement(), parameterByProperty(prop));
            }
            else
            {
                retVal = readExtStorageValue(prop);
            }

			// Results are cached whatever their source, so a later change of format is not seen
			// until reset clears the cache.
			m_dataCache[prop] = retVal;
			return retVal;
        }

        private string readParameterValue(Element e, string paramName)
        {
            Parameter param = null;
            string retVal = null;

            if (string.IsNullOrEmpty(paramName))
            {
                throw new ArgumentException("Parameter name null or empty", "paramName");
            }

            param = e.LookupParameter(paramName);

            if (param == null)
            {
                // A missing parameter reads as empty text rather than an error.
                return string.Empty;
            }

            if (param.StorageType == StorageType.String)
            {
                retVal = param.AsString();
            }
            else if (param.StorageType == StorageType.Integer)
            {
                retVal = param.AsInteger().ToString();
            }
            else if (param.StorageType == StorageType.Double)
            {
                // Double values are formatted with the current culture. ElementId and other
                // storage types fall through and give empty text.
                retVal = param.AsDouble().ToString();
            }

            if (retVal == null)
            {
                retVal = string.Empty;
            }

            return retVal;
        }

        private string readExtStorageValue(MagiProductProperty prop)
        {
            ElementDataField field = extFieldByProperty(prop);
            return m_extsData.valueStr(field);
        }

        private void readQData()
        {
            string qpdStr = null;

            if (m_qData != null)
            { // already initialized
                return;
            }
            // In legacy format the payload is parsed from the hex parameter text, or gathered by
            // collectFamilyQData for family hosts. Empty text leaves m_qData null.
            if (dataInLegacyFormat)
            {
                if (m_hostType == ProductDataHostType.Family)
                {//should be loaded from family symbols
                    collectFamilyQData();
                }
                else
                {
                    qpdStr = readValue(MagiProductProperty.Qpd);
                    if (!string.IsNullOrEmpty(qpdStr))
                    {
                        // Odd-length text makes the converter throw; "0A1F" gives two bytes.
                        m_qData = new CQbDataConverter(qpdStr);
                    }
                }
            }
            else
            {
                // Storage data is read as bytes directly, with no hex text in between.
                m_qData = m_extsData.qbData;
            }
        }

        [return: MarshalAs(UnmanagedType.U1)]
        private bool resetParameters(FamilySymbol fs)
        {
            bool retVal;

            Parameter param;
            using (Transaction trans = new Transaction(fs.Document, "Reset MC element parameter data"))
            {
                // The transaction starts only with commitOnChange; otherwise the changes join a
                // transaction the caller must have open.
                if (commitOnChange)
                {
                    trans.Start();
                }

                retVal = true;
                param = null;

                foreach (MagiProductProperty prop in Enum.GetValues(typeof(MagiProductProperty)))
                {
                    // PartTypeId is skipped so it survives conversion, since it never moves into
                    // storage.
                    if (prop == MagiProductProperty.PartTypeId)
                    {
                        continue;
                    }

                    param = fs.LookupParameter(parameterByProperty(prop));
                    if (param != null)
                    {
                        if (param.StorageType == StorageType.String)
                        {
                            // The single & still evaluates each Set after an earlier one fails, so
                            // every parameter is attempted. ElementId parameters get
                            // InvalidElementId, and other non-text ones get 0.
                            retVal = retVal & param.Set(string.Empty);
                        }
                        else if (param.StorageType == StorageType.ElementId)
                        {
                            retVal = retVal & param.Set(ElementId.InvalidElementId);
                        }
                        else
                        {
                            retVal = retVal & param.Set(0);
                        }
                    }
                }

                // With commitOnChange, one failed Set rolls back the whole batch. Without it,
                // nothing is committed or rolled back here.
                if (retVal && commitOnChange)
                {
                    trans.Commit();
                }
                else if (commitOnChange)
                {
                    trans.RollBack();
                }

                return retVal;
            }
        }

        [return: MarshalAs(UnmanagedType.U1)]
        private bool saveChanges()
        {
            // Both paths return true. Without commitOnChange, save needs the caller's open
            // transaction.
            if (commitOnChange)
            {
                m_extsData.saveAndCommit();
            }
            else
            {
                m_extsData.save();
            }

            return true;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        private bool setValue(MagiProductProperty prop, Int32 val)
        {
            bool retVal;

            // Parameter-based properties never trigger conversion. A storage write first converts
            // legacy data, which for a family host also clears the symbol parameters.
            if (isPropertyParameterBased(prop))
            {
                retVal = setParameterValue(getParameterSourceElement(), parameterByProperty(prop), val);
            }
            else
            {
                if (dataInLegacyFormat)
                {
                    convertFromLegacyFormat();
                }
                retVal = setExtStorageValue(prop, val);
            }

            if (retVal)
            {
                // The cache gets the decimal text only after a successful write, matching what
                // readValue would return from storage.
                m_dataCache[prop] = val.ToString();
            }

            return retVal;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        private bool setValue(MagiProductProperty prop, string val)
        {
            bool retVal;

            if (isPropertyParameterBased(prop))
            {
                retVal = setParameterValue(getParameterSourceElement(), parameterByProperty(prop), val);
            }
            else
            {
                if (dataInLegacyFormat)
                {
                    convertFromLegacyFormat();
                }
                retVal = setExtStorageValue(prop, val);
            }

            if (retVal)
            {
                m_dataCache[prop] = val;
            }

            return retVal;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        private bool setParameterValue(Element e, string paramName, int val)
        {
            Transaction trans;

            Parameter param = null;

            param = getParameter(e, paramName, StorageType.Integer);

            // A missing parameter reports false without throwing or starting a transaction.
            if (param == null)
            {
                return false;
            }

            using (trans = new Transaction(e.Document, "Save MC element parameter data"))
            {
                bool retVal;

                if (commitOnChange)
                {
                    trans.Start();
                }

                // A false result from Set rolls back the transaction when this method started one.
                retVal = param.Set(val);

                if (retVal && commitOnChange)
                {
                    trans.Commit();
                }
                else if (commitOnChange)
                {
                    trans.RollBack();
                }
                return retVal;
            }
        }

        [return: MarshalAs(UnmanagedType.U1)]
        private bool setParameterValue(Element e, string paramName, string val)
        {
            Transaction trans;

            Parameter param = null;

            // Same flow as the int overload, but it requires string storage; a parameter stored
            // any other way throws in getParameter.
            param = getParameter(e, paramName, StorageType.String);

            if (param == null)
            {
                return false;
            }

            using (trans = new Transaction(e.Document, "Save MC element parameter data"))
            {
                bool retVal;

                if (commitOnChange)
                {
                    trans.Start();
                }

                retVal = param.Set(val);

                if (retVal && commitOnChange)
                {
                    trans.Commit();
                }
                else if (commitOnChange)
                {
                    trans.RollBack();
                }
                return retVal;
            }
        }

        [return: MarshalAs(UnmanagedType.U1)]
        private bool setExtStorageValue(MagiProductProperty prop, int val)
        {
            bool retVal = false;
            ElementDataField field = extFieldByProperty(prop);

            // m_extsData ignores the write when it holds no valid entity. The result returned is
            // whatever saveChanges gives.
            m_extsData.setValue(field, val);

            retVal = saveChanges();

            return retVal;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        private bool setExtStorageValue(MagiProductProperty prop, string val)
        {
            bool retVal = false;
            ElementDataField field = extFieldByProperty(prop);

            m_extsData.setValue(field, val);

            retVal = saveChanges();

            return retVal;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        private bool isPropertyParameterBased(MagiProductProperty prop)
        {
            // Only PartTypeId is parameter based; every other property moves to storage on
            // conversion.
            switch (prop)
            {
				case MagiProductProperty.PartTypeId:
					return true;
				default:
                    return false;
            }
        }
    }
}
