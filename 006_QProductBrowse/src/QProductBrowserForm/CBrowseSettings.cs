/*
 * What the browse dialog opens with (data source, description language, model version, the part
 * classes to browse or the one class to open on, market areas, size selection) and, after OK, the
 * chosen product: its search item (a size, or a family without size selection), its product data
 * file and product id.
 */
using System.Collections.Generic;
using TorviLix;

namespace QProductBrowse.QProductBrowserForm
{
  public class CBrowseSettings
  {
    public CBrowseSettings()
    {
      languageId = 1512;
      partClasses = new List<partClassId>();
      marketAreas = new List<string>();
      selectSize = true;
    }

    public string dataPath { get; set; }
    public bool useCloud { get; set; }
    public int languageId { get; set; }
    public short qmdMaxVersion { get; set; }

    /// <summary>The classes that can be chosen in the class list (all of them when empty).</summary>
    public List<partClassId> partClasses { get; set; }

    /// <summary>The one class the tree opens on (e.g. "201"); empty for all manufacturers of the classes.</summary>
    public string partClassId { get; set; }

    public List<string> marketAreas { get; set; }
    public string marketArea { get; set; }
    public bool selectSize { get; set; }

    public CProductSearchItem selectedProduct { get; set; }
    public string qpdFile { get; set; }
    public string productId { get; set; }
  }
}
