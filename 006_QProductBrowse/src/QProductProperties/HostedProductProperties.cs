/*
 * Hosts the product properties panel so that it can also be shown on its own. The constructor
 * creates the WPF user control, binds it to a properties view model and attaches a 3D geometry
 * viewer to the control's geometry area. setProperties configures the shared product searcher for
 * the part class, language and model version. It then builds a properties item for the family or
 * size and hands it to both the view model and the geometry viewer. refreshProperties and
 * resetProperties later reuse or clear that state. showProperties does all of this in one call and
 * shows the panel with ShowDialog. CPropertyProduct offers a list of named text property items to
 * property-grid consumers through a custom type descriptor.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Controls;
using BrowserControlLib.WPF;
using QProductBrowse.Interfaces;
using QProductBrowse.SrcProperties.ViewModels;
using TorviLix;
using QProductBrowse.Common;

namespace QProductProperties
{
   public class HostedProductProperties
   {
      ProductPropertiesUC m_uc;
      ProductPropertiesVM m_propertiesVM;
      CGeometryViewControl m_geometryViewCtrl;
      /// <summary>
      /// Passed to the searcher as its maximum model version id.
      /// </summary>
      short m_qmdMaxVersion;

      public HostedProductProperties()
      {
         m_uc = new ProductPropertiesUC();
         propertyControl = m_uc;
         m_geometryViewCtrl = new CGeometryViewControl(m_uc.Product3DGeometry.GeometryControl);
         m_propertiesVM = new ProductPropertiesVM();
         m_uc.DataContext = m_propertiesVM;
      }

      public short qmdMaxVersion
      {
         get { return m_qmdMaxVersion; }
         set { m_qmdMaxVersion = value; }
      }

      public UserControl propertyControl { get; private set; }
      public IProductItem currentProduct { get; private set; }

      public void refreshProperties()
      {
         // Rebuilds the panel from the current item without copying process state; before
         // setProperties has run, currentProduct is null and the view model's init throws
         // ArgumentNullException.
         m_propertiesVM.init((CProductPropertiesItem)currentProduct, false);
      }

      public void resetProperties()
      {
         m_propertiesVM.init();
         m_geometryViewCtrl.reset();
      }
      
      public bool setProperties(partClassId pcId, String familyId, String sizeId, CConnectionSize conSize, System.Drawing.Image staticImage = null)
      {
         // Either a family id or a size id is enough; only when both are null or empty does it
         // throw.
         if (String.IsNullOrEmpty(familyId) && String.IsNullOrEmpty(sizeId))
            throw new ArgumentException("Family or size ID must be given");

         // The searcher is a shared instance, so this configuration also applies to everyone else
         // who uses it.
         initPs(pcId, qmdMaxVersion);

         CProductPropertiesItem item = CProductPropertiesItemFactory.createItem(pcId, familyId, sizeId, conSize, null);
         currentProduct = item;
         return setProperties(item, staticImage); // sets properties to the VM and geometry control
      }

      public static void showProperties(partClassId pcId, String familyId, String sizeId, CConnectionSize conSize, short qmdMaxVer)
      {
         HostedProductProperties hpp = new HostedProductProperties();
         hpp.qmdMaxVersion = qmdMaxVer;
         // The return value is not checked before the dialog is shown.
         hpp.setProperties(pcId, familyId, sizeId, conSize);

         QProductBrowse.SrcProperties.PropertiesHost ph = new QProductBrowse.SrcProperties.PropertiesHost(hpp.propertyControl);
         ph.ShowDialog();
      }

      bool setProperties(CProductPropertiesItem ppi, System.Drawing.Image staticImage)
      {
         // preserveOp keeps its default here, so a product shown after another one inherits the
         // earlier operating point.
         m_propertiesVM.init(ppi);
         m_geometryViewCtrl.display(ppi, staticImage);
         return true;
      }

      static void initPs(partClassId pcId, short qmdMaxVer)
      {
         CProductSearch ps = CProductSearchManager.instance.productSearcher;
         ps.setDataSource(dataSourceIds.partDataValidation);
         ps.setPc(pcId);
         ps.setDescriptionLng((int)QpdSrv.defaultUILanguage());
         ps.setQmodelMaxVersionId(qmdMaxVer);
      }

   }
   #region CProductPropertyDescriptor

   internal class CPropertyProduct : System.ComponentModel.ICustomTypeDescriptor
   {
      protected List<CPropertyItem> m_props;
      /// <summary>
      /// Built on the first GetProperties call and cached afterwards, so items added later with
      /// addProperties do not appear in it.
      /// </summary>
      protected System.ComponentModel.PropertyDescriptorCollection m_ProductProps;

      public CPropertyProduct()
      {
         m_props = new List<CPropertyItem>();
      }


      public String GetClassName()
      {
         return TypeDescriptor.GetClassName(this, true);
      }




      public AttributeCollection GetAttributes()
      {
         return TypeDescriptor.GetAttributes(this, true);
      }




      public String GetComponentName()
      {
         return TypeDescriptor.GetComponentName(this, true);
      }




      public TypeConverter GetConverter()
      {
         return TypeDescriptor.GetConverter(this, true);
      }

      public EventDescriptor GetDefaultEvent()
      {
         return TypeDescriptor.GetDefaultEvent(this, true);
      }


      public PropertyDescriptor GetDefaultProperty()
      {
         return TypeDescriptor.GetDefaultProperty(this, true);
      }



      public Object GetEditor(Type editorBaseType)
      {
         return TypeDescriptor.GetEditor(this, editorBaseType, true);
      }



      public EventDescriptorCollection GetEvents(Attribute[] attributes)
      {
         return TypeDescriptor.GetEvents(this, attributes, true);
      }


      public EventDescriptorCollection GetEvents()
      {
         return TypeDescriptor.GetEvents(this, true);
      }



      public PropertyDescriptorCollection GetProperties(Attribute[] attributes)
      {
         // The attribute filter is not applied; the full cached collection is returned.
         return this.GetProperties();
      }



      public PropertyDescriptorCollection GetProperties()
      {
         if (m_ProductProps == null)
         {
            m_ProductProps = new PropertyDescriptorCollection(null);
            // Descriptors are created without attributes, so properties carry no category.
            CategoryAttribute[] attributes = null;

            foreach (CPropertyItem pi in m_props)
               m_ProductProps.Add(new CProductPropertyDescriptor(pi.desc, attributes));
         }

         return m_ProductProps;
      }

      public object GetPropertyOwner(PropertyDescriptor pd)
      {
         return this;
      }

      public void addProperties(List<CPropertyItem> props)
      {
         m_props.AddRange(props);
      }

      /// <summary>
      /// Returns the text of the first item whose description matches exactly, or an empty string
      /// when none matches.
      /// </summary>
      public string propertyValueStr(string propName)
      {
         foreach (CPropertyItem pi in m_props)
         {
            if (pi.desc == propName)
               return pi.txtValue;
         }

         return string.Empty;
      }

      /// <summary>
      /// Sets every item with a matching description; an unknown name changes nothing.
      /// </summary>
      public void setPropertyValueStr(string propName, string value)
      {
         foreach (CPropertyItem pi in m_props)
         {
            if (pi.desc == propName)
               pi.txtValue = value;
         }
      }
   }
   #endregion CProductPropertyDescriptor
}
