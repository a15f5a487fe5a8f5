using System;
using System.Runtime.InteropServices;
namespace Welvidor.RevitCommonUtils
{
    public class CPluginFamilyCreator : IDisposable
    {
        // Fields
        private Autodesk.Revit.ApplicationServices.Application m_app;
        private Autodesk.Revit.DB.Document m_project;
        private System.IO.Stream m_xmlStream;
        private CXmlParser m_xmlParser;

        // Methods
        public CPluginFamilyCreator(Autodesk.Revit.ApplicationServices.Application application, Autodesk.Revit.DB.Document project, System.IO.Stream xmlStream)
        {
            this.m_app = application;
            this.m_project = project;
            this.m_xmlStream = xmlStream;
            this.m_xmlParser = new CXmlParser();
        }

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
            string paramsString = null;
            paramsString = "";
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
            string qbFilepath = null;
            string qpdFilepath = null;
            qpdFilepath = "";
            qbFilepath = "";
            if (!this.m_xmlParser.queryStringValue("//QPD/Filename", ref qpdFilepath))
            {
                return false;
            }
            if (!this.m_xmlParser.queryStringValue("//DDQ/Filename", ref qbFilepath))
            {
                return false;
            }
            if (!this.m_xmlParser.queryStringValue("//TemplateFolder", ref templateFolder))
            {
                return false;
            }
            if (!QpdUtils.openQb(qb, qbFilepath, qpdFilepath, true))
            {
                return false;
            }
            return true;
        }

        private unsafe CProductFamily createProductFamily(CQbase* qb)
        {
            string productID = null;
            string rfaFilename = null;
            string classString = null;
            string PartNumber = null;
            int classID = 0;
            rfaFilename = "";
            productID = "";
            PartNumber = "";
            classString = "";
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
            if (this.m_xmlParser.queryStringValue("//RfaName", ref rfaFilename))
            {
                StaticUtils.RemoveIllegalRfaCharacters(ref rfaFilename);
            }
            PartNumber = productID;
            StaticUtils.RemoveIllegalRevitCharacters(ref PartNumber);
            return CProductFamily.createProductFamily(qb, classID, productID, rfaFilename, PartNumber);
        }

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
            GC.SuppressFinalize(this);
        }
    }
 
}
