// Plain stand-in of the native product-data core: units (ids, labels, conversion, decimals) and the
// enums of the product-data layer (CQpd). TorviLix's unitId, systemTypeId and partClassId carry the
// same numbers.
using System;
using System.Collections.Generic;
using QpdCore;

public static unsafe class qpdUnit
{
    public enum unitId : short
    {
        uiInvalid = 0,
        uiLiterPerSec = 1,
        uiCubicMeterPerSec = 2,
        uiCubicMeterPerHour = 3,
        /// <summary>velocity, m/s (the name the callers give the velocity unit)</summary>
        uiCubicMeterPerSecSq = 4,
        uiPascal = 5,
        uiKiloPascal = 6,
        uiMm = 7,
        uiMeter = 8,
        uiLpA = 9,
        wLp = 10,
        uiKilogram = 11,
        uiKilogramPerSec = 12,
        uiKilogramPerHour = 13,
        uiWatt = 14,
        uiKiloWatt = 15,
        uiCelsius = 16,
        uiKelvin = 17,
        uiCubicMeters = 18,
        uiLiter = 19,
    }

    /// <summary>label, quantity (units of one quantity convert into each other), factor to the base unit, decimals.</summary>
    private static readonly Dictionary<unitId, Tuple<string, int, double, int>> s_units = new Dictionary<unitId, Tuple<string, int, double, int>>
    {
        { unitId.uiLiterPerSec, Tuple.Create("l/s", 1, 0.001, 1) },
        { unitId.uiCubicMeterPerSec, Tuple.Create("m³/s", 1, 1.0, 3) },
        { unitId.uiCubicMeterPerHour, Tuple.Create("m³/h", 1, 1.0 / 3600.0, 0) },
        { unitId.uiCubicMeterPerSecSq, Tuple.Create("m/s", 2, 1.0, 2) },
        { unitId.uiPascal, Tuple.Create("Pa", 3, 1.0, 0) },
        { unitId.uiKiloPascal, Tuple.Create("kPa", 3, 1000.0, 2) },
        { unitId.uiMm, Tuple.Create("mm", 4, 0.001, 0) },
        { unitId.uiMeter, Tuple.Create("m", 4, 1.0, 2) },
        { unitId.uiLpA, Tuple.Create("dB(A)", 5, 1.0, 0) },
        { unitId.wLp, Tuple.Create("dB", 6, 1.0, 0) },
        { unitId.uiKilogram, Tuple.Create("kg", 7, 1.0, 1) },
        { unitId.uiKilogramPerSec, Tuple.Create("kg/s", 8, 1.0, 3) },
        { unitId.uiKilogramPerHour, Tuple.Create("kg/h", 8, 1.0 / 3600.0, 0) },
        { unitId.uiWatt, Tuple.Create("W", 9, 1.0, 0) },
        { unitId.uiKiloWatt, Tuple.Create("kW", 9, 1000.0, 2) },
        { unitId.uiCelsius, Tuple.Create("°C", 10, 1.0, 1) },
        { unitId.uiKelvin, Tuple.Create("K", 11, 1.0, 1) },
        { unitId.uiCubicMeters, Tuple.Create("m³", 12, 1.0, 3) },
        { unitId.uiLiter, Tuple.Create("l", 12, 0.001, 1) },
    };

    /// <summary>Decimals to show a value in the unit: the unit's own, more for small values.</summary>
    public static int countOfDecimalPlaces(double value, unitId unit)
    {
        Tuple<string, int, double, int> u;
        if (!s_units.TryGetValue(unit, out u)) return 0;
        int d = u.Item4;
        double a = Math.Abs(value);
        while (a > 0 && d < 6 && a * Math.Pow(10, d) < 10) d++;
        return d;
    }

    public static bool isValid(unitId unit)
    {
        return s_units.ContainsKey(unit);
    }

    public static char* label(unitId unit)
    {
        Tuple<string, int, double, int> u;
        return StaticText.get(s_units.TryGetValue(unit, out u) ? u.Item1 : "");
    }

    /// <summary>Converts a value between two units of one quantity; false if they differ.</summary>
    public static bool convert(double* value, unitId from, unitId to)
    {
        Tuple<string, int, double, int> a, b;
        if (!s_units.TryGetValue(from, out a) || !s_units.TryGetValue(to, out b) || a.Item2 != b.Item2) return false;
        *value = *value * a.Item3 / b.Item3;
        return true;
    }

    internal static double convert(double value, unitId from, unitId to)
    {
        convert(&value, from, to);
        return value;
    }
}

public static class CQpd
{
    /// <summary>The processes a product's diagrams and operating points belong to.</summary>
    public enum processId : short
    {
        undefined = 0,
        airSupply = 1,
        airExtract = 2,
        airSupplyExtract = 3,
        liquid = 4,
        package = 5,
        heating = 6,
        cooling = 7,
    }

    public enum systemTypeId : short
    {
        undefined = 0,
        supplyAir = 1,
        extractAir = 2,
        supplyAndExtract = 3,
    }

    /// <summary>The part classes of the dictionary (MagiQpd.ddq), by their ids.</summary>
    public enum partClassId : short
    {
        pcUndefined = 0,
        acs = 201,
        actc = 202,
        acrd = 203,
        fd = 204,
        sc = 205,
        chb = 206,
        gdt = 207,
        acrv = 208,
        fcu = 209,
        fan = 210,
        odc = 211,
        ahu = 220,
        ahup = 221,
        rad = 301,
        rcp = 302,
        hcd = 303,
        wpt = 309,
        pmp = 310,
        vlv = 311,
        mfd = 319,
        spr = 320,
        gdv = 341,
        gcm = 342,
        apl = 501,
        lgt = 502,
        apu = 504,
        peq = 601,
        swp = 701,
        swc = 702,
        owl = 703,
    }
}
