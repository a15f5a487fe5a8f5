/*
 * Shows a product's 3D geometry in a hosted viewer and keeps a wireframe PNG preview beside it.
 * display fetches the geometry through the main product searcher after disposing any earlier one.
 * It then applies the solid or default view mode from the control's dim setting and hands the
 * geometry to viewModel. After that it switches the same geometry to wireframe to render an 800 by
 * 800 preview, and back to its view mode. When no geometry is found, the view is reset and an
 * optional fallback image is shown instead; toggling the dim setting re-applies the view mode.
 */
using System;
using TorviLix;
using QProductBrowse.Interfaces;
using Qdraw;
using System.Windows.Forms.Integration;
using BrowserControlLib;

namespace QProductBrowse.Common
{
    /// <summary>Offers easy tooling to show geometry on 3D-viewer control and in a diagram pictureview.</summary>
    /// <remarks>The class controls all 3D-views in the browser</remarks>
    internal class CGeometryViewControl : CQmdControl, IPresentationControl
    {
        /// <summary>Constructs the geometry view control</summary>
        /// <param name="control">The geometry control where the 3D control will be drawn in</param>
        public CGeometryViewControl(CGeometryControl control)
            : base(control.view3DControl)
        {
            m_pGeom = null;
            m_control = control;
            m_control.solidDimStateChanged += new EventHandler(m_control_solidDimStateChanged);
        }

        #region Operations

        /// <summary>Displays the given 3D-geometry</summary>
        /// <param name="pi">The product item which must have a 3D-geometry</param>
        public void display(IProductItem pi)
        {
            display(pi, null);  // Forward execution
        }

        /// <summary>Displays the given 3D-geometry</summary>
        /// <param name="pi">The product item which must have a 3D-geometry</param>
        /// <param name="fallbackImage">An image to display if no model is available. This is only valid if the search verbs are configured to search for images as a fallback.</param>
        public void display(IProductItem pi, System.Drawing.Image fallbackImage)
        {
            if (pi == null)
                throw new System.ArgumentNullException("pi");

            m_currentItem = pi;
            CProductSearchItem psi = m_currentItem.productItem;
            if (psi == null)
                throw new System.ArgumentNullException("psi");

            // Release the previous geometry
            if (m_pGeom != null)
                m_pGeom.Dispose();
            // Only one geometry is held at a time, and the previous one is disposed before the
            // next is fetched.
            m_pGeom = new C3dGeometry();

            // Fetch geometry
            if (!CProductSearchManager.instance.productSearcher.getProductGeometry(ref psi, ref m_pGeom))
            {
                // reset disposes the unused geometry and clears the control, so the fallback image
                // is set afterwards to stay visible.
                this.reset();

                // It could be that the result contains a valid fallback image. 
                if (fallbackImage != null)
                    m_control.temporary3DImage = fallbackImage;
                return;
            }

            m_control.temporary3DImageVisible = false;

            // Start with userdefined view mode
            viewMode vm = viewMode.GEOM_VIEWMODE_DEFAULT;
            if (m_control.dimValuesForSolid)
                vm = viewMode.GEOM_VIEWMODE_SOLID;

            m_pGeom.setViewMode(vm);
            // true asks for the initial zoom and direction, the same call resetZoom makes when
            // resetDir is set.
            viewModel(m_pGeom, true);

            // Wireframe as preview image
            System.IO.MemoryStream stream = new System.IO.MemoryStream();
            System.Drawing.Size previewSize = new System.Drawing.Size(800, 800);
            // The switch to wireframe happens after viewModel, so the 3D view gets the mode chosen
            // above and the preview is drawn from the same geometry object; the mode is set back
            // afterwards, so a later viewModel (resetZoom) keeps it.
            m_pGeom.setViewMode(viewMode.GEOM_VIEWMODE_WIRE_FRAME);
            if (m_pGeom.drawPng(ref stream, (short)previewSize.Width, (short)previewSize.Height))
                m_control.wireFrameImage = System.Drawing.Image.FromStream(stream);
            m_pGeom.setViewMode(vm);

            return;
        }

        /// <summary>Resets 3D-view into initial zoom and direction</summary>
        public void resetZoom(bool resetDir)
        {
            if (m_currentItem != null && m_pGeom != null)
            {
                // Nothing happens before the first successful display or after reset, because
                // m_pGeom is null then.
                if (resetDir) viewModel(m_pGeom, true);
                else zoom(1);
            }
        }

        /// <summary>Clears the currently shown 3D-view</summary>
        public override void reset()
        {
            if (m_pGeom != null)
                m_pGeom.Dispose();
            m_pGeom = null;
            m_control.reset();
            base.reset();
        }
        #endregion

        /// <summary>Handles changes in the solid dim state</summary>
        void m_control_solidDimStateChanged(object sender, EventArgs e)
        {
            if (m_pGeom != null)
            {
                m_pGeom.setViewMode(m_control.dimValuesForSolid ? viewMode.GEOM_VIEWMODE_SOLID : viewMode.GEOM_VIEWMODE_DEFAULT);
                // The handler passes false where display passes true, so a mode change does not go
                // through the same view reset.
                viewModel(m_pGeom, false);
            }
        }

        #region Attributes

        /// <summary>The geometry control hosting the 3D view</summary>
        private CGeometryControl m_control;

        /// <summary>The currently displayed geometry</summary>
        private C3dGeometry m_pGeom;

        /// <summary>The currently displayed product item</summary>
        private IProductItem m_currentItem;

        #endregion
    }
}
