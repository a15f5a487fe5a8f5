/*
 * Declares a dialog shown with browse settings that exposes a settingsUpdated event.
 */
using System.Windows.Forms;
using QProductBrowse.QProductBrowserForm;

namespace QProductBrowse.Interfaces
{
    interface IBrowserDialog
    {
        bool showDialog(CBrowseSettings settings);

        event MethodInvoker settingsUpdated;
   }
}
