/*
 * Declares the main browser window as its controllers see it. It exposes the model and
 * product-info presenters, the browse tree, the product list and the filter controls. Callers can
 * set the status text, tab state, data source, description languages and product visibility, and
 * refresh the list.
 */
using System.Windows.Forms;
using TorviLix;
using System.Collections.Generic;
using QProductBrowse.Common;

namespace QProductBrowse.Interfaces
{
    interface IBrowserForm
    {        
        IPresentationControl gmModelControl { get; }

        IPresentationControl productInfoControl { get; }

        IBrowseControl browseControl { get; }
        IProductListControl productListControl { get; }

        Form mainForm { get; }
        Control productSelectionControl { get; }
        CheckBox sizeSelectionControl { get; }
        CheckedListBox partClassControl { get; }
        ListBox MarketAreaControl { get; }

        void setTabControlState(bool enabled);
        void setDataSourceSettings(string path, bool useCloud);
        void setStatusText(string status);
        void setDescriptionLanguages(Dictionary<int, string> lngs, int selectedLngId);
        void refreshProductList();
        void setProductControlsVisibility(bool pVisible);
    }
}
