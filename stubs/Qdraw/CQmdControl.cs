// Plain stand-in of the 3D viewer (renderer) that 006 uses: the view of a C3dGeometry on a WinForms
// control; the mouse turns (drag) and zooms (wheel) it (see README.md).
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Qdraw
{
    public class CQmdControl
    {
        private readonly UserControl m_host;
        private C3dGeometry m_geom;
        private viewMode m_mode;
        private Point m_drag;

        public CQmdControl(UserControl host)
        {
            m_host = host;
            m_host.Paint += onPaint;
            m_host.Resize += (s, e) => m_host.Invalidate();
            m_host.MouseDown += (s, e) => m_drag = e.Location;
            m_host.MouseMove += onMouseMove;
            m_host.MouseWheel += (s, e) => zoom(e.Delta > 0 ? 1.2 : 1 / 1.2, true);
        }

        /// <summary>Shows the geometry in its view mode of now; resetView brings back the first direction and the fitting zoom.</summary>
        public void viewModel(C3dGeometry geometry, bool resetView)
        {
            m_geom = geometry;
            if (m_geom != null) m_mode = m_geom.mode;
            if (m_geom != null && resetView)
            {
                m_geom.yaw = -35;
                m_geom.pitch = 30;
                m_geom.zoomFactor = 1;
            }
            m_host.Invalidate();
        }

        /// <summary>Sets the zoom: 1 fits the model into the view.</summary>
        public void zoom(double factor)
        {
            zoom(factor, false);
        }

        private void zoom(double factor, bool relative)
        {
            if (m_geom == null) return;
            m_geom.zoomFactor = relative ? m_geom.zoomFactor * factor : factor;
            m_host.Invalidate();
        }

        public virtual void reset()
        {
            m_geom = null;
            m_host.Invalidate();
        }

        private void onMouseMove(object sender, MouseEventArgs e)
        {
            if (m_geom == null || e.Button != MouseButtons.Left) return;
            m_geom.yaw += e.X - m_drag.X;
            m_geom.pitch = Math.Max(-90, Math.Min(90, m_geom.pitch + e.Y - m_drag.Y));
            m_drag = e.Location;
            m_host.Invalidate();
        }

        private void onPaint(object sender, PaintEventArgs e)
        {
            if (m_geom != null && !m_geom.isEmpty && m_host.ClientSize.Width > 0 && m_host.ClientSize.Height > 0)
                m_geom.draw(e.Graphics, m_host.ClientSize.Width, m_host.ClientSize.Height, m_mode);
        }
    }
}
