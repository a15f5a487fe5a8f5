/*
 * Base class for product families, holding the attributes of a product, its Revit connectors, its
 * parameter definitions and two native model pointers. initQpdData copies the family attributes
 * and then reads the product data, while virtual hooks such as setRfaParams, setConnectorParams,
 * skipConnector, addFamilyParams and setMagiProductData do nothing here and are filled in by
 * derived classes. The rfa parameter string is a ';'-separated list of "name=value" pairs, and
 * three helpers add, replace or read one entry in it. Dispose releases the native pointers and
 * sets them to null.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Welvidor.RevitQpdUtils.Attributes;
using Welvidor.RevitAPI.Common;
using Welvidor.RevitAPI.Document;
using Welvidor.RevitAPI.Categories;
using Welvidor.RevitAPI.Utils;
using System.Text;

namespace Welvidor.RevitCommonUtils
{
    /**
    <summary>
    Base class for product families
    </summary>
    */
    unsafe public partial class CProductFamily : IDisposable
    {
        /// <summary>
        /// Each family gets its own options object; its bool fields start as false.
        /// </summary>
        public CFamilyCreateOptions options = new CFamilyCreateOptions();

        // Attributes set from datastructure CQpdAttributes
        protected bool m_initOk = false;
        protected Int32 m_partClassId;
        protected Int32 m_rfaCategory;
        protected string m_productId;
        protected string m_rfaParams;

        protected string m_familyName;
        protected string m_symbolName;
        protected string m_twoDFilename;

        /// <summary>
        /// Native pointers owned by this object; DisposeUnmanagedImpl releases them through Module1
        /// and resets them to null.
        /// </summary>
        protected CMcSymbolModel* m_mcs2Dsymbol = null;
        protected CGmModel* m_gmModel = null;

        /// <summary>
        /// Kept sorted by CRevFamilyConnector.sortByTypeId through addRfaConnector; the suffix
        /// numbers in derived setConnectorParams depend on this order.
        /// </summary>
        protected List<CRevFamilyConnector> m_rfaConnectors = new List<CRevFamilyConnector>();
        protected string m_familyId;

        protected List<CParamDef> m_builtInFamilyParams = new List<CParamDef>();
        protected List<CFamilyParamDef> m_familyParams = new List<CFamilyParamDef>();

        protected Int16 m_sizingMode;
        protected Int16 m_hostType;
        protected Int32 m_familyGeometryType;
        protected string m_qbVersionId;
        protected string m_deviceType;
        /////////////////////////////////////

        #region properties

        public bool isStatic
        {
            get
            {
                // Geometry type 1 means static and 2 means parametric, so any other value makes
                // both isStatic and isParametric false.
                if( m_familyGeometryType == 1)
                {
                    return (true);
                }
                return (false);
            }
        }

        public bool isParametric
        {
            get
            {
                if( m_familyGeometryType == 2)
                {
                    return (true);
                }
                return (false);
            }
        }

        public Int32 partClassId
        {
            get
            {
                return (m_partClassId);
            }
        }

        public Int32 rfaCategory
        {
            get
            {
                return (m_rfaCategory);
            }
        }

        public BuiltInCategory builtInCategory
        {
            get
            {
                // The category is computed again on each read from the numeric m_rfaCategory set
                // by derived init methods, such as 103 or 220 in CFanFamily.
                return (QpdUtils.getBuiltInCategory(m_rfaCategory));
            }
        }

        public virtual string familyTemplate
        {
            get
            {
                return (null);
            }
        }

        public virtual bool hexDataForAllSizes
        {
            get
            {
                return (true);
            }
        }

        public string productId
        {
            get
            {
                return (m_productId);
            }
        }

        public string rfaParams
        {
            get
            {
                return (m_rfaParams);
            }
        }

        /// <summary>
        /// Name of the Revit family that will be created
        /// </summary>
        public string familyName
        {
            get
            {
                return (m_familyName);
            }

            set
            {
                m_familyName = value;
            }
        }

        public string familyId
        {
            get
            {
                return (m_familyId);
            }

            set
            {
                m_familyId = value;
            }
        }

        /// <summary>
        /// Name of the Revit symbol (aka type) of the family that will be created
        /// </summary>
        public string symbolName
        {
            get
            {
                return (m_symbolName);
            }

            set
            {
                m_symbolName = value;
            }
        }

        public string twoDFilename
        {
            get
            {
                return (m_twoDFilename);
            }
        }

        public List<CParamDef> builtInFamilyParams
        {
            get
            {
                return (m_builtInFamilyParams);
            }
        }

        public List<CFamilyParamDef> familyParams
        {
            get
            {
                return (m_familyParams);
            }
        }

        public virtual Int16 oprType
        {
            get
            {
                return (0);
            }
        }

        /// <summary>
        /// can be null
        /// </summary>
        public virtual CFloatArray* oprRadius_mm
        {
            get
            {
                return (null);
            }
        }

        /// <summary>
        /// can be null
        /// </summary>
        public virtual CFloatArray* oprAngle_deg
        {
            get
            {
                return (null);
            }
        }

        public Int32 sizingMode
        {
            get
            {
                return (m_sizingMode);
            }
        }

        public Int32 familyGeometryType
        {
            get
            {
                return (m_familyGeometryType);
            }

            set
            {
                m_familyGeometryType = value;
            }
        }

        public string qbVersionId
        {
            get
            {
                return (m_qbVersionId);
            }
        }

        public virtual String deviceType
        {
            get
            {
                return (m_deviceType);
            }
        }

        public virtual Int32 geometryVisibility
        {
            get
            {
                return (57406);
            }
        }

        public CGmModel* gmModel
        {
            get
            {
                return (m_gmModel);
            }
        }

        public CMcSymbolModel* mcs2Dsymbol
        {
            get
            {
                return (m_mcs2Dsymbol);
            }
        }
      
        public Int16 hostType
        {
            get
            {
                return(m_hostType);
            }

            set
            {
                m_hostType = value;
            }

        }

        /// <summary>
        /// Does the product have face based support in QDD?
        /// </summary>
        public bool isFacebased
        {
            get
            {
                // Only host type 200 counts as face based; isFacebased reads stored data, while
                // hasFaceBasedSupport is a separate virtual flag.
                if( m_hostType == 200)
                {
                    return (true);
                }
                return (false);
            }
        }

        /// <summary>
        /// Depends on QDD? if yes, set it over descendant class
        /// </summary>
        public virtual bool hasFaceBasedSupport
        {
            get
            {
                return (false);
            }
        }

        public List<CRevFamilyConnector> rfaConnectors
        {
            get
            {
                return (m_rfaConnectors);
            }
        }
        /////////////////////////////////////
        #endregion

        public void addRfaConnector(CRevFamilyConnector rfaConnector)
        {
            m_rfaConnectors.Add(rfaConnector);
            // The list is sorted again after every add, so connectors may be added in any order
            // and are always kept ordered by type id.
            m_rfaConnectors.Sort(CRevFamilyConnector.sortByTypeId);
        }

        public bool initQpdData(CQbase* qb)
        {
            // The attributes must be copied before the product data is read; if either step fails,
            // false is returned.
            if (QpdUtils.copyFamilyAttributes(qb, m_partClassId, m_productId) != true)
            {
                return (false);
            }

            if( readProductQpdData(qb) != true)
            {
                return (false);
            }
            return (true);
        }

        public virtual bool addSharedParameters(CQbase* qb, Document doc)
        {
            return (true);
        }

        public virtual void setRfaParams(CQbase* qb)
        { 
        }

        public virtual void setConnectorParams(Document doc)
        { 
        }

        public virtual bool skipConnector(int qmdConnectorTypeId)
        {
            return (false);
        }

        public virtual void setBuiltInFamilyParams()
        { 
        }

        public virtual void addFamilyParams(CQbase* qb)
        { 
        }

        public virtual bool setSymbolParameters(FamilySymbol symbol)
        {
            return (true);
        }

        /// <summary>
        /// rfa params must be formatted like in this problem:
        /// e.g prod has rfa params "MC_H=100"
        /// we want to add "MC_W=0", then we need the following string format
        /// rfaParamString = "MC_H=100;MC_W=0"
        /// paramValue is separated by ';" from other rfa param names and values
        /// </summary>
        /// <param name="rfaParamString"></param>
        /// <param name="paramName"></param>
        /// <param name="paramValue"></param>
        /// <returns></returns>
        public string addMissingRfaParams(string rfaParamString, string paramName, string paramValue)
        {
            // A null argument would throw here, because Trim runs before the null test on the next
            // line.
            rfaParamString = rfaParamString.Trim();
            if (rfaParamString != "" && rfaParamString != null)
            {
                // A leading ';' lets every name, including the first, be found with the pattern
                // ";name=", so "MC_HW=1" is not taken as a match for "MC_H".
                rfaParamString = ";" + rfaParamString; //insert initial ";" that was cut away previously, note trim
            }
            if (rfaParamString.LastIndexOf(";" + paramName + "=") == -1)
            {
                rfaParamString += ";" + paramName + "=" + paramValue;
                // Removing the helper ';' leaves "name=value" alone when the input was empty, e.g.
                // "" with MC_W and "0" gives "MC_W=0".
                return (rfaParamString.Substring(1)); // remove initial ";"
            }
            // When the name is already present, the trimmed input is returned unchanged and the
            // existing value is kept.
            return (rfaParamString.Substring(1));
        }

        public string modifyRfaParams(string rfaParamString, string paramName, string paramValue)
        {
            StringBuilder strBuilder = null;

            // Same pattern as addMissingRfaParams: a leading ';' is added so that a match for
            // ";name=" also finds the first pair.
            rfaParamString = rfaParamString.Trim();
            if (rfaParamString != "" && rfaParamString != null)
            {
                rfaParamString = ";" + rfaParamString; //insert initial ";" that was removed previously, note trim
            }
            // LastIndexOf is used, so if a name appears twice only its last occurrence is
            // replaced.
            Int32 indexFrom = rfaParamString.LastIndexOf(";" + paramName + "=");
            Int32 indexTo = -1;
            if (indexFrom == -1)
            {
                rfaParamString += ";" + paramName + "=" + paramValue;
                return (rfaParamString.Substring(1)); // remove initial ";"
            }
            else
            {
                // The pair ends at the next ';'; -1 means it is the last pair in the string.
                indexTo = rfaParamString.IndexOf(";", indexFrom + 1);
                // This keeps everything before the pair, including the ';' that comes before it.
                // Example: "MC_H=100;MC_W=0" with MC_W and 50 keeps "MC_H=100;" and gives
                // "MC_H=100;MC_W=50"; for MC_H the part kept is "" and the rest ";MC_W=0" is added
                // back.
                strBuilder = new StringBuilder(rfaParamString.Substring(1, indexFrom));
                strBuilder.Append(paramName);
                strBuilder.Append("=");
                strBuilder.Append(paramValue);
                if (indexTo != -1)
                {
                    strBuilder.Append(rfaParamString.Substring(indexTo));
                }
            }
            return (strBuilder.ToString());
        }

        public double valueFromRfaParamString(string paramName)
        {
            string paramString = null;
            double value = 0.0;

            // The match is searched in the string with a ';' in front, so the index found there
            // points, in m_rfaParams itself, to the first letter of the name.
            Int32 pos = (";" + m_rfaParams).LastIndexOf(";" + paramName + "=");
            if (pos >= 0)
            {
                // Example: "MC_B=200;MC_H=100" with MC_H gives pos 9, so the rest is "MC_H=100".
                paramString = m_rfaParams.Substring(pos);
                if (paramString != null)
                {
                    // Removing "name=" and splitting on ';' leaves the value as the first item:
                    // "MC_H=100" becomes "100".
                    paramString = paramString.Replace(paramName + "=", "");
                    char[] charSplitter = new char[] { ';' };
                    string[] splitString = paramString.Split(charSplitter);
                    value = StaticUtils.StringToDouble(splitString[0]);
                    return (value);
                }
            }
            // A missing name gives 0.0, which is the same result as a value that really is zero.
            return (value);
        }

        protected virtual void setMagiProductData(ref CMagiProductData magiData)
        {
            if (m_mcs2Dsymbol != null)
            {
                // The text returned by Module1.glo for the 2D symbol becomes symbolId; without a
                // symbol, symbolId is left as it was.
                magiData.symbolId = new string(Module1.glo(m_mcs2Dsymbol));
            }
        }

        #region IDisposable implementation

        private void DisposeImpl()
        {
            DisposeUnmanagedImpl();
        }

        private void DisposeUnmanagedImpl()
        {
            if (m_gmModel != null)
            {
                // Each pointer is set to null after it is released, so a second Dispose call or
                // the Dispose(false) path does not pass it to Module1 again.
                Module1.dub(m_gmModel, 1u);
                m_gmModel = null;
            }
            if (m_mcs2Dsymbol != null)
            {
                Module1.ebj(m_mcs2Dsymbol, 1u);
                m_mcs2Dsymbol = null;
            }
        }

        #region Implementation of IDisposable

        /// <summary>
        /// Clients are advised to invoke Dispose() or Close() to release 
        /// the resources "deterministically", as subsequent garbage collection 
        /// can lead to unpredictable results.
        /// </summary>
        /// <filterpriority>2</filterpriority>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Both branches end up in DisposeUnmanagedImpl, so the native pointers are
                // released whether or not managed disposal is requested.
                DisposeImpl();
            }
            else
            {
                DisposeUnmanagedImpl();
            }
        }

        /// <summary>
        /// See http://msdn.microsoft.com/en-us/library/dd997208.aspx for more details.
        /// </summary>
        public void Dispose()
        {
            // Clients are advised to invoke Dispose() or Close() to release 
            // the resources "deterministically", as subsequent garbage collection 
            // can lead to unpredictable results. 
            Dispose(true);
            // As the user deterministically disposes our object, there is no need for
            // the garbage collector to invoke the finalizer which should usually do the 
            // cleanup job.
            // Failure to call SuppressFinalize will lead to an overhead because 
            // both the destructor and Dispose will be performed.
            GC.SuppressFinalize(this);
        }
        #endregion
        #endregion IDisposable implementation
    }
}
