// Additions to the plain stand-in of the host API (see README.md, Stand-ins) for the files that came
// into the build with the XML parser and the window functions.
namespace Autodesk.Revit.UI
{
	public partial class UIDocument
	{
		private UIApplication m_application;

		/// <summary>The application the document is open in.</summary>
		public UIApplication Application => m_application ?? (m_application = new UIApplication(Document.Application) { ActiveUIDocument = this });
	}
}
