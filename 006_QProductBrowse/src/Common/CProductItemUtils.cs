/*
 * Tells product items apart by their part class (flow products, radiators, pumps, AHUs, pipe
 * components), fetches the calculator of an item's product through the searcher of the calling
 * thread with the active presentation units applied, names an item's default process and preview
 * file, and sorts search items by code (description when there is no code), numbers by value.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using TorviLix;
using QProductBrowse.QProductBrowserForm.QProductBrowseThreading;

namespace QProductBrowse.Common
{
  internal class CProductItemUtils : IComparer<CProductSearchItem>
  {
    static readonly partClassId[] sm_flowClasses = { partClassId.acs, partClassId.actc, partClassId.acrd, partClassId.fd, partClassId.sc,
      partClassId.chb, partClassId.gdt, partClassId.acrv, partClassId.odc, partClassId.vlv };
    static readonly partClassId[] sm_pipeComponentClasses = { partClassId.vlv, partClassId.mfd, partClassId.gcm, partClassId.swc };

    static CProductSearch searcher
    {
      get { return CThreadManager.instance.productSearcherByThread(Thread.CurrentThread); }
    }

    public static bool isFlowProductItem(CProductSearchItem psi)
    {
      return psi != null && Array.IndexOf(sm_flowClasses, psi.pcId()) >= 0;
    }

    public static bool isPipeComponentProductItem(CProductSearchItem psi)
    {
      return psi != null && Array.IndexOf(sm_pipeComponentClasses, psi.pcId()) >= 0;
    }

    public static bool isRadiatorProductItem(CProductSearchItem psi)
    {
      return psi != null && (psi.pcId() == partClassId.rad || psi.pcId() == partClassId.rcp);
    }

    public static bool isPumpProductItem(CProductSearchItem psi)
    {
      return psi != null && psi.pcId() == partClassId.pmp;
    }

    public static bool isAHUProductItem(CProductSearchItem psi)
    {
      return psi != null && psi.pcId() == partClassId.ahu;
    }

    public static bool getAhuProductOf(CProductSearchItem psi, ref CAHUCalculator apc)
    {
      bool done = searcher.getAhuProductOf(ref psi, ref apc);
      if (apc != null)
        apc.applyActivePresentationUnits();
      return done;
    }

    public static bool getFlowProductOf(CProductSearchItem psi, ref CFlowProductCalculator fpc)
    {
      bool done = searcher.getFlowProductOf(ref psi, ref fpc);
      if (fpc != null)
        fpc.applyActivePresentationUnits();
      return done;
    }

    public static bool getPumpProductOf(CProductSearchItem psi, ref CPumpCalculator ppc)
    {
      bool done = searcher.getPumpProductOf(ref psi, ref ppc);
      if (ppc != null)
        ppc.applyActivePresentationUnits();
      return done;
    }

    public static bool getRadiatorProductOf(CProductSearchItem psi, ref CRadiatorCalculator rpc)
    {
      bool done = searcher.getRadiatorProductOf(ref psi, ref rpc);
      if (rpc != null)
        rpc.applyActivePresentationUnits();
      return done;
    }

    /// <summary>
    /// Supply and outdoor air terminals supply air, extract and exhaust ones extract air, other flow
    /// products in ventilation carry both, the rest liquid; radiators and pumps heat, AHUs supply air.
    /// </summary>
    public static processId defaultProcessIdOf(CProductSearchItem psi)
    {
      partClassId pc = psi.pcId();
      if (isFlowProductItem(psi))
      {
        if (pc == partClassId.acs || pc == partClassId.gdt)
          return processId.AIR_SUPPLY_FLOW;
        if (pc == partClassId.actc || pc == partClassId.acrv)
          return processId.AIR_EXTRACT_FLOW;
        if (CProductSearch.disciplineOfPartClass(pc) == disciplineId.disVentilation)
          return processId.AIR_SUPPLYEXTRACT_FLOW;
        return processId.LIQUID_FLOW;
      }
      if (isRadiatorProductItem(psi) || isPumpProductItem(psi))
        return processId.HEATING;
      if (isAHUProductItem(psi))
        return processId.SUPPLY_AIR;
      return processId.undefinedProcess;
    }

    /// <summary>The preview of a family and of its sizes: "&lt;part class&gt;_&lt;family id&gt;.png".</summary>
    public static string previewFileName(CProductSearchItem psi)
    {
      string[] f = psi.id.Split(';');
      return ((short)psi.pcId()).ToString() + "_" + (f.Length > 4 ? f[4] : psi.code) + ".png";
    }

    public int Compare(CProductSearchItem x, CProductSearchItem y)
    {
      string a = string.IsNullOrEmpty(x.code) ? x.desc : x.code;
      string b = string.IsNullOrEmpty(y.code) ? y.desc : y.code;
      return compareNames(a, b);
    }

    /// <summary>Names compared part by part: numbers by value, the rest without case ("DSR-80" before "DSR-100").</summary>
    public static int compareNames(string a, string b)
    {
      string[] pa = System.Text.RegularExpressions.Regex.Split(a ?? "", @"(\d+(?:\.\d+)?)");
      string[] pb = System.Text.RegularExpressions.Regex.Split(b ?? "", @"(\d+(?:\.\d+)?)");
      for (int i = 0; i < pa.Length && i < pb.Length; i++)
      {
        double da, db;
        int c = (i % 2 == 1 && double.TryParse(pa[i], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out da)
                 && double.TryParse(pb[i], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out db))
          ? da.CompareTo(db) : string.Compare(pa[i], pb[i], StringComparison.OrdinalIgnoreCase);
        if (c != 0)
          return c;
      }
      return pa.Length.CompareTo(pb.Length);
    }
  }
}
