/*
 * Windows Forms control that shows a diagram image and a sound-graph image in the two panels of a
 * split container, with a hint label shown while there is no sound graph. Each image is shown or
 * hidden by collapsing its split panel. Clicks on the diagram are passed on through the
 * diagramClicked event only while diagramClickable is true. Construction clears both images and
 * starts with the sound panel collapsed.
 */
namespace BrowserControlLib
{
    using System;
    using System.Windows.Forms;
    using System.Drawing;

    public partial class CDiagramInfoField : UserControl
    {
        public CDiagramInfoField()
        {
            this.InitializeComponent();
            // reset must follow InitializeComponent because it uses the picture boxes and label
            // that InitializeComponent creates.
            this.reset();

            this.diagramClickable = true;
            // Collapses Panel2, so a new control shows only the diagram until a caller sets
            // soundGraphVisible to true.
            this.soundGraphVisible = false;
        }

        #region Properties
        /// <summary>
        /// Specifies whether m_picDiagram picturebox is clickable or not.
        /// </summary>
        public Boolean diagramClickable
        {
            get;
            set;
        }

        /// <summary>
        /// Specifies the size of m_picDiagram image.
        /// </summary>
        public Size diagramSize
        {
            // Returns the picture box's laid-out size, not the pixel size of the loaded image.
            get { return m_picDiagram.Size; }
        }

        /// <summary>
        /// Specifies the size of m_picSound image.
        /// </summary>
        public Size soundGraphSize
        {
            get { return m_picSound.Size; }
        }

        /// <summary>
        /// Specifies whether the picturebox for diagram graph is visible or not..
        /// </summary>
        public Boolean diagramVisible
        {
            get { return !m_splitDiagrams.Panel1Collapsed; }
            set { m_splitDiagrams.Panel1Collapsed = !value; }
        }

        /// <summary>
        /// Specifies whether the picturebox for sound graph is visible or not..
        /// </summary>
        public Boolean soundGraphVisible
        {
            get { return !m_splitDiagrams.Panel2Collapsed; }
            set { m_splitDiagrams.Panel2Collapsed = !value; }
        }

        /// <summary>
        /// Specifies the Image of m_picDiagram..
        /// </summary>
        public Image diagramPicture
        {
            get { return m_picDiagram.Image; }
            set { m_picDiagram.Image = value; }
        }

        /// <summary>
        /// Specifies the Image of m_picSound.
        /// </summary>
        public Image soundGraphPicture
        {
            get { return m_picSound.Image; }
            set 
            {
                // The hint label is visible exactly when no sound image is set, so assigning null
                // brings it back.
                m_lblSoundTip.Visible = value == null;
                m_picSound.Image = value; 
            }
        }
        #endregion Properties

        /// <summary>
        /// Remove images in the diagram and sound picture controls.
        /// </summary>
        public void reset()
        {
            this.m_picDiagram.Image = null;
            this.m_picDiagram.Invalidate();
            this.m_picSound.Image = null;
            this.m_picSound.Invalidate();
            this.m_lblSoundTip.Visible = true;
        }

        /// <summary>Event handler for clicks on the image</summary>
        public event diagramPictureClickedDelegate diagramClicked;

        private void m_picDiagram_MouseClick(object sender, MouseEventArgs e)
        {
            // The event is raised only when the flag is set and there is at least one subscriber;
            // the sender passed on is the diagram picture box, not this control.
            if (this.diagramClickable)
            {
                if (diagramClicked != null){
                    diagramClicked(sender, e);
                }
            }
        }
    }
}
