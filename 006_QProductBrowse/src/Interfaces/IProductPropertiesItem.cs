using QProductBrowse.QProductBrowserForm;
using QProductBrowse.Properties;
using TorviLix;
using QProductBrowse.Common;

namespace QProductBrowse.Interfaces
{    
}
