/*
 * Creates the browser dialog as a form director behind the dialog interface.
 */
using QProductBrowse.Interfaces;

namespace QProductBrowse
{
   internal class CBrowserDialogFactory
   {
      public static IBrowserDialog createBrowserDialog()
      {
         return new QProductBrowserForm.CFormDirector();
      }
   }
}
