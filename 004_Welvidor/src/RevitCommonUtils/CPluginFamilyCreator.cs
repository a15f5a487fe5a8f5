/*
 * Turns a CreateFamily XML stream into a Revit family type in the given project. The constructor
 * stores the application, project and stream and makes a parser. createFamily opens the XML, then
 * allocates and initialises a native CQbase. It passes the CQbase through openQb,
 * createProductFamily and overrideQModelParams, then hands it to a family builder inside one
 * project transaction. The CQbase, builder and product family last for one call and are released
 * in its finally block, while the parser is kept until Dispose.
 */
using System;
using System.Runtime.InteropServices;
using Welvidor.RevitQpdUtils.Attributes;
namespace Welvidor.RevitCommonUtils
{
    public class CPluginFamilyCreator : IDisposable
    {
        // Fields
        private Autodesk.Revit.ApplicationServices.Application m_app;
        private Autodesk.Revit.DB.Document m_project;
        /// <summary>
        /// Source of the CreateFamily XML; createFamily wraps it in a new StreamReader each time it
        /// runs.
        /// </summary>
        private System.IO.Stream m_xmlStream;
        /// <summary>
        /// Shared by every query method below; openXmlForRead in createFamily must succeed before
        /// any queryStringValue call can give results.
        /// </summary>
        private CXmlParser m_xmlParser;

        // Methods
        public CPluginFamilyCreator(Autodesk.Revit.ApplicationServices.Application application, Autodesk.Revit.DB.Document project, System.IO.Stream xmlStream)
        {
            this.m_app = application;
            this.m_project = project;
            this.m_xmlStream = xmlStream;
            this.m_xmlParser = new CXmlParser();
        }

        /// <summary>
        /// Creates the product family that the CreateFamily XML names (QPD and DDQ files, part class, product id,
        /// template folder, optional RFA name and Q model parameters), builds its geometry, connectors and 2D
        /// symbol from a family template, loads it into the project and stores the product data on its type.
        /// A type of the product already in the project is reused. Returns the type, or null on failure.
        /// </summary>
        public unsafe Autodesk.Revit.DB.FamilySymbol createFamily()
        {
            Autodesk.Revit.DB.FamilySymbol symbol = null;
            Autodesk.Revit.DB.Transaction projDocTr = null;
            CProductFamily productFamily = null;
            CFamilyBuilder familyBuilder = null;
            CQbase* qb = null;
            string templateFolder = "";

            // Returns before the CQbase is allocated, so this exit has no native memory to free.
            if (!this.m_xmlParser.openXmlForRead(new System.IO.StreamReader(this.m_xmlStream)))
            {
                return null;
            }
            // From here on the finally block pairs CQbase.end and C.cldelete with this allocation,
            // so every later return still frees it.
            qb = CQbase.init((CQbase*)C.clnew((ulong)sizeof(CQbase)));
            try
            {
                if (!this.openQb(ref templateFolder, qb))
                {
                    return null;
                }
                productFamily = this.createProductFamily(qb);
                if (productFamily == null)
                {
                    return null;
                }
                // The QModelParams override runs only after init has succeeded on the same CQbase;
                // a failure in either step ends the call with null.
                if (!productFamily.init(qb) || !this.overrideQModelParams(qb, productFamily))
                {
                    return null;
                }
                productFamily.setRfaParams(qb);
                productFamily.setBuiltInFamilyParams();
                productFamily.addFamilyParams(qb);

                familyBuilder = CFamilyBuilder.getFamilyBuilder(this.m_app, this.m_project, qb, templateFolder, productFamily);
                // One transaction covers the project lookup and the load; it is passed by ref, so
                // the finally block checks whatever transaction the builder leaves in this
                // variable.
                projDocTr = new Autodesk.Revit.DB.Transaction(this.m_project, "Create product family");
                projDocTr.Start();
                // A false result is a failure; a true result with a non-null symbol means a
                // matching type is already in the project, so creation below is skipped.
                if (!familyBuilder.checkSymbolFromProject(ref symbol, this.m_project, ref projDocTr))
                {
                    return null;
                }
                if (symbol == null)
                {
                    // A new family document is created only when the builder reports a first type
                    // and holds no document yet.
                    if (familyBuilder.isFirstType && familyBuilder.familyDocument == null && !familyBuilder.createFamilyDocument())
                    {
                        return null;
                    }
                    if (!familyBuilder.addType() || !familyBuilder.add2DSymbol())
                    {
                        return null;
                    }
                    symbol = familyBuilder.loadToProject(this.m_project, ref projDocTr);
                    if (symbol == null)
                    {
                        return null;
                    }
                    familyBuilder.addMagiProductData(symbol);
                }
                // Only this path commits; any earlier return leaves the transaction started, and
                // the finally block rolls it back.
                projDocTr.Commit();
                return symbol;
            }
            finally
            {
                if (projDocTr != null && projDocTr.HasStarted())
                {
                    projDocTr.RollBack();
                }
                if (familyBuilder != null)
                {
                    familyBuilder.Dispose();
                }
                if (productFamily != null)
                {
                    productFamily.Dispose();
                }
                // The CQbase contents are ended before its memory is deleted.
                CQbase.end(qb);
                C.cldelete(qb);
            }
        }

        /// <summary>
        /// Releases only the parser; the per-call objects are freed inside createFamily.
        /// </summary>
        private void DisposeUnmanagedResources()
        {
            if (this.m_xmlParser != null)
            {
                this.m_xmlParser.Dispose();
            }
        }

        [return: MarshalAs(UnmanagedType.U1)]
        private unsafe bool overrideQModelParams(CQbase* qb, CProductFamily productFamily)
        {
            string paramsString = "";
            // Neither a missing QModelParams node nor an empty value is an error; both keep the
            // values set by init.
            if (!this.m_xmlParser.queryStringValue("//QModelParams", ref paramsString))
            {
                return true;
            }
            if (string.IsNullOrEmpty(paramsString))
            {
                return true;
            }
            return productFamily.overrideQModelParams(qb, paramsString);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        private unsafe bool openQb(ref string templateFolder, CQbase* qb)
        {
            string ddqFilepath = "";
            string qpdFilepath = "";
            // All three nodes are required; the template folder is written to the caller's
            // variable even if opening the files fails afterwards.
            if (!this.m_xmlParser.queryStringValue("//QPD/Filename", ref qpdFilepath))
            {
                return false;
            }
            if (!this.m_xmlParser.queryStringValue("//DDQ/Filename", ref ddqFilepath))
            {
                return false;
            }
            if (!this.m_xmlParser.queryStringValue("//TemplateFolder", ref templateFolder))
            {
                return false;
            }
            // The DDQ path is passed before the QPD path.
            if (!QpdUtils.openQb(qb, ddqFilepath, qpdFilepath, true))
            {
                return false;
            }
            return true;
        }

        private unsafe CProductFamily createProductFamily(CQbase* qb)
        {
            string productID = "";
            string rfaFilename = "";
            string classString = "";
            string partNumber = "";
            int classID = 0;
            // A missing class name ends with null; otherwise the name is mapped to a numeric class
            // id.
            if (this.m_xmlParser.queryStringValue("//QPDClass/Name", ref classString))
            {
                classID = QpdUtils.partClassNameToId(classString);
            }
            else
            {
                return null;
            }
            if (!this.m_xmlParser.queryStringValue("//ProductID", ref productID))
            {
                return null;
            }
            // RfaName is optional; when present it is cleaned of characters not allowed in RFA
            // names.
            if (this.m_xmlParser.queryStringValue("//RfaName", ref rfaFilename))
            {
                StaticUtils.RemoveIllegalRfaCharacters(ref rfaFilename);
            }
            // The part number is a cleaned copy of the product id; the product id itself is passed
            // on unchanged.
            partNumber = productID;
            StaticUtils.RemoveIllegalRevitCharacters(ref partNumber);
            return CProductFamily.createProductFamily(qb, classID, productID, rfaFilename, partNumber);
        }

        /// <summary>
        /// The parser is released only when disposing is true, that is, through Dispose().
        /// </summary>
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                this.DisposeUnmanagedResources();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            // Cleanup has already run, so finalisation is not needed.
            GC.SuppressFinalize(this);
        }
    }
 
}
