/*
 * Hosts a two-tab product preview: a dimension drawing page and a solid geometry page, told apart
 * by their Tag strings. Until a 3D model is shown, a zoomed placeholder picture box covers the
 * solid page. Toggling temporary3DImageVisible swaps that placeholder with the model view host and
 * tells the parent, through ShowGeomControlsDelegate, whether the model view is now showing.
 * Images assigned to either page are copied and resized to 600 by 600 first. Tab selection raises
 * viewModeChanged and each dimValuesForSolid assignment raises solidDimStateChanged, so hosts
 * re-read the state through the query properties.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
namespace BrowserControlLib
{
	public partial class CGeometryControl : UserControl
	{
        public event EventHandler viewModeChanged;
		public event EventHandler solidDimStateChanged;
		public CProductView.DShowGeomControls ShowGeomControlsDelegate {get; set;}
		public CGeometryControl()
		{
			InitializeComponent();
            this.m_tempPic = new PictureBox();
			this.m_tempPic.SizeMode = PictureBoxSizeMode.Zoom;
			// Parents the placeholder to whichever tab is selected now; the designer selects index
			// 1, the solid geometry page, so the placeholder stays there for good.
			this.m_tempPic.Parent = this.m_tabGeom.SelectedTab;
			this.m_tempPic.Dock = DockStyle.Fill;
			this.temporary3DImage = Properties.images.no_preview_available;
            this.temporary3DImageVisible = true;
			this.wireFrameImage = Properties.images.no_dimensions_img_available;
			this.dimImgNotAvailable.Visible = true;
			this.m_tabGeom.Selected += onTabChanged;
		}
		
        PictureBox m_tempPic;
		bool m_showDimensions = false;
        public bool solidGeomSelected
        {
            get
            {
				string currentTabTag = (string)this.m_tabGeom.SelectedTab.Tag;
				return currentTabTag == "SolidGeometry";
            }
        }
		
		/// <summary>
		/// The setter raises solidDimStateChanged on every assignment, even when the value is
		/// unchanged.
		/// </summary>
		public bool dimValuesForSolid
        {
            get
            {
				return m_showDimensions;
			}
			set
			{
				m_showDimensions = value;
				if(solidDimStateChanged != null)
                {

					solidDimStateChanged(this, new EventArgs());
                }
			}
        }
        public bool wireFrameSelected
        {
            get
            {	string currentTabTag=(string)this.m_tabGeom.SelectedTab.Tag;
				return currentTabTag == "Wireframe";
            }
        }
		public Image temporary3DImage
		{
			get
			{
				return m_tempPic.Image;
			}
			set
			{
				Image tempBitmap = new Bitmap(value);
				Image shown = m_tempPic.Image;
                m_tempPic.Image = Utils.ImageUtils.CreateResizedBitmap(tempBitmap, 600, 600, Color.Transparent);
				tempBitmap.Dispose();
				if (shown != null)
					shown.Dispose();
			} 
		}
		public Image wireFrameImage
		{
			get
			{
				return m_staticWirePic.Image;
			}
			set
			{
				Image tempBitmap = new Bitmap(value);
				Image shown = m_staticWirePic.Image;
				m_staticWirePic.Image = Utils.ImageUtils.CreateResizedBitmap(tempBitmap, 600, 600, Color.Transparent);
				tempBitmap.Dispose();
				if (shown != null)
					shown.Dispose();
				this.dimImgNotAvailable.Visible = false;
			} 
		}
        public bool temporary3DImageVisible
        {
            get
            { 
				return m_tempPic.Visible;
			}
			set
			{
				m_tempPic.Visible = value;
				this.no3dModelAvailLbl.Visible = value;
				m_gmModelView.Visible = !value;
                // Passes the inverse of value, so true means the model view is now visible.
                if(ShowGeomControlsDelegate != null)
                    ShowGeomControlsDelegate(!value);
			}
        }
        public static Color gmBackgroundColor()
        {
            return Color.FromArgb(50, 180, 230);
        }

        public UserControl view3DControl
        {
            get { return m_gmModelView;  }
        }

        public void reset()
        {
            m_tempPic.Visible = true;
            no3dModelAvailLbl.Visible = true;
            m_gmModelView.Visible = false;
            temporary3DImage = Properties.images.no_preview_available;
            wireFrameImage = Properties.images.no_dimensions_img_available;
            // This must follow the wireFrameImage assignment above, whose setter hides this label
            // for any image, the fallback included.
            dimImgNotAvailable.Visible = true;
            temporary3DImageVisible = true;
            if(ShowGeomControlsDelegate != null)
                ShowGeomControlsDelegate(false);
        }
        private void onTabChanged(Object sender,TabControlEventArgs e)
		{
			if (viewModeChanged != null)
			{
                viewModeChanged(this, new EventArgs());
			}
		}
	}
}
