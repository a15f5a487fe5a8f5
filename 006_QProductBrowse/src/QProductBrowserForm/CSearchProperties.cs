/*
 * The search parameters: a number compared with a value (equals, at least, at most) or between two
 * values, the last comparison being the range; and a text the product's property must contain. The
 * properties come from the searcher's search properties of a class (criteria id, description, unit).
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using QSiteItems;

namespace QProductBrowse.QProductBrowserForm
{
  public class CBoundarySearchProperty : ISearchPropertyModel
  {
    static readonly List<string> sm_comparisonItems = new List<string> { "= {0}", ">= {0}", "<= {0}", "{0} ... " };

    public CBoundarySearchProperty(CSearchProperty prop)
    {
      SearchProp = prop;
      Reset();
    }

    public CBoundarySearchProperty(CSimpleSearchProperty simple)
      : this(simple.SearchProp)
    {
      Value1 = simple.Value;
    }

    public CSearchProperty SearchProp { get; set; }
    public List<string> ComparisonItems { get { return sm_comparisonItems; } }
    public string Value1 { get; set; }
    public string Value2 { get; set; }
    public int SelectedIndex { get; set; }

    bool isRange
    {
      get { return SelectedIndex == ComparisonItems.Count - 1; }
    }

    static bool parse(string s, out double v)
    {
      return double.TryParse(s, NumberStyles.Float, CultureInfo.CurrentCulture, out v)
        || double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out v);
    }

    /// <summary>Value1 must be a number, and with the range Value2 too, not below Value1.</summary>
    public bool ValidateValues(out string error)
    {
      double v1, v2;
      error = string.Empty;
      if (!parse(Value1, out v1) || isRange && (!parse(Value2, out v2) || v2 < v1))
        error = Properties.Resources.Search_Invalid_Value;
      return error.Length == 0;
    }

    /// <summary>The values as a range: equals v..v, at least v.., at most ..v, between v1..v2.</summary>
    public void getRange(out double min, out double max)
    {
      double v1, v2;
      parse(Value1, out v1);
      parse(Value2, out v2);
      min = SelectedIndex == 2 ? double.MinValue : v1;
      max = SelectedIndex == 1 ? double.MaxValue : isRange ? v2 : v1;
    }

    public void Reset()
    {
      Value1 = Value2 = string.Empty;
      SelectedIndex = 0;
    }
  }

  public class CSimpleSearchProperty : ISearchPropertyModel
  {
    public CSimpleSearchProperty(CSearchProperty prop)
    {
      SearchProp = prop;
      Reset();
    }

    public CSearchProperty SearchProp { get; set; }
    public string Value { get; set; }

    public bool ValidateValues(out string error)
    {
      error = string.IsNullOrEmpty(Value) || BrowserControlLib.CValidationRules.ContainsIllegalCharactersForSearchParams(Value)
        ? Properties.Resources.Search_Invalid_Value : string.Empty;
      return error.Length == 0;
    }

    public void Reset()
    {
      Value = string.Empty;
    }
  }
}

namespace QSiteItems
{
  using QProductBrowse.QProductBrowserForm;
  using TorviLix;

  /// <summary>A property products can be searched by.</summary>
  public class CSearchProperty
  {
    public CSearchProperty(CPropertyItem pi)
    {
      CriteriaId = (searchCriteriaId)pi.id;
      DisplayName = pi.desc;
      DisplaySubName = string.Empty;
      DisplayUnit = pi.txtValue ?? string.Empty;
      UnitId = (unitId)pi.iValue;
      PropertyType = typeOf(pi.propId);
    }

    public searchCriteriaId CriteriaId { get; set; }
    public string DisplayName { get; set; }
    public string DisplaySubName { get; set; }
    public string DisplayUnit { get; set; }
    public unitId UnitId { get; set; }
    public ePropertyTypes PropertyType { get; set; }

    /// <summary>Texts are searched as texts, the rest as numbers.</summary>
    public bool isText
    {
      get { return PropertyType == ePropertyTypes.Manufacturer || PropertyType == ePropertyTypes.Code || PropertyType == ePropertyTypes.Description; }
    }

    static ePropertyTypes typeOf(propertyId id)
    {
      switch (id)
      {
        case propertyId.manufacturer: return ePropertyTypes.Manufacturer;
        case propertyId.productCode: return ePropertyTypes.Code;
        case propertyId.description: return ePropertyTypes.Description;
        case propertyId.airFlow: return ePropertyTypes.AirFlow;
        case propertyId.pressureDrop: return ePropertyTypes.AirDpRange;
        case propertyId.soundLevel: return ePropertyTypes.AirMaxSoundLevel;
        case propertyId.connectionSize: return ePropertyTypes.ConnectionSize;
        case propertyId.length:
        case propertyId.width:
        case propertyId.height: return ePropertyTypes.Dimensions;
        case propertyId.pipeSize: return ePropertyTypes.ConnectionSize;
        default: return ePropertyTypes.None;
      }
    }
  }
}
