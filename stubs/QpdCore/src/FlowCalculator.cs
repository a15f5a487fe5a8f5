// Plain stand-in of the native product-data core: the flow-product calculator of TorviLix (air
// terminals, dampers, silencers, valves: products with one or more <flow> elements, one per process).
// A flow element gives q = k·√Δp (l/s, Pa), the flow range, the allowed total-pressure range and an
// octave-band sound power spectrum at soundDp; with adj="pos:k,..." the product has an adjustment
// (k per position, linear between positions); with velocity="1" the diagram's x axis is the velocity
// in the connection (m/s) instead of the flow. Presentation units as for the other calculators.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Xml.Linq;
using QpdCore;
using UnmanagedLib;

namespace QpdCore
{
    internal class FlowProcess
    {
        public CQpd.processId id;
        public double k, qvMin, qvMax, dpMin, dpMax, soundDp, area;
        public double[] sound = new double[0];
        public SortedDictionary<double, double> adj = new SortedDictionary<double, double>();
        public bool velocity;
        public double qv = -1, dp = -1;
        public qpdUnit.unitId qvUnit = qpdUnit.unitId.uiLiterPerSec, dpUnit = qpdUnit.unitId.uiPascal, veUnit = qpdUnit.unitId.uiCubicMeterPerSecSq;

        /// <summary>k at an adjustment position (linear between positions, held at the ends).</summary>
        public double kAt(double pos)
        {
            KeyValuePair<double, double>[] a = adj.ToArray();
            if (pos <= a[0].Key) return a[0].Value;
            for (int i = 1; i < a.Length; i++)
                if (pos <= a[i].Key) return a[i - 1].Value + (a[i].Value - a[i - 1].Value) * (pos - a[i - 1].Key) / (a[i].Key - a[i - 1].Key);
            return a[a.Length - 1].Value;
        }

        /// <summary>The position whose k lets qv through at dp; false outside the positions.</summary>
        public bool posOf(double qv, double dp, out double pos)
        {
            pos = 0;
            if (qv <= 0 || dp <= 0) return false;
            double kn = qv / Math.Sqrt(dp);
            KeyValuePair<double, double>[] a = adj.ToArray();
            for (int i = 1; i < a.Length; i++)
            {
                double k0 = a[i - 1].Value, k1 = a[i].Value;
                if (kn >= Math.Min(k0, k1) && kn <= Math.Max(k0, k1))
                {
                    pos = k1 == k0 ? a[i].Key : a[i - 1].Key + (a[i].Key - a[i - 1].Key) * (kn - k0) / (k1 - k0);
                    return true;
                }
            }
            return false;
        }

        public double kMin { get { return adj.Count > 0 ? adj.Values.Min() : k; } }
        public double kMax { get { return adj.Count > 0 ? adj.Values.Max() : k; } }

        /// <summary>Lw per band at the point: Lw = Lw0 + 25·log(dp/soundDp).</summary>
        public double[] soundAt(double p)
        {
            return sound.Select(s => s + 25 * Math.Log10(Math.Max(p, 1e-6) / soundDp)).ToArray();
        }

        // presentation <-> model; x is flow, or velocity for velocity-based processes
        public double xP(double q) { return velocity ? qpdUnit.convert(q / 1000.0 / area, qpdUnit.unitId.uiCubicMeterPerSecSq, veUnit) : qpdUnit.convert(q, qpdUnit.unitId.uiLiterPerSec, qvUnit); }
        public double xM(double x) { return velocity ? qpdUnit.convert(x, veUnit, qpdUnit.unitId.uiCubicMeterPerSecSq) * area * 1000.0 : qpdUnit.convert(x, qvUnit, qpdUnit.unitId.uiLiterPerSec); }
        public double dpP(double p) { return qpdUnit.convert(p, qpdUnit.unitId.uiPascal, dpUnit); }
        public double dpM(double p) { return qpdUnit.convert(p, dpUnit, qpdUnit.unitId.uiPascal); }
    }

    internal unsafe class FlowCalc : CalcImpl
    {
        public List<FlowProcess> processes = new List<FlowProcess>();

        protected override void read()
        {
            processes.Clear();
            int pc = product.doc.partClassId;
            XElement cs = product.elem("ductSize") ?? product.elems("connector").FirstOrDefault();
            double d = cs == null ? 0 : Num.parse((string)cs.Attribute("d")) / 1000.0;
            double area = cs == null ? 0 : d > 0 ? Math.PI / 4 * d * d : Num.parse((string)cs.Attribute("w")) / 1000.0 * Num.parse((string)cs.Attribute("h")) / 1000.0;
            foreach (XElement f in product.elems("flow"))
            {
                FlowProcess p = new FlowProcess
                {
                    id = processOf((string)f.Attribute("process"), pc),
                    k = Num.parse((string)f.Attribute("k"), 1),
                    qvMin = Num.parse((string)f.Attribute("qvMin")),
                    qvMax = Num.parse((string)f.Attribute("qvMax"), 1),
                    dpMin = Num.parse((string)f.Attribute("dpMin")),
                    dpMax = Num.parse((string)f.Attribute("dpMax"), 1),
                    sound = Num.list((string)f.Attribute("sound")),
                    soundDp = Num.parse((string)f.Attribute("soundDp"), 1),
                    velocity = (string)f.Attribute("velocity") == "1" && area > 0,
                    area = area,
                };
                foreach (string pk in ((string)f.Attribute("adj") ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                    p.adj[Num.parse(pk.Split(':')[0])] = Num.parse(pk.Split(':').Last());
                processes.Add(p);
            }
        }

        /// <summary>The process a flow element belongs to: its process attribute, else by the part class.</summary>
        private static CQpd.processId processOf(string name, int pc)
        {
            switch (name)
            {
                case "supply": return CQpd.processId.airSupply;
                case "extract": return CQpd.processId.airExtract;
                case "air": return CQpd.processId.airSupplyExtract;
                case "liquid": return CQpd.processId.liquid;
                case "package": return CQpd.processId.package;
            }
            if (pc == 201 || pc == 207) return CQpd.processId.airSupply;
            if (pc == 202 || pc == 208) return CQpd.processId.airExtract;
            return Ddq.standard.partClass(pc)?.discipline == 1 ? CQpd.processId.airSupplyExtract : CQpd.processId.liquid;
        }

        public FlowProcess process(short id)
        {
            return processes.FirstOrDefault(x => (short)x.id == id);
        }

        public override void copyFrom(CalcImpl src)
        {
            base.copyFrom(src);
            foreach (FlowProcess s in ((FlowCalc)src).processes)
            {
                FlowProcess p = process((short)s.id);
                if (p == null) continue;
                p.qv = s.qv; p.dp = s.dp;
                p.qvUnit = s.qvUnit; p.dpUnit = s.dpUnit; p.veUnit = s.veUnit;
            }
        }
    }
}

public unsafe struct CQpdFlowProductCalculator
{
    private int m_reserved;

    private static FlowCalc c(CQpdFlowProductCalculator* p)
    {
        return NativeHeap.get<FlowCalc>(p);
    }

    private static FlowProcess pr(CQpdFlowProductCalculator* p, short process)
    {
        return c(p).process(process);
    }

    public static CQpdFlowProductCalculator* init(CQpdFlowProductCalculator* p)
    {
        NativeHeap.attach(p, new FlowCalc());
        return p;
    }

    public static void end(CQpdFlowProductCalculator* p)
    {
        NativeHeap.release(p);
    }

    public static void reset(CQpdFlowProductCalculator* p)
    {
        foreach (FlowProcess f in c(p).processes) f.qv = f.dp = -1;
    }

    public static void copyFrom(CQpdFlowProductCalculator* p, CQpdFlowProductCalculator* src)
    {
        c(p).copyFrom(c(src));
    }

    /// <summary>The processes with a diagram, written to ids (at most max); returns their count.</summary>
    public static int processIdsForDiagram(CQpdFlowProductCalculator* p, short* ids, int max)
    {
        List<FlowProcess> l = c(p).processes;
        for (int i = 0; i < l.Count && i < max; i++) ids[i] = (short)l[i].id;
        return l.Count;
    }

    private static bool setUnit(CQpdFlowProductCalculator* p, short process, short unit, qpdUnit.unitId model, int which)
    {
        FlowProcess f = pr(p, process);
        double t = 1;
        if (f == null || !qpdUnit.convert(&t, model, (qpdUnit.unitId)unit)) return false;
        if (which == 0) f.qvUnit = (qpdUnit.unitId)unit;
        else if (which == 1) f.dpUnit = (qpdUnit.unitId)unit;
        else f.veUnit = (qpdUnit.unitId)unit;
        return true;
    }

    public static bool setQvPresentationUnit(CQpdFlowProductCalculator* p, short process, short unit) { return setUnit(p, process, unit, qpdUnit.unitId.uiLiterPerSec, 0); }
    public static bool setDpPresentationUnit(CQpdFlowProductCalculator* p, short process, short unit) { return setUnit(p, process, unit, qpdUnit.unitId.uiPascal, 1); }
    public static bool setVePresentationUnit(CQpdFlowProductCalculator* p, short process, short unit) { return setUnit(p, process, unit, qpdUnit.unitId.uiCubicMeterPerSecSq, 2); }

    /// <summary>The operating point in model units (l/s, or m/s for a velocity-based process, and Pa).</summary>
    public static void setOperationPoint_asModelValue(CQpdFlowProductCalculator* p, short process, float qv, float dp)
    {
        FlowProcess f = pr(p, process);
        if (f == null) return;
        f.qv = f.velocity ? qv * f.area * 1000.0 : qv;
        f.dp = dp;
    }

    /// <summary>The operating point in model units (l/s, Pa), the velocity taken from the given connection (mm).</summary>
    public static void setOperationPoint_asModelValueCs(CQpdFlowProductCalculator* p, short process, float qv_ls, float dp_pa, float width, float height)
    {
        FlowProcess f = pr(p, process);
        if (f == null) return;
        double a = height > 0 ? width / 1000.0 * height / 1000.0 : Math.PI / 4 * width / 1000.0 * width / 1000.0;
        if (a > 0 && f.velocity) f.area = a;
        f.qv = qv_ls;
        f.dp = dp_pa;
    }

    public static bool isVelocityBasedModelled(CQpdFlowProductCalculator* p, short process)
    {
        FlowProcess f = pr(p, process);
        return f != null && f.velocity;
    }

    public static bool hasSoundData(CQpdFlowProductCalculator* p, short process)
    {
        FlowProcess f = pr(p, process);
        return f != null && f.sound.Length == 8;
    }

    public static bool hasAdjustment(CQpdFlowProductCalculator* p, short process)
    {
        FlowProcess f = pr(p, process);
        return f != null && f.adj.Count > 1;
    }

    public static float qvToPresentationUnit(CQpdFlowProductCalculator* p, short process, float qv) { FlowProcess f = pr(p, process); return f == null ? 0 : (float)qpdUnit.convert(qv, qpdUnit.unitId.uiLiterPerSec, f.qvUnit); }
    public static float qvFromPresentationUnit(CQpdFlowProductCalculator* p, short process, float qv) { FlowProcess f = pr(p, process); return f == null ? 0 : (float)qpdUnit.convert(qv, f.qvUnit, qpdUnit.unitId.uiLiterPerSec); }
    public static float dpToPresentationUnit(CQpdFlowProductCalculator* p, short process, float dp) { FlowProcess f = pr(p, process); return f == null ? 0 : (float)f.dpP(dp); }
    public static float dpFromPresentationUnit(CQpdFlowProductCalculator* p, short process, float dp) { FlowProcess f = pr(p, process); return f == null ? 0 : (float)f.dpM(dp); }

    /// <summary>
    /// Total pressure the product can take at x (flow or velocity, presentation units): its own curve
    /// (q/k)² without adjustment, the curves of the closed and open positions with one, within dpMin..dpMax.
    /// </summary>
    public static bool getDpTotLimits(CQpdFlowProductCalculator* p, short process, float x, float* min, float* max)
    {
        FlowProcess f = pr(p, process);
        if (f == null) return false;
        double q = f.xM(x);
        double lo = Math.Pow(q / f.kMax, 2), hi = Math.Pow(q / f.kMin, 2);
        *min = (float)f.dpP(Math.Min(Math.Max(lo, f.dpMin), f.dpMax));
        *max = (float)f.dpP(Math.Max(Math.Min(hi, f.dpMax), f.dpMin));
        return true;
    }

    /// <summary>The pressure range the diagram allows at x (presentation units): dpMin..dpMax inside the flow range.</summary>
    public static bool getDpDgrLimits(CQpdFlowProductCalculator* p, short process, float x, float* min, float* max)
    {
        FlowProcess f = pr(p, process);
        if (f == null) return false;
        double q = f.xM(x);
        if (q < f.qvMin || q > f.qvMax) return false;
        return getDpTotLimits(p, process, x, min, max);
    }

    /// <summary>The flow (or velocity) and pressure ranges of the product's diagram (presentation units).</summary>
    public static void getDiagramRange(CQpdFlowProductCalculator* p, short process, float* xMin, float* xMax, float* dpMin, float* dpMax)
    {
        FlowProcess f = pr(p, process);
        if (f == null) return;
        *xMin = (float)f.xP(f.qvMin);
        *xMax = (float)f.xP(f.qvMax);
        *dpMin = (float)f.dpP(f.dpMin);
        *dpMax = (float)f.dpP(f.dpMax);
    }

    /// <summary>The adjustment position that gives dp at x (presentation units); false outside the positions.</summary>
    public static bool getAdjPos(CQpdFlowProductCalculator* p, short process, float x, float dp, float* pos, bool limitToRange)
    {
        FlowProcess f = pr(p, process);
        double ps;
        if (f == null || f.adj.Count < 2) return false;
        if (!f.posOf(f.xM(x), f.dpM(dp), out ps))
        {
            if (!limitToRange) return false;
            double kn = f.xM(x) / Math.Sqrt(Math.Max(f.dpM(dp), 1e-6));
            ps = Math.Abs(kn - f.kAt(f.adj.Keys.First())) < Math.Abs(kn - f.kAt(f.adj.Keys.Last())) ? f.adj.Keys.First() : f.adj.Keys.Last();
        }
        *pos = (float)ps;
        return true;
    }

    /// <summary>Total pressure at x with the adjustment at pos (presentation units).</summary>
    public static bool getDpTotAtAdjPos(CQpdFlowProductCalculator* p, short process, float x, float pos, float* dp)
    {
        FlowProcess f = pr(p, process);
        if (f == null || f.adj.Count < 2) return false;
        *dp = (float)f.dpP(Math.Pow(f.xM(x) / f.kAt(pos), 2));
        return true;
    }

    /// <summary>Sound power per octave band 63..8000 Hz (dB) at the total pressure dp (Pa).</summary>
    public static bool getSoundPower(CQpdFlowProductCalculator* p, short process, float qv, float dp, float* lw)
    {
        FlowProcess f = pr(p, process);
        if (f == null || f.sound.Length != 8) return false;
        double[] v = f.soundAt(dp);
        for (int i = 0; i < 8; i++) lw[i] = (float)v[i];
        return true;
    }

    /// <summary>A-weighted sound pressure level of a spectrum in a room of 10 m² Sabine: LwA - 4 dB (Lp10A).</summary>
    public static float LpA(float* lw, int n)
    {
        double[] a = { -26.2, -16.1, -8.6, -3.2, 0, 1.2, 1.0, -1.1 };
        double s = 0;
        for (int i = 0; i < n && i < 8; i++) s += Math.Pow(10, (lw[i] + a[i]) / 10);
        return s <= 0 ? 0 : (float)(10 * Math.Log10(s) - 4);
    }

    /// <summary>The x-dp diagram of the process as PNG (owned by the calculator until the next drawing).</summary>
    public static byte* drawTechDiagramPng(CQpdFlowProductCalculator* p, short process, short w, short h, CQpdDiagram* dg, int* size)
    {
        FlowCalc fc = c(p);
        FlowProcess f = fc.process(process);
        if (f == null) return null;
        string xl = new string(qpdUnit.label(f.velocity ? f.veUnit : f.qvUnit));
        using (Chart ch = new Chart(w, h, fc.background, 0, Chart.nice(f.xP(f.qvMax) * 1.1), 0, Chart.nice(f.dpP(f.dpMax) * 1.1), xl, new string(qpdUnit.label(f.dpUnit))))
        {
            double x0 = f.xP(f.qvMin), x1 = f.xP(f.qvMax);
            ch.curve(x => f.dpP(f.dpMax), x0, x1, Color.Gray, 1f);
            ch.curve(x => f.dpP(f.dpMin), x0, x1, Color.Gray, 1f);
            foreach (double k in f.adj.Count > 1 ? f.adj.Values.ToList() : new List<double> { f.k })
                ch.curve(x => f.dpP(Math.Min(Math.Pow(f.xM(x) / k, 2), f.dpMax * 1.1)), x0, x1, Color.RoyalBlue, f.adj.Count > 1 ? 1f : 2f);
            if (f.qv >= 0) ch.point(f.xP(f.qv), f.dpP(f.dp), Color.Red);
            ch.fill(dg);
            return fc.result(ch.png(), size);
        }
    }

    /// <summary>The sound spectrum at the operating point as PNG bars of the colour.</summary>
    public static byte* drawSoundSpectrumPng(CQpdFlowProductCalculator* p, short process, int r, int g, int b, short w, short h, int* size)
    {
        FlowCalc fc = c(p);
        FlowProcess f = fc.process(process);
        if (f == null || f.sound.Length != 8) return null;
        double[] lw = f.soundAt(f.dp < 0 ? f.soundDp : f.dp);
        using (Chart ch = new Chart(w, h, fc.background, 0, 8, 0, Chart.nice(Math.Max(lw.Max(), 1) * 1.1), "Hz", "dB"))
        using (Brush br = new SolidBrush(Color.FromArgb(r, g, b)))
        {
            for (int i = 0; i < 8; i++)
            {
                float x0 = ch.xp(i + 0.15), x1 = ch.xp(i + 0.85), y = ch.yp(Math.Max(lw[i], 0));
                ch.g.FillRectangle(br, x0, y, x1 - x0, ch.yp(0) - y);
            }
            return fc.result(ch.png(), size);
        }
    }
}
