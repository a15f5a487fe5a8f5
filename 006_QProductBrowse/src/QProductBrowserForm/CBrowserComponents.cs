/*
 * Supplies the browser's product items and the view model for one search condition. The item
 * factory wraps each search result as either a tree node or a list item. The search view model
 * always works on a boundary search property. A boundary property passed in is used directly; a
 * simple or plain property is converted into one. Its values, chosen comparison and unit are
 * passed through to the view. Changing the comparison raises change notices for the second value's
 * visibility and the first value's column span. Validation of either value is delegated to the
 * model.
 */
using System;
using System.Collections.Generic;

using BrowserControlLib.WPF.ViewModels;
using TorviLix;

namespace QProductBrowse.QProductBrowserForm
{
   internal class CConcreteProductItemFactory : IProductItemFactory
   {
      public Interfaces.IProductBrowseItem createProductBrowseItem(CProductSearchItem psi)
      {
         return new CProductTreeNode(psi);
      }

      public Interfaces.IProductListItem createProductListItem(CProductSearchItem psi)
      {
         return new CProductListItem(psi);
      }
   }

   public class CSearchParamCommonVM : CBaseViewModel
   {
      CBoundarySearchProperty m_Model;

      bool m_ComparisonItemsVisible = false;

      List<String> m_ComparisonItems = new List<string>();

      public CSearchParamCommonVM(ISearchPropertyModel pModel)
      {
         if (pModel is CBoundarySearchProperty)
         {
            m_Model = pModel as CBoundarySearchProperty;

            foreach (String item in m_Model.ComparisonItems)
            {
               // Each comparison item is a format string; formatting it with an empty argument
               // fills any {0} placeholder with nothing, giving the text shown in the combo box.
               m_ComparisonItems.Add(String.Format(item, ""));
            }

            // VM for non-range PropertyTypes
            if (pModel.SearchProp.PropertyType != ePropertyTypes.AirDpRange &&
               pModel.SearchProp.PropertyType != ePropertyTypes.LiquidDpRange)
            {
               m_ComparisonItemsVisible = true;
               SelectedComboIndex = 0; // Equals
            }
            else // VM for DpRange
            {
               m_ComparisonItemsVisible = false;
               SelectedComboIndex = 3; // Between
            }
         }
         else if (pModel is CSimpleSearchProperty)
            m_Model = new CBoundarySearchProperty(pModel as CSimpleSearchProperty);
         else
            m_Model = new CBoundarySearchProperty(pModel.SearchProp);
      }

      public ISearchPropertyModel Model
      {
         get { return m_Model; }
      }

      public String Value1
      {
         get { return m_Model.Value1; }
         set
         {
            m_Model.Value1 = value;
            // The two values notify each other so their pair validation runs again when either one
            // changes; the first value notifies the second only while the second box is shown.
            if (Value2Visible)
               OnPropertyChanged("Value2");
         }
      }

      public String Value2
      {
         get { return m_Model.Value2; }
         set
         {
            m_Model.Value2 = value;
            OnPropertyChanged("Value1");
         }
      }

      public String Unit
      {
         get { return m_Model.SearchProp.DisplayUnit; }
      }

      public bool UnitVisible
      {
         get { return m_Model.SearchProp.DisplayUnit.Length > 0; }
      }

      public bool Value2Visible
      {
         // The last comparison item is the range choice that needs a second value; for example,
         // with four items, index 3 shows Value2.
         get { return SelectedComboIndex == ComparisonItems.Count - 1; }
      }

      public bool ComparisonItemsVisible
      {
         get { return m_ComparisonItemsVisible; }
      }

      public List<String> ComparisonItems
      {
         get { return m_ComparisonItems; }
      }

      public int SelectedComboIndex
      {
         get { return m_Model.SelectedIndex; }
         set
         {
            m_Model.SelectedIndex = value;
            OnPropertyChanged("SelectedComboIndex");
            OnPropertyChanged("Value2Visible");
            OnPropertyChanged("Value1ColumnSpan");
         }
      }

      public int Value1ColumnSpan
      {
         // Without a second value box, the first value spans three grid columns instead of one.
         get { return Value2Visible ? 1 : 3; }
      }

      protected override string OnValidate(string propertyName)
      {
         if (propertyName.Equals("Value1") || propertyName.Equals("Value2"))
         {
            String strErrorMessage;
            // The model checks both values together, so one error message covers the pair
            // whichever property asked.
            m_Model.ValidateValues(out strErrorMessage);
            return strErrorMessage;
         }

         return base.OnValidate(propertyName);
      }
   }
}
