// Plain stand-in of the 3D viewer (renderer) that 006 uses: a product's geometry made from the core's
// static geometry model (CGmModel) as a small mesh, drawn as PNG with System.Drawing in an
// orthographic view (see README.md).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using Welvidor.RevitCommonUtils;

namespace Qdraw
{
    public enum viewMode
    {
        GEOM_VIEWMODE_DEFAULT = 0,
        GEOM_VIEWMODE_SOLID = 1,
        GEOM_VIEWMODE_WIRE_FRAME = 2,
    }

    public unsafe class C3dGeometry : IDisposable
    {
        /// <summary>Polygons of the mesh (mm); an open polygon (closed false) is drawn as a line only.</summary>
        private readonly List<Tuple<double[][], bool>> m_polys = new List<Tuple<double[][], bool>>();
        private Color m_bkg = Color.White;
        private viewMode m_mode = viewMode.GEOM_VIEWMODE_DEFAULT;
        internal double yaw = -35, pitch = 30, zoomFactor = 1;

        public C3dGeometry()
        {
        }

        public bool isEmpty
        {
            get { return m_polys.Count == 0; }
        }

        /// <summary>Makes the mesh from a static geometry model of the core and deletes the model.</summary>
        public void setModel(CGmModel* gm)
        {
            m_polys.Clear();
            if (gm == null) return;
            for (int i = 0; i < CGmModel.nodeCount(gm); i++) addNode(CGmModel.node(gm, i));
            NativeModule.delCGmModel(gm);
        }

        public void setViewMode(viewMode vm)
        {
            m_mode = vm;
        }

        public void setRenderBkgColor(int r, int g, int b)
        {
            m_bkg = Color.FromArgb(r, g, b);
        }

        public bool drawPng(ref MemoryStream ms, short width, short height)
        {
            if (m_polys.Count == 0 || width <= 0 || height <= 0) return false;
            if (ms == null) ms = new MemoryStream();
            using (Bitmap bmp = new Bitmap(width, height, PixelFormat.Format32bppArgb))
            {
                using (Graphics g = Graphics.FromImage(bmp)) draw(g, width, height);
                bmp.Save(ms, ImageFormat.Png);
            }
            ms.Position = 0;
            return true;
        }

        public void Dispose()
        {
            m_polys.Clear();
        }

        #region drawing

        private double[] view(double[] p)
        {
            double cy = Math.Cos(yaw * Math.PI / 180), sy = Math.Sin(yaw * Math.PI / 180);
            double cp = Math.Cos(pitch * Math.PI / 180), sp = Math.Sin(pitch * Math.PI / 180);
            double x = p[0] * cy - p[1] * sy, y = p[0] * sy + p[1] * cy;
            // x right, y up on the screen, z towards the viewer
            return new[] { x, p[2] * cp + y * sp, -y * cp + p[2] * sp };
        }

        internal viewMode mode
        {
            get { return m_mode; }
        }

        internal void draw(Graphics g, int width, int height)
        {
            draw(g, width, height, m_mode);
        }

        internal void draw(Graphics g, int width, int height, viewMode mode)
        {
            g.SmoothingMode = SmoothingMode.AntiAlias;
            g.Clear(m_bkg);
            if (m_polys.Count == 0) return;
            List<Tuple<double[][], bool>> vp = m_polys.Select(t => Tuple.Create(t.Item1.Select(view).ToArray(), t.Item2)).ToList();
            IEnumerable<double[]> all = vp.SelectMany(t => t.Item1);
            double x0 = all.Min(p => p[0]), x1 = all.Max(p => p[0]), y0 = all.Min(p => p[1]), y1 = all.Max(p => p[1]);
            double scale = Math.Min(width / Math.Max(x1 - x0, 1e-6), height / Math.Max(y1 - y0, 1e-6)) * 0.8 * zoomFactor;
            double cx = (x0 + x1) / 2, cy = (y0 + y1) / 2;
            Func<double[], PointF> scr = p => new PointF((float)(width / 2.0 + (p[0] - cx) * scale), (float)(height / 2.0 - (p[1] - cy) * scale));
            bool wire = mode == viewMode.GEOM_VIEWMODE_WIRE_FRAME;
            using (Pen edge = new Pen(wire ? Color.Black : Color.FromArgb(60, 60, 60), 1f))
            {
                foreach (Tuple<double[][], bool> t in wire ? (IEnumerable<Tuple<double[][], bool>>)vp : vp.OrderBy(t => t.Item1.Average(p => p[2])))
                {
                    PointF[] pts = t.Item1.Select(scr).ToArray();
                    if (pts.Length < 2) continue;
                    if (!wire && t.Item2 && pts.Length > 2)
                    {
                        int shade = (int)(120 + 120 * Math.Abs(normalZ(t.Item1)));
                        using (Brush b = new SolidBrush(Color.FromArgb(Math.Min(shade, 255), Math.Min(shade, 255), Math.Min(shade + 10, 255))))
                            g.FillPolygon(b, pts);
                    }
                    if (t.Item2 && pts.Length > 2) g.DrawPolygon(edge, pts);
                    else g.DrawLines(edge, pts);
                }
            }
            if (mode != viewMode.GEOM_VIEWMODE_DEFAULT) drawDimensions(g);
        }

        private static double normalZ(double[][] p)
        {
            double[] a = sub(p[1], p[0]), b = sub(p[2], p[0]), n = cross(a, b);
            double l = Math.Sqrt(dot(n, n));
            return l < 1e-9 ? 0 : n[2] / l;
        }

        /// <summary>The model's overall size (mm) in the corner of the image.</summary>
        private void drawDimensions(Graphics g)
        {
            IEnumerable<double[]> all = m_polys.SelectMany(t => t.Item1);
            string text = string.Format("{0:0} x {1:0} x {2:0} mm",
                all.Max(p => p[0]) - all.Min(p => p[0]), all.Max(p => p[1]) - all.Min(p => p[1]), all.Max(p => p[2]) - all.Min(p => p[2]));
            using (Font f = new Font(FontFamily.GenericSansSerif, 8f))
                g.DrawString(text, f, Brushes.Black, 4, 4);
        }

        #endregion

        #region mesh

        private static double[] add(double[] a, double[] b) { return new[] { a[0] + b[0], a[1] + b[1], a[2] + b[2] }; }
        private static double[] sub(double[] a, double[] b) { return new[] { a[0] - b[0], a[1] - b[1], a[2] - b[2] }; }
        private static double[] mul(double[] a, double s) { return new[] { a[0] * s, a[1] * s, a[2] * s }; }
        private static double dot(double[] a, double[] b) { return a[0] * b[0] + a[1] * b[1] + a[2] * b[2]; }
        private static double[] cross(double[] a, double[] b) { return new[] { a[1] * b[2] - a[2] * b[1], a[2] * b[0] - a[0] * b[2], a[0] * b[1] - a[1] * b[0] }; }

        private static double[] unit(double[] a)
        {
            double l = Math.Sqrt(dot(a, a));
            return l < 1e-9 ? new double[] { 0, 0, 1 } : mul(a, 1 / l);
        }

        /// <summary>A circle of n points around c in the plane of the axis.</summary>
        private static double[][] ring(double[] c, double[] axis, double r, int n)
        {
            double[] ax = unit(axis);
            double[] u = unit(cross(ax, Math.Abs(ax[2]) < 0.9 ? new double[] { 0, 0, 1 } : new double[] { 1, 0, 0 }));
            double[] v = cross(ax, u);
            double[][] pts = new double[n][];
            for (int i = 0; i < n; i++)
            {
                double a = 2 * Math.PI * i / n;
                pts[i] = add(c, add(mul(u, r * Math.Cos(a)), mul(v, r * Math.Sin(a))));
            }
            return pts;
        }

        private void poly(double[][] pts, bool closed = true)
        {
            m_polys.Add(Tuple.Create(pts, closed));
        }

        /// <summary>The side faces between two rings of one point count, and the rings as caps.</summary>
        private void tube(double[][] a, double[][] b, bool caps)
        {
            for (int i = 0; i < a.Length; i++)
            {
                int j = (i + 1) % a.Length;
                poly(new[] { a[i], a[j], b[j], b[i] });
            }
            if (caps)
            {
                poly(a);
                poly(b);
            }
        }

        private static double[] pt(double* p, int i)
        {
            return new[] { p[3 * i], p[3 * i + 1], p[3 * i + 2] };
        }

        private void addNode(CGmNode* n)
        {
            double[] b = { n->basePoint[0], n->basePoint[1], n->basePoint[2] };
            double[] nr = { n->normal[0], n->normal[1], n->normal[2] };
            double* v = n->v;
            switch (n->type)
            {
                case 1: // box: profile extruded by depth along the normal
                    {
                        double[][] p0 = Enumerable.Range(0, Math.Min(n->nPoints, 8)).Select(i => pt(n->points, i)).ToArray();
                        if (p0.Length < 3) break;
                        tube(p0, p0.Select(p => add(p, mul(unit(nr), v[0]))).ToArray(), true);
                        break;
                    }
                case 2: case 9: case 10: // cylinder, collar, nut
                    {
                        double h = n->type == 9 ? Math.Max(v[1], 10) : v[1];
                        int segs = n->type == 10 ? Math.Max((int)n->flags, 3) : 16;
                        tube(ring(b, nr, v[0] / 2, segs), ring(add(b, mul(unit(nr), h)), nr, v[0] / 2, segs), true);
                        break;
                    }
                case 3: // cone
                    tube(ring(b, nr, v[0] / 2, 16), ring(add(b, mul(unit(nr), v[2])), nr, v[1] / 2, 16), true);
                    break;
                case 4: case 5: // ball, ball segment (as its ball)
                    {
                        double r = n->type == 4 ? v[0] : v[3];
                        for (int i = 0; i < 6; i++)
                        {
                            double a0 = Math.PI * i / 6 - Math.PI / 2, a1 = Math.PI * (i + 1) / 6 - Math.PI / 2;
                            tube(ring(add(b, mul(unit(nr), r * Math.Sin(a0))), nr, r * Math.Cos(a0), 12),
                                 ring(add(b, mul(unit(nr), r * Math.Sin(a1))), nr, r * Math.Cos(a1), 12), false);
                        }
                        break;
                    }
                case 6: // elbow: a tube along the arc through start, mid and end
                    {
                        double[] s = pt(n->points, 0), e = pt(n->points, 1), m = pt(n->points, 2);
                        double[] prev = null;
                        double[][] rPrev = null;
                        for (int i = 0; i <= 8; i++)
                        {
                            double t = i / 8.0;
                            // the quadratic curve through s, m (at t = 0.5) and e
                            double[] c = add(add(mul(s, (1 - t) * (1 - 2 * t)), mul(m, 4 * t * (1 - t))), mul(e, t * (2 * t - 1)));
                            double[] dir = i == 0 ? sub(m, s) : sub(c, prev);
                            double[][] rc = ring(c, dir, v[1] / 2, 12);
                            if (rPrev != null) tube(rPrev, rc, false);
                            prev = c;
                            rPrev = rc;
                        }
                        break;
                    }
                case 7: // torus
                    {
                        double[][] centre = ring(b, nr, v[0], 16);
                        for (int i = 0; i < 16; i++)
                        {
                            double[] c0 = centre[i], c1 = centre[(i + 1) % 16];
                            double[] t0 = cross(unit(nr), unit(sub(c0, b))), t1 = cross(unit(nr), unit(sub(c1, b)));
                            tube(ring(c0, t0, v[1], 8), ring(c1, t1, v[1], 8), false);
                        }
                        break;
                    }
                case 8: // round-to-rectangular reduction along its length
                    {
                        double[] top = n->nPoints > 0 ? pt(n->points, 0) : add(b, mul(unit(nr), v[1]));
                        double[] ax = unit(sub(top, b));
                        double[] u = unit(cross(ax, Math.Abs(ax[2]) < 0.9 ? new double[] { 0, 0, 1 } : new double[] { 1, 0, 0 }));
                        double[] w = cross(ax, u);
                        double[][] rect = Enumerable.Range(0, 16).Select(i =>
                        {
                            double a = 2 * Math.PI * i / 16, cu = Math.Cos(a), cw = Math.Sin(a), k = 1 / Math.Max(Math.Abs(cu), Math.Abs(cw));
                            return add(top, add(mul(u, v[2] / 2 * cu * k), mul(w, v[3] / 2 * cw * k)));
                        }).ToArray();
                        tube(ring(b, ax, v[0] / 2, 16), rect, true);
                        break;
                    }
                case 13: // circular face
                    poly(ring(b, nr, v[0], 24));
                    break;
                case 17: // connection: its outline
                    if (n->flags == 1)
                    {
                        double[] ax = unit(nr);
                        double[] u = unit(cross(ax, Math.Abs(ax[2]) < 0.9 ? new double[] { 0, 0, 1 } : new double[] { 1, 0, 0 }));
                        double[] w = cross(ax, u);
                        poly(new[] { add(b, add(mul(u, v[1] / 2), mul(w, v[2] / 2))), add(b, add(mul(u, -v[1] / 2), mul(w, v[2] / 2))),
                                     add(b, add(mul(u, -v[1] / 2), mul(w, -v[2] / 2))), add(b, add(mul(u, v[1] / 2), mul(w, -v[2] / 2))) }, false);
                    }
                    else
                        poly(ring(b, nr, v[0] / 2, 16).Concat(new[] { ring(b, nr, v[0] / 2, 16)[0] }).ToArray(), false);
                    break;
                default: // faces given by their points
                    if (n->nPoints >= 3) poly(Enumerable.Range(0, n->nPoints).Select(i => pt(n->points, i)).ToArray());
                    break;
            }
        }

        #endregion
    }
}
