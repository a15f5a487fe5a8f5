// Plain stand-in of the native product-data core: the product calculators of TorviLix (AHU, pump,
// radiator). Each reads its product's data from a QPD (load) and uses the plain formulas that README.md
// lists: quadratic pressure curves, fan-law sound levels, radiator power by the exponent law. Model
// units are l/s, Pa, W, °C, kg/s, m³; values in and out of the "presentation" functions are in the
// units set for the calculator. Diagrams are drawn as PNG with System.Drawing.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using QpdCore;
using UnmanagedLib;

namespace QpdCore
{
    /// <summary>y = a + b·x + c·x²</summary>
    internal class Quadratic
    {
        public double a, b, c;

        public static Quadratic parse(string s)
        {
            if (string.IsNullOrWhiteSpace(s)) return null;
            double[] v = Num.list(s);
            return new Quadratic { a = v.Length > 0 ? v[0] : 0, b = v.Length > 1 ? v[1] : 0, c = v.Length > 2 ? v[2] : 0 };
        }

        public double at(double x)
        {
            return a + b * x + c * x * x;
        }
    }

    internal abstract unsafe class CalcImpl : NativeObject
    {
        public Color background = Color.White;
        public QpdProduct product;
        public byte* png;
        public string error = "";

        public bool load(string qpd, string productId)
        {
            try
            {
                QpdDoc d = QpdDoc.load(qpd);
                product = d.product(productId);
                if (product == null) return false;
                read();
                return true;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return false;
            }
        }

        protected abstract void read();

        public void reload()
        {
            if (product != null) read();
        }

        public virtual void copyFrom(CalcImpl src)
        {
            background = src.background;
            product = src.product;
            if (product != null) read();
        }

        public byte* result(byte[] bytes, int* size)
        {
            if (png != null) disown(png);
            png = (byte*)ownNew((ulong)bytes.Length, null);
            for (int i = 0; i < bytes.Length; i++) png[i] = bytes[i];
            *size = bytes.Length;
            return png;
        }
    }

    /// <summary>An x-y diagram with axes and grid; maps real values to pixels and back.</summary>
    internal unsafe class Chart : IDisposable
    {
        public readonly Bitmap bmp;
        public readonly Graphics g;
        public readonly Rectangle area;
        public readonly double x0, x1, y0, y1;
        private readonly Font m_font = new Font(FontFamily.GenericSansSerif, 7f);

        public Chart(int w, int h, Color bkg, double x0, double x1, double y0, double y1, string xLabel, string yLabel)
        {
            this.x0 = x0; this.x1 = x1; this.y0 = y0; this.y1 = y1;
            bmp = new Bitmap(Math.Max(w, 60), Math.Max(h, 60), PixelFormat.Format32bppArgb);
            g = Graphics.FromImage(bmp);
            g.SmoothingMode = SmoothingMode.AntiAlias;
            g.Clear(bkg);
            area = new Rectangle(42, 10, bmp.Width - 52, bmp.Height - 34);
            using (Pen grid = new Pen(Color.LightGray))
            {
                for (int i = 0; i <= 5; i++)
                {
                    double xv = x0 + (x1 - x0) * i / 5, yv = y0 + (y1 - y0) * i / 5;
                    float px = xp(xv), py = yp(yv);
                    g.DrawLine(grid, px, area.Top, px, area.Bottom);
                    g.DrawLine(grid, area.Left, py, area.Right, py);
                    g.DrawString(xv.ToString("0.##"), m_font, Brushes.Black, px - 10, area.Bottom + 2);
                    g.DrawString(yv.ToString("0.##"), m_font, Brushes.Black, 2, py - 6);
                }
            }
            g.DrawRectangle(Pens.Black, area);
            g.DrawString(xLabel, m_font, Brushes.Black, area.Right - 30, bmp.Height - 12);
            g.DrawString(yLabel, m_font, Brushes.Black, 2, 0);
        }

        public float xp(double x)
        {
            return (float)(area.Left + (x - x0) / (x1 - x0) * area.Width);
        }

        public float yp(double y)
        {
            return (float)(area.Bottom - (y - y0) / (y1 - y0) * area.Height);
        }

        public void curve(Func<double, double> f, double from, double to, Color c, float width = 2f)
        {
            List<PointF> pts = new List<PointF>();
            for (int i = 0; i <= 60; i++)
            {
                double x = from + (to - from) * i / 60;
                pts.Add(new PointF(xp(x), yp(f(x))));
            }
            using (Pen p = new Pen(c, width)) g.DrawLines(p, pts.ToArray());
        }

        public void point(double x, double y, Color c)
        {
            using (Brush b = new SolidBrush(c)) g.FillEllipse(b, xp(x) - 4, yp(y) - 4, 8, 8);
        }

        public void fill(CQpdDiagram* dg)
        {
            if (dg == null) return;
            dg->left = area.Left; dg->top = area.Top; dg->right = area.Right; dg->bottom = area.Bottom;
            dg->xMin = x0; dg->xMax = x1; dg->yMin = y0; dg->yMax = y1;
        }

        public byte[] png()
        {
            using (MemoryStream ms = new MemoryStream())
            {
                bmp.Save(ms, ImageFormat.Png);
                return ms.ToArray();
            }
        }

        public void Dispose()
        {
            m_font.Dispose();
            g.Dispose();
            bmp.Dispose();
        }

        /// <summary>A round upper end for an axis.</summary>
        public static double nice(double v)
        {
            if (v <= 0) return 1;
            double e = Math.Pow(10, Math.Floor(Math.Log10(v)));
            foreach (double m in new[] { 1.0, 2.0, 2.5, 5.0, 10.0 })
                if (m * e >= v) return m * e;
            return 10 * e;
        }
    }

    internal unsafe class AhuSystem
    {
        public double qvMin, qvMax;
        public Quadratic dpMax, dpMin;
        public double[] sound;
        public double soundQv, soundDp;
        public double qv = -1, dp = -1;

        public double[] soundAt(double q, double p)
        {
            double[] lw = new double[8];
            for (int i = 0; i < 8 && i < sound.Length; i++)
                lw[i] = sound[i] + 10 * Math.Log10(Math.Max(q, 1e-6) / soundQv) + 20 * Math.Log10(Math.Max(p, 1e-6) / soundDp);
            return lw;
        }
    }

    internal unsafe class AhuCalc : CalcImpl
    {
        public Dictionary<CQpd.systemTypeId, AhuSystem> systems = new Dictionary<CQpd.systemTypeId, AhuSystem>();
        public qpdUnit.unitId qvUnit = qpdUnit.unitId.uiLiterPerSec, dpUnit = qpdUnit.unitId.uiPascal;

        protected override void read()
        {
            systems.Clear();
            XElement ahu = product.elem("ahu");
            if (ahu == null) return;
            foreach (XElement s in ahu.Elements("system"))
            {
                AhuSystem a = new AhuSystem
                {
                    qvMin = Num.parse((string)s.Attribute("qvMin")),
                    qvMax = Num.parse((string)s.Attribute("qvMax")),
                    dpMax = Quadratic.parse((string)s.Attribute("dpMax")),
                    dpMin = Quadratic.parse((string)s.Attribute("dpMin")) ?? new Quadratic(),
                    sound = Num.list((string)s.Attribute("sound")),
                    soundQv = Num.parse((string)s.Attribute("soundQv"), 1),
                    soundDp = Num.parse((string)s.Attribute("soundDp"), 1),
                };
                systems[(string)s.Attribute("id") == "extract" ? CQpd.systemTypeId.extractAir : CQpd.systemTypeId.supplyAir] = a;
            }
        }

        public override void copyFrom(CalcImpl src)
        {
            base.copyFrom(src);
            AhuCalc a = (AhuCalc)src;
            qvUnit = a.qvUnit;
            dpUnit = a.dpUnit;
            foreach (KeyValuePair<CQpd.systemTypeId, AhuSystem> kv in a.systems)
                if (systems.ContainsKey(kv.Key))
                {
                    systems[kv.Key].qv = kv.Value.qv;
                    systems[kv.Key].dp = kv.Value.dp;
                }
        }

        public AhuSystem system(CQpd.systemTypeId sys)
        {
            AhuSystem s;
            return systems.TryGetValue(sys, out s) ? s : null;
        }

        public double qvP(double qv) { return qpdUnit.convert(qv, qpdUnit.unitId.uiLiterPerSec, qvUnit); }
        public double dpP(double dp) { return qpdUnit.convert(dp, qpdUnit.unitId.uiPascal, dpUnit); }
        public double qvM(double qv) { return qpdUnit.convert(qv, qvUnit, qpdUnit.unitId.uiLiterPerSec); }
        public double dpM(double dp) { return qpdUnit.convert(dp, dpUnit, qpdUnit.unitId.uiPascal); }
    }

    internal unsafe class PumpCalc : CalcImpl
    {
        public Quadratic curve;
        public double qvMax;
        public double qv1 = -1, dp1 = -1, qv2 = -1, dp2 = -1;
        public qpdUnit.unitId qvUnit = qpdUnit.unitId.uiLiterPerSec, dpUnit = qpdUnit.unitId.uiKiloPascal;

        protected override void read()
        {
            XElement p = product.elem("pump");
            curve = p == null ? null : Quadratic.parse((string)p.Attribute("curve"));
            qvMax = p == null ? 0 : Num.parse((string)p.Attribute("qvMax"));
            if (curve != null && qvMax <= 0 && curve.c < 0) qvMax = (-curve.b - Math.Sqrt(curve.b * curve.b - 4 * curve.a * curve.c)) / (2 * curve.c);
        }

        public override void copyFrom(CalcImpl src)
        {
            base.copyFrom(src);
            PumpCalc p = (PumpCalc)src;
            qv1 = p.qv1; dp1 = p.dp1; qv2 = p.qv2; dp2 = p.dp2;
            qvUnit = p.qvUnit; dpUnit = p.dpUnit;
        }

        public double qvP(double qv) { return qpdUnit.convert(qv, qpdUnit.unitId.uiLiterPerSec, qvUnit); }
        public double dpP(double dp) { return qpdUnit.convert(dp, qpdUnit.unitId.uiPascal, dpUnit); }
        public double qvM(double qv) { return qpdUnit.convert(qv, qvUnit, qpdUnit.unitId.uiLiterPerSec); }
        public double dpM(double dp) { return qpdUnit.convert(dp, dpUnit, qpdUnit.unitId.uiPascal); }
    }

    internal unsafe class RadiatorCalc : CalcImpl
    {
        public double n = 1.3, dTnom = 50, waterPerM;
        public SortedDictionary<double, double> powerPerM = new SortedDictionary<double, double>();
        public double length, height;
        public qpdUnit.unitId powerUnit = qpdUnit.unitId.uiWatt, tempUnit = qpdUnit.unitId.uiCelsius,
            volumeUnit = qpdUnit.unitId.uiLiter, massFlowUnit = qpdUnit.unitId.uiKilogramPerHour;

        protected override void read()
        {
            powerPerM.Clear();
            XElement r = product.elem("radiator");
            if (r == null) return;
            n = Num.parse((string)r.Attribute("n"), 1.3);
            dTnom = Num.parse((string)r.Attribute("dT"), 50);
            waterPerM = Num.parse((string)r.Attribute("water"));
            foreach (XElement h in r.Elements("height")) powerPerM[Num.parse((string)h.Attribute("h"))] = Num.parse((string)h.Attribute("q"));
            XElement shape = product.elem("shapeSize");
            length = product.num("length", shape == null ? 1000 : Num.parse((string)shape.Attribute("l")));
            height = product.num("height", shape == null ? powerPerM.Keys.FirstOrDefault() : Num.parse((string)shape.Attribute("h")));
        }

        public override void copyFrom(CalcImpl src)
        {
            base.copyFrom(src);
            RadiatorCalc r = (RadiatorCalc)src;
            length = r.length; height = r.height;
            powerUnit = r.powerUnit; tempUnit = r.tempUnit; volumeUnit = r.volumeUnit; massFlowUnit = r.massFlowUnit;
        }

        /// <summary>Power per metre at the nominal temperature difference for the active height (linear between heights).</summary>
        public double nominalPerM()
        {
            if (powerPerM.Count == 0) return 0;
            KeyValuePair<double, double>[] kv = powerPerM.ToArray();
            if (height <= kv[0].Key) return kv[0].Value * height / kv[0].Key;
            for (int i = 1; i < kv.Length; i++)
                if (height <= kv[i].Key)
                    return kv[i - 1].Value + (kv[i].Value - kv[i - 1].Value) * (height - kv[i - 1].Key) / (kv[i].Key - kv[i - 1].Key);
            return kv[kv.Length - 1].Value * height / kv[kv.Length - 1].Key;
        }

        /// <summary>Φ = Φnom·(ΔT/ΔTnom)^n in W.</summary>
        public double power(double dT)
        {
            if (dT <= 0) return 0;
            return nominalPerM() * length / 1000.0 * Math.Pow(dT / dTnom, n);
        }
    }
}

/// <summary>Where a drawn diagram lies in its image, and the values at its edges (presentation units).</summary>
public unsafe struct CQpdDiagram
{
    public int left;
    public int top;
    public int right;
    public int bottom;
    public double xMin;
    public double xMax;
    public double yMin;
    public double yMax;

    public static bool isPixelInsideDiagram(CQpdDiagram* d, int x, int y)
    {
        return x >= d->left && x <= d->right && y >= d->top && y <= d->bottom;
    }

    public static double xPixelToReal(CQpdDiagram* d, int x)
    {
        return d->xMin + (x - d->left) * (d->xMax - d->xMin) / Math.Max(d->right - d->left, 1);
    }

    public static double yPixelToReal(CQpdDiagram* d, int y)
    {
        return d->yMin + (d->bottom - y) * (d->yMax - d->yMin) / Math.Max(d->bottom - d->top, 1);
    }
}

public unsafe struct CQpdProductCalculator
{
    private int m_reserved;

    public static void setDiagramBkgColor(CQpdProductCalculator* p, short r, short g, short b)
    {
        NativeHeap.get<CalcImpl>(p).background = Color.FromArgb(r, g, b);
    }

    /// <summary>Reads the calculator's product from a QPD file (product id, code or size id; null for the first).</summary>
    public static bool load(CQpdProductCalculator* p, char* qpdPath, char* productId)
    {
        return NativeHeap.get<CalcImpl>(p).load(new string(qpdPath), productId == null ? null : new string(productId));
    }
}

public unsafe struct CQpdAHUCalculator
{
    private int m_reserved;

    private static AhuCalc c(CQpdAHUCalculator* p)
    {
        return NativeHeap.get<AhuCalc>(p);
    }

    public static CQpdAHUCalculator* init(CQpdAHUCalculator* p)
    {
        NativeHeap.attach(p, new AhuCalc());
        return p;
    }

    public static void end(CQpdAHUCalculator* p)
    {
        NativeHeap.release(p);
    }

    public static void reset(CQpdAHUCalculator* p)
    {
        foreach (AhuSystem s in c(p).systems.Values) s.qv = s.dp = -1;
    }

    public static void copyFrom(CQpdAHUCalculator* p, CQpdAHUCalculator* src)
    {
        c(p).copyFrom(c(src));
    }

    public static bool hasSystem(CQpdAHUCalculator* p, CQpd.systemTypeId sys)
    {
        if (sys == CQpd.systemTypeId.supplyAndExtract)
            return c(p).system(CQpd.systemTypeId.supplyAir) != null && c(p).system(CQpd.systemTypeId.extractAir) != null;
        return c(p).system(sys) != null;
    }

    public static bool hasSoundData(CQpdAHUCalculator* p, CQpd.systemTypeId sys)
    {
        AhuSystem s = c(p).system(sys);
        return s != null && s.sound.Length == 8;
    }

    public static void setOperationPoint(CQpdAHUCalculator* p, CQpd.systemTypeId sys, float qv, float dp)
    {
        setOperationPoint_asModelValue(p, sys, (float)c(p).qvM(qv), (float)c(p).dpM(dp));
    }

    public static void setOperationPoint_asModelValue(CQpdAHUCalculator* p, CQpd.systemTypeId sys, float qv_ls, float dp_pa)
    {
        AhuSystem s = c(p).system(sys);
        if (s == null) return;
        s.qv = qv_ls;
        s.dp = dp_pa;
    }

    /// <summary>The operating point in presentation units; false when none is set.</summary>
    public static bool getOperationPoint(CQpdAHUCalculator* p, CQpd.systemTypeId sys, float* qv, float* dp)
    {
        AhuSystem s = c(p).system(sys);
        if (s == null || s.qv < 0) return false;
        *qv = (float)c(p).qvP(s.qv);
        *dp = (float)c(p).dpP(s.dp);
        return true;
    }

    public static bool setQvPresentationUnit(CQpdAHUCalculator* p, short unit)
    {
        double t = 1;
        if (!qpdUnit.convert(&t, qpdUnit.unitId.uiLiterPerSec, (qpdUnit.unitId)unit)) return false;
        c(p).qvUnit = (qpdUnit.unitId)unit;
        return true;
    }

    public static bool setDpPresentationUnit(CQpdAHUCalculator* p, short unit)
    {
        double t = 1;
        if (!qpdUnit.convert(&t, qpdUnit.unitId.uiPascal, (qpdUnit.unitId)unit)) return false;
        c(p).dpUnit = (qpdUnit.unitId)unit;
        return true;
    }

    public static void setDefaultPresentationUnits(CQpdAHUCalculator* p)
    {
        c(p).qvUnit = qpdUnit.unitId.uiLiterPerSec;
        c(p).dpUnit = qpdUnit.unitId.uiPascal;
    }

    public static float qvToPresentationUnit(CQpdAHUCalculator* p, float qv_ls) { return (float)c(p).qvP(qv_ls); }
    public static float dpToPresentationUnit(CQpdAHUCalculator* p, float dp_pa) { return (float)c(p).dpP(dp_pa); }
    public static float qvFromPresentationUnit(CQpdAHUCalculator* p, float qv) { return (float)c(p).qvM(qv); }
    public static float dpFromPresentationUnit(CQpdAHUCalculator* p, float dp) { return (float)c(p).dpM(dp); }

    /// <summary>Lowest and highest total pressure of the stepless fan at the flow (presentation units).</summary>
    public static bool getDpTotLimitsStepless(CQpdAHUCalculator* p, CQpd.systemTypeId sys, float qv, float* min, float* max)
    {
        AhuCalc a = c(p);
        AhuSystem s = a.system(sys);
        if (s == null || s.dpMax == null) return false;
        double q = Math.Max(s.qvMin, Math.Min(s.qvMax, a.qvM(qv)));
        *min = (float)a.dpP(Math.Max(0, s.dpMin.at(q)));
        *max = (float)a.dpP(Math.Max(0, s.dpMax.at(q)));
        return true;
    }

    /// <summary>Sound power level per octave band 63..8000 Hz at the operating point (fan laws), dB.</summary>
    public static bool soundPower(CQpdAHUCalculator* p, CQpd.systemTypeId sys, float* lw)
    {
        AhuSystem s = c(p).system(sys);
        if (s == null || s.sound.Length != 8) return false;
        double[] v = s.qv < 0 ? s.sound : s.soundAt(s.qv, s.dp);
        for (int i = 0; i < 8; i++) lw[i] = (float)v[i];
        return true;
    }

    /// <summary>The qv-dp diagram of the system as PNG (owned by the calculator until the next drawing).</summary>
    public static byte* drawTechDiagramPng(CQpdAHUCalculator* p, CQpd.systemTypeId sys, short w, short h, CQpdDiagram* dg, int* size)
    {
        AhuCalc a = c(p);
        AhuSystem s = a.system(sys);
        if (s == null || s.dpMax == null) return null;
        double top = 0;
        for (int i = 0; i <= 20; i++) top = Math.Max(top, s.dpMax.at(s.qvMin + (s.qvMax - s.qvMin) * i / 20));
        using (Chart ch = new Chart(w, h, a.background, 0, Chart.nice(a.qvP(s.qvMax * 1.1)), 0, Chart.nice(a.dpP(top * 1.1)),
            new string(qpdUnit.label(a.qvUnit)), new string(qpdUnit.label(a.dpUnit))))
        {
            ch.curve(q => a.dpP(s.dpMax.at(a.qvM(q))), a.qvP(s.qvMin), a.qvP(s.qvMax), Color.RoyalBlue);
            ch.curve(q => a.dpP(s.dpMin.at(a.qvM(q))), a.qvP(s.qvMin), a.qvP(s.qvMax), Color.SteelBlue, 1f);
            if (s.qv >= 0) ch.point(a.qvP(s.qv), a.dpP(s.dp), Color.Red);
            ch.fill(dg);
            return a.result(ch.png(), size);
        }
    }

    /// <summary>The sound spectrum (8 octave bands) at the operating point as PNG bars of the colour.</summary>
    public static byte* drawSoundSpectrumPng(CQpdAHUCalculator* p, CQpd.systemTypeId sys, int r, int g, int b, short w, short h, int* size)
    {
        float* lw = stackalloc float[8];
        if (!soundPower(p, sys, lw)) return null;
        AhuCalc a = c(p);
        double top = 0;
        for (int i = 0; i < 8; i++) top = Math.Max(top, lw[i]);
        using (Chart ch = new Chart(w, h, a.background, 0, 8, 0, Chart.nice(top * 1.1), "Hz", "dB"))
        using (Brush br = new SolidBrush(Color.FromArgb(r, g, b)))
        {
            for (int i = 0; i < 8; i++)
            {
                float x0 = ch.xp(i + 0.15), x1 = ch.xp(i + 0.85), y = ch.yp(lw[i]);
                ch.g.FillRectangle(br, x0, y, x1 - x0, ch.yp(0) - y);
            }
            return a.result(ch.png(), size);
        }
    }
}

public unsafe struct CQpdPumpCalculator
{
    private int m_reserved;

    private static PumpCalc c(CQpdPumpCalculator* p)
    {
        return NativeHeap.get<PumpCalc>(p);
    }

    public static CQpdPumpCalculator* init(CQpdPumpCalculator* p)
    {
        NativeHeap.attach(p, new PumpCalc());
        return p;
    }

    public static void end(CQpdPumpCalculator* p)
    {
        NativeHeap.release(p);
    }

    public static void reset(CQpdPumpCalculator* p)
    {
        PumpCalc pc = c(p);
        pc.qv1 = pc.dp1 = pc.qv2 = pc.dp2 = -1;
    }

    public static void copyFrom(CQpdPumpCalculator* p, CQpdPumpCalculator* src)
    {
        c(p).copyFrom(c(src));
    }

    public static bool hasCurveData(CQpdPumpCalculator* p)
    {
        return c(p).curve != null;
    }

    /// <summary>The pump's operating point on its curve (presentation units).</summary>
    public static void setOperationPoint(CQpdPumpCalculator* p, float qv, float dp)
    {
        setOperationPoint_asModelValue(p, (float)c(p).qvM(qv), (float)c(p).dpM(dp));
    }

    public static void setOperationPoint_asModelValue(CQpdPumpCalculator* p, float qv_ls, float dp_pa)
    {
        c(p).qv1 = qv_ls;
        c(p).dp1 = dp_pa;
    }

    /// <summary>The network's required point (presentation units).</summary>
    public static void setOperationPoint2(CQpdPumpCalculator* p, float qv, float dp)
    {
        setOperationPoint2_asModelValue(p, (float)c(p).qvM(qv), (float)c(p).dpM(dp));
    }

    public static void setOperationPoint2_asModelValue(CQpdPumpCalculator* p, float qv_ls, float dp_pa)
    {
        c(p).qv2 = qv_ls;
        c(p).dp2 = dp_pa;
    }

    public static bool setQvPresentationUnit(CQpdPumpCalculator* p, short unit)
    {
        double t = 1;
        if (!qpdUnit.convert(&t, qpdUnit.unitId.uiLiterPerSec, (qpdUnit.unitId)unit)) return false;
        c(p).qvUnit = (qpdUnit.unitId)unit;
        return true;
    }

    public static bool setDpPresentationUnit(CQpdPumpCalculator* p, short unit)
    {
        double t = 1;
        if (!qpdUnit.convert(&t, qpdUnit.unitId.uiPascal, (qpdUnit.unitId)unit)) return false;
        c(p).dpUnit = (qpdUnit.unitId)unit;
        return true;
    }

    public static void setDefaultPresentationUnits(CQpdPumpCalculator* p)
    {
        c(p).qvUnit = qpdUnit.unitId.uiLiterPerSec;
        c(p).dpUnit = qpdUnit.unitId.uiKiloPascal;
    }

    public static float qvToPresentationUnit(CQpdPumpCalculator* p, float qv_ls) { return (float)c(p).qvP(qv_ls); }
    public static float dpToPresentationUnit(CQpdPumpCalculator* p, float dp_pa) { return (float)c(p).dpP(dp_pa); }
    public static float qvFromPresentationUnit(CQpdPumpCalculator* p, float qv) { return (float)c(p).qvM(qv); }
    public static float dpFromPresentationUnit(CQpdPumpCalculator* p, float dp) { return (float)c(p).dpM(dp); }

    /// <summary>
    /// Where the network curve through (qv, dp), dp = k·qv², meets the pump curve (presentation units).
    /// False without curve data or when they do not meet within the curve.
    /// </summary>
    public static bool findCurvePointForNetwork(CQpdPumpCalculator* p, float qv, float dp, float* qvC, float* dpC)
    {
        PumpCalc pc = c(p);
        double q = pc.qvM(qv), d = pc.dpM(dp);
        if (pc.curve == null || q <= 0) return false;
        double k = d / (q * q);
        // a + b·x + c·x² = k·x²  =>  (c-k)·x² + b·x + a = 0
        double A = pc.curve.c - k, B = pc.curve.b, Cc = pc.curve.a;
        double x;
        if (Math.Abs(A) < 1e-12) x = -Cc / B;
        else
        {
            double disc = B * B - 4 * A * Cc;
            if (disc < 0) return false;
            double r1 = (-B + Math.Sqrt(disc)) / (2 * A), r2 = (-B - Math.Sqrt(disc)) / (2 * A);
            x = Math.Max(r1, r2);
        }
        if (x <= 0 || x > pc.qvMax) return false;
        *qvC = (float)pc.qvP(x);
        *dpC = (float)pc.dpP(pc.curve.at(x));
        return true;
    }

    /// <summary>The pump curve with the operating points as PNG (owned by the calculator until the next drawing).</summary>
    public static byte* drawTechDiagramPng(CQpdPumpCalculator* p, short w, short h, CQpdDiagram* dg, int* size)
    {
        PumpCalc pc = c(p);
        if (pc.curve == null) return null;
        using (Chart ch = new Chart(w, h, pc.background, 0, Chart.nice(pc.qvP(pc.qvMax * 1.05)), 0, Chart.nice(pc.dpP(pc.curve.at(0) * 1.1)),
            new string(qpdUnit.label(pc.qvUnit)), new string(qpdUnit.label(pc.dpUnit))))
        {
            ch.curve(q => pc.dpP(pc.curve.at(pc.qvM(q))), 0, pc.qvP(pc.qvMax), Color.RoyalBlue);
            if (pc.qv2 > 0)
            {
                double k = pc.dp2 / (pc.qv2 * pc.qv2);
                ch.curve(q => pc.dpP(k * pc.qvM(q) * pc.qvM(q)), 0, pc.qvP(Math.Min(pc.qvMax, Math.Sqrt(pc.curve.at(0) * 1.1 / k))), Color.Gray, 1f);
                ch.point(pc.qvP(pc.qv2), pc.dpP(pc.dp2), Color.DarkOrange);
            }
            if (pc.qv1 >= 0) ch.point(pc.qvP(pc.qv1), pc.dpP(pc.dp1), Color.Red);
            ch.fill(dg);
            return pc.result(ch.png(), size);
        }
    }
}

public unsafe struct CQpdRadiatorCalculator
{
    private int m_reserved;

    private static RadiatorCalc c(CQpdRadiatorCalculator* p)
    {
        return NativeHeap.get<RadiatorCalc>(p);
    }

    public static CQpdRadiatorCalculator* init(CQpdRadiatorCalculator* p)
    {
        NativeHeap.attach(p, new RadiatorCalc());
        return p;
    }

    public static void end(CQpdRadiatorCalculator* p)
    {
        NativeHeap.release(p);
    }

    public static void reset(CQpdRadiatorCalculator* p)
    {
        c(p).reload();
    }

    public static void copyFrom(CQpdRadiatorCalculator* p, CQpdRadiatorCalculator* src)
    {
        c(p).copyFrom(c(src));
    }

    private static bool setUnit(CQpdRadiatorCalculator* p, short unit, qpdUnit.unitId model, ref qpdUnit.unitId field)
    {
        double t = 1;
        if (!qpdUnit.convert(&t, model, (qpdUnit.unitId)unit)) return false;
        field = (qpdUnit.unitId)unit;
        return true;
    }

    public static bool setPowerPresentationUnit(CQpdRadiatorCalculator* p, short unit)
    {
        return setUnit(p, unit, qpdUnit.unitId.uiWatt, ref c(p).powerUnit);
    }

    public static bool setTemperaturePresentationUnit(CQpdRadiatorCalculator* p, short unit)
    {
        if ((qpdUnit.unitId)unit == qpdUnit.unitId.uiKelvin) { c(p).tempUnit = qpdUnit.unitId.uiKelvin; return true; }
        return setUnit(p, unit, qpdUnit.unitId.uiCelsius, ref c(p).tempUnit);
    }

    public static bool setVolumePresentationUnit(CQpdRadiatorCalculator* p, short unit)
    {
        return setUnit(p, unit, qpdUnit.unitId.uiCubicMeters, ref c(p).volumeUnit);
    }

    public static bool setMassFlowPresentationUnit(CQpdRadiatorCalculator* p, short unit)
    {
        return setUnit(p, unit, qpdUnit.unitId.uiKilogramPerSec, ref c(p).massFlowUnit);
    }

    /// <summary>Active size: length (width) and height in mm.</summary>
    public static void setActiveSize(CQpdRadiatorCalculator* p, short width_mm, short height_mm)
    {
        c(p).length = width_mm;
        c(p).height = height_mm;
    }

    /// <summary>Heat output at the temperature difference (K) in the power presentation unit.</summary>
    public static float power(CQpdRadiatorCalculator* p, float dT)
    {
        RadiatorCalc r = c(p);
        return (float)qpdUnit.convert(r.power(dT), qpdUnit.unitId.uiWatt, r.powerUnit);
    }

    /// <summary>Water content of the active size in the volume presentation unit.</summary>
    public static float waterVolume(CQpdRadiatorCalculator* p)
    {
        RadiatorCalc r = c(p);
        return (float)qpdUnit.convert(r.waterPerM * r.length / 1000.0 / 1000.0, qpdUnit.unitId.uiCubicMeters, r.volumeUnit);
    }

    /// <summary>Water mass flow for a power (W) with the water cooled by dTwater (K): m = Φ / (cp·ΔT).</summary>
    public static float massFlow(CQpdRadiatorCalculator* p, float power_W, float dTwater)
    {
        RadiatorCalc r = c(p);
        return (float)qpdUnit.convert(power_W / (4187.0 * Math.Max(dTwater, 0.1)), qpdUnit.unitId.uiKilogramPerSec, r.massFlowUnit);
    }

    /// <summary>Power against temperature difference from dT1 to dT2 (K) as PNG (owned by the calculator until the next drawing).</summary>
    public static byte* drawPowerDiagramPng(CQpdRadiatorCalculator* p, float dT1, float dT2, short w, short h, CQpdDiagram* dg, int* size)
    {
        RadiatorCalc r = c(p);
        if (r.powerPerM.Count == 0) return null;
        double pTop = qpdUnit.convert(r.power(dT2), qpdUnit.unitId.uiWatt, r.powerUnit);
        using (Chart ch = new Chart(w, h, r.background, dT1, dT2, 0, Chart.nice(pTop * 1.1), "K", new string(qpdUnit.label(r.powerUnit))))
        {
            ch.curve(t => qpdUnit.convert(r.power(t), qpdUnit.unitId.uiWatt, r.powerUnit), dT1, dT2, Color.OrangeRed);
            ch.fill(dg);
            return r.result(ch.png(), size);
        }
    }
}
