using System;
using System.Windows.Forms;

namespace Welvidor.Mitator
{
	public partial class CAddFromHIT
	{
		// The product XML that HIT put on the clipboard (the CreateFamily XML) becomes the input stream.
		bool getDataFromClipboard()
		{
			if (!Clipboard.ContainsText())
			{
				MessageBox.Show("The clipboard holds no product data", "Mitator Revit Plugin", MessageBoxButtons.OK);
				return false;
			}
			m_inputStream = generateStreamFromString(Clipboard.GetText());
			return true;
		}
	}
}
