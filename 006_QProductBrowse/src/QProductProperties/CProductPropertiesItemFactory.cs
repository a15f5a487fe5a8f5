/*
 * Builds the properties item of a family or size (the fan item for AHUs), the property descriptor the
 * property grid reads a product's text properties through, and the entries of a family's size list.
 */
using System;
using System.ComponentModel;
using TorviLix;
using QProductBrowse.Common;

namespace QProductProperties
{
  internal static class CProductPropertiesItemFactory
  {
    /// <summary>Without process info the item starts with a zero point for each of its processes.</summary>
    public static CProductPropertiesItem createItem(partClassId pcId, string familyId, string sizeId, CConnectionSize conSize, CProcessInfo prInfo)
    {
      if (pcId == partClassId.ahu)
        return prInfo == null ? new CProductPropertiesFanItem(pcId, familyId, sizeId, conSize)
                              : new CProductPropertiesFanItem(pcId, familyId, sizeId, conSize, prInfo);
      return prInfo == null ? new CProductPropertiesItem(pcId, familyId, sizeId, conSize)
                            : new CProductPropertiesItem(pcId, familyId, sizeId, conSize, prInfo);
    }
  }

  /// <summary>One text property of a CPropertyProduct, by its description.</summary>
  internal class CProductPropertyDescriptor : PropertyDescriptor
  {
    public CProductPropertyDescriptor(string name, Attribute[] attrs)
      : base(name, attrs)
    {
    }

    public override Type ComponentType { get { return typeof(CPropertyProduct); } }
    public override bool IsReadOnly { get { return true; } }
    public override Type PropertyType { get { return typeof(string); } }
    public override bool CanResetValue(object component) { return false; }
    public override void ResetValue(object component) { }
    public override bool ShouldSerializeValue(object component) { return false; }

    public override object GetValue(object component)
    {
      return ((CPropertyProduct)component).propertyValueStr(Name);
    }

    public override void SetValue(object component, object value)
    {
      ((CPropertyProduct)component).setPropertyValueStr(Name, (string)value);
    }
  }

  /// <summary>A size of a family's size list with its own process info.</summary>
  internal class CPropertySizeListItem
  {
    CSizeListItem m_item;

    public CPropertySizeListItem(CSizeListItem item)
    {
      m_item = item;
    }

    public CSizeListItem item { get { return m_item; } }
    public CProductSearchItem productItem { get { return m_item.productItem; } }
    public CProductProcessInfo processInfo { get { return m_item.processInfo; } }

    public override string ToString()
    {
      return m_item.ToString();
    }
  }
}
