/*
 * Delegate signatures for selection-change notices and mouse clicks on a diagram picture.
 */
using System.Windows.Forms;

namespace BrowserControlLib
{
  public delegate void DSelectedChanged(object selectedItem);
  public delegate void diagramPictureClickedDelegate(object sender, MouseEventArgs e);
}
