/*
 * Holds one size dimension for data binding, raising a change notification on every property set.
 * Setting Value runs the update delegate before notifying, so the surrounding model is current
 * when the screen rereads.
 */
using BrowserControlLib.WPF.ViewModels;
using System;

namespace QProductBrowse.QProductBrowserForm
{
  internal class CSizeDimension : CBaseViewModel
  {
    private int m_Value;
    private bool m_Visible = true;
    private string m_Caption = "";

    /// <summary>
    /// Value starts at 0, so a new visible dimension fails validation until a positive value is
    /// set; the delegate must be non-null before that.
    /// </summary>
    public CSizeDimension(string pCaption, string pUnit, DUpdateModel pUpdateModelDelegate)
    {
      Caption = pCaption;
      Unit = pUnit;
      UpdateModelDelegate = pUpdateModelDelegate;
    }
    public DUpdateModel UpdateModelDelegate { get; set; }

    public int Value
    {
      get
      {
        return m_Value;
      }
      set
      {
        m_Value = value;
        UpdateModelDelegate();
        OnPropertyChanged("Value");
      }
    }

    public string Unit { get; set; }

    public bool Visible
    {
      get
      {
        return m_Visible;
      }
      set
      {
        m_Visible = value;
        OnPropertyChanged("Visible");
      }
    }

    public string Caption
    {
      get
      {
        return m_Caption;
      }
      set
      {
        m_Caption = value;
        OnPropertyChanged("Caption");
      }
    }

    /// <summary>
    /// Re-raises the Value notification without running the update delegate.
    /// </summary>
    public void Refresh()
    {
      OnPropertyChanged("Value");
    }

    protected override string OnValidate(string propertyName)
    {
      if (!propertyName.Equals("Value"))
        return base.OnValidate(propertyName);

      string lResult = string.Empty;
      // Visible with Value 0 returns the message; hidden with 0 returns empty.
      if (Visible && Value <= 0)
        lResult = Properties.Resources.Search_Invalid_Value;

      return lResult;
    }

  }
}
