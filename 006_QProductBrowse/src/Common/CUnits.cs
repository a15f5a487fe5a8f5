/*
 * Holds the unit chosen for each quantity (air and liquid flow, velocity and pressure drop, plus
 * length, sound level, mass, power, temperature and volume), and every new instance starts from
 * fixed defaults. One shared instance is created on first read of current. The convert methods
 * choose the air or liquid unit by processId and build a fresh default instance to learn the
 * default unit. They then pass both units to TorviLix.CUnits.convertValue, which changes the
 * value in place. The ToString methods choose the unit the same way and get their decimal count
 * from solveDecimalCount.
 */
using System;
using TorviLix;

namespace QProductBrowse.Common
{
  /// <summary>
  /// Class to store default settings of all units.
  /// </summary>
  public class CUnits : ICloneable
  {
    #region Fields

    /// <summary>
    /// Backing field for current; it stays null until current is first read.
    /// </summary>
    static private CUnits sm_current;
    unitId m_airQvUnitId;
    unitId m_airVeUnitId;
    unitId m_airDpUnitId;
    unitId m_lengthUnitId;
    unitId m_liqQvUnitId;
    unitId m_liqDpUnitId;
    unitId m_liqVeUnitId;
    unitId m_lpUnitId;
    unitId m_massUnitId;
    unitId m_powerUnitId;
    unitId m_tempUnitId;
    unitId m_volUnitId;
    /// <summary>
    /// Optional source of per-discipline decimal counts; initDefaults never sets it, so it is null
    /// unless a caller assigns it.
    /// </summary>
    IUnitDecimals m_unitDecimals;

    #endregion Fields

    #region Constructors

    /// <summary>
    /// Constructor
    /// </summary>
    public CUnits()
    {
      // Every new instance therefore describes the default units, and the convert methods depend
      // on this when they build one to find the default unit.
      initDefaults();
    }

    #endregion Constructors

    /// <summary>
    /// The same object is returned to all callers, so a unit set through current changes what every
    /// other user of current sees.
    /// </summary>
    public static CUnits current
    {
      get
      {
        if (sm_current == null)
          sm_current = new CUnits();
        return sm_current;
      }
    }

    #region IClone

    #region Properties

    public unitId airQvUnitId
    {
      get
      {
        return m_airQvUnitId;
      }
      set
      {
        m_airQvUnitId = value;
      }
    }

    public unitId airVeUnitId
    {
      get
      {
        return m_airVeUnitId;
      }
      set
      {
        m_airVeUnitId = value;
      }
    }

    public unitId airDpUnitId
    {
      get
      {
        return m_airDpUnitId;
      }
      set
      {
        m_airDpUnitId = value;
      }
    }

    public unitId lengthUnitId
    {
      get
      {
        return m_lengthUnitId;
      }
      set
      {
        m_lengthUnitId = value;
      }
    }

    public unitId liqQvUnitId
    {
      get
      {
        return m_liqQvUnitId;
      }
      set
      {
        m_liqQvUnitId = value;
      }
    }

    public unitId liqDpUnitId
    {
      get
      {
        return m_liqDpUnitId;
      }
      set
      {
        m_liqDpUnitId = value;
      }
    }

    public unitId liqVeUnitId
    {
      get
      {
        return m_liqVeUnitId;
      }
      set
      {
        m_liqVeUnitId = value;
      }
    }

    public unitId lpUnitId
    {
      get
      {
        return m_lpUnitId;
      }
      set
      {
        m_lpUnitId = value;
      }
    }

    public unitId massUnitId
    {
      get
      {
        return m_massUnitId;
      }
      set
      {
        m_massUnitId = value;
      }
    }

    public unitId powerUnitId
    {
      get
      {
        return m_powerUnitId;
      }
      set
      {
        m_powerUnitId = value;
      }
    }

    public unitId tempUnitId
    {
      get
      {
        return m_tempUnitId;
      }
      set
      {
        m_tempUnitId = value;
      }
    }

    public unitId volUnitId
    {
      get
      {
        return m_volUnitId;
      }
      set
      {
        m_volUnitId = value;
      }
    }

    public IUnitDecimals unitDecimals
    {
      get
      {
        return m_unitDecimals;
      }
      set
      {
        m_unitDecimals = value;
      }
    }

    #endregion Properties

    /// <summary>
    /// The new instance starts with defaults, and every field is then overwritten, so the result
    /// matches this one; unitDecimals is shared by reference, not duplicated.
    /// </summary>
    public virtual object Clone()
    {
      CUnits _units = new CUnits();
      _units.airQvUnitId = airQvUnitId;
      _units.airVeUnitId = airVeUnitId;
      _units.airDpUnitId = airDpUnitId;
      _units.lengthUnitId = lengthUnitId;
      _units.liqQvUnitId = liqQvUnitId;
      _units.liqDpUnitId = liqDpUnitId;
      _units.liqVeUnitId = liqVeUnitId;
      _units.lpUnitId = lpUnitId;
      _units.massUnitId = massUnitId;
      _units.powerUnitId = powerUnitId;
      _units.tempUnitId = tempUnitId;
      _units.volUnitId = volUnitId;
      _units.unitDecimals = unitDecimals;
      return _units;
    }

    #endregion IClone

    /// <summary>
    /// Convert external volume value to internal unit (if toDefault == false) and vice versa (if toDefault == true).
    /// </summary>
    public bool convertQvUnits(processId process, bool toDefault, ref double value)
    {
      // This fresh instance supplies only the default unit, so changing initDefaults changes the
      // target of every conversion.
      CUnits _defaultUnits = new CUnits();

      unitId _selectedUnitId = unitId.uiInvalid;
      unitId _defaultUnitId = unitId.uiInvalid;

      // Only airLookup, ventilationPartFilter and airproduct use the air units; every other
      // process, including any newly added processId, uses the liquid units.
      if ((process == processId.airLookup) || (process == processId.ventilationPartFilter) || (process == processId.airproduct))
      {
        _defaultUnitId = _defaultUnits.airQvUnitId;
        _selectedUnitId = airQvUnitId;
      }
      else
      {
        _defaultUnitId = _defaultUnits.liqQvUnitId;
        _selectedUnitId = liqQvUnitId;
      }
      
      // If toDefault is true, the value goes from the selected unit to the default unit; if false,
      // it goes from the default to the selected unit. The value is changed in place, and the
      // result of convertValue is returned unchanged.
      return TorviLix.CUnits.convertValue(ref value, toDefault ? _selectedUnitId : _defaultUnitId, toDefault ? _defaultUnitId : _selectedUnitId);
    }

    /// <summary>
    /// Convert external pressure drop value to internal unit (if toDefault == false) and vice versa (if toDefault == true).
    /// </summary>
    public bool convertDpUnits(processId process, bool toDefault, ref double value)
    {
      // The default pressure-drop units differ: uiPascal for air and uiKiloPascal for liquid. The
      // same selected unit may therefore convert differently depending on the process.
      CUnits _defaultUnits = new CUnits();

      unitId _selectedUnitId = unitId.uiInvalid;
      unitId _defaultUnitId = unitId.uiInvalid;

      if ((process == processId.airLookup) || (process == processId.ventilationPartFilter) || (process == processId.airproduct))
      {
        _defaultUnitId = _defaultUnits.airDpUnitId;
        _selectedUnitId = airDpUnitId;
      }
      else
      {
        _defaultUnitId = _defaultUnits.liqDpUnitId;
        _selectedUnitId = liqDpUnitId;
      }

      return TorviLix.CUnits.convertValue(ref value, toDefault ? _selectedUnitId : _defaultUnitId, toDefault ? _defaultUnitId : _selectedUnitId);
    }

    /// <summary>
    /// Convert external velocity value to internal unit (if toDefault == false) and vice versa (if toDefault == true).
    /// </summary>
    public bool convertVeUnits(processId process, bool toDefault, ref double value)
    {
      // The same in-place pattern is used for velocity, with the air and liquid velocity units as
      // the pair.
      CUnits _defaultUnits = new CUnits();

      unitId _selectedUnitId = unitId.uiInvalid;
      unitId _defaultUnitId = unitId.uiInvalid;

      if ((process == processId.airLookup) || (process == processId.ventilationPartFilter) || (process == processId.airproduct))
      {
        _defaultUnitId = _defaultUnits.airVeUnitId;
        _selectedUnitId = airVeUnitId;
      }
      else
      {
        _defaultUnitId = _defaultUnits.liqVeUnitId;
        _selectedUnitId = liqVeUnitId;
      }

      return TorviLix.CUnits.convertValue(ref value, toDefault ? _selectedUnitId : _defaultUnitId, toDefault ? _defaultUnitId : _selectedUnitId);
    }

    /// <summary>
    /// Convert value to string.
    /// </summary>
    public string qvToString(processId process, double value)
    {
      // The value is formatted as given and is not converted; only the decimal count depends on
      // the selected unit.
      unitId _unit = unitId.uiInvalid;
      switch (process)
      {
        case processId.airproduct:
        case processId.ventilationPartFilter:
        case processId.airLookup:
          _unit = airQvUnitId;
          break;
        default:
          _unit = liqQvUnitId;
          break;
      }
      // This repeats the air test from the switch, and the two must stay in step so that the
      // chosen unit and its discipline agree.
      bool _isViva = ((process == processId.airLookup) || (process == processId.ventilationPartFilter) || (process == processId.airproduct));
      int _decimals = solveDecimalCount(_isViva, _unit); 
      // For example, with 2 decimals, 1.2345 gives "1.23". The decimal separator follows the
      // current culture.
      return (value.ToString(String.Format("F{0}", _decimals)));
    }

    /// <summary>
    /// Convert value to string.
    /// </summary>
    public string dpToString(processId process, double value)
    {
      unitId _unit = unitId.uiInvalid;
      switch (process)
      {
        case processId.airproduct:
        case processId.ventilationPartFilter:
        case processId.airLookup:
          _unit = airDpUnitId;
          break;
        default:          
          _unit = liqDpUnitId;
          break;
      }
      // The same air test as in the switch selects ventilation or water decimals.
      bool _isViva = ((process == processId.airLookup) || (process == processId.ventilationPartFilter) || (process == processId.airproduct));
      int _decimals = solveDecimalCount(_isViva, _unit);      
      return (value.ToString(String.Format("F{0}", _decimals)));
    }

    /// <summary>
    /// Convert value to string.
    /// </summary>
    public string veToString(processId process, double value)
    {
      unitId _unit = unitId.uiInvalid;
      switch (process)
      {
        case processId.airproduct:
        case processId.ventilationPartFilter:
        case processId.airLookup:
          _unit = airVeUnitId;
          break;
        default:
          _unit = liqVeUnitId;
          break;
      }

      // This must match the switch cases above; otherwise the velocity unit would be looked up
      // under the wrong discipline.
      bool _isViva = ((process == processId.airLookup) || (process == processId.ventilationPartFilter) || (process == processId.airproduct));
      int _decimals = solveDecimalCount(_isViva, _unit); 
      return (value.ToString(String.Format("F{0}", _decimals)));
    }

    #region Protected and private functions

    /// <summary>
    /// Initialize all default units.
    /// </summary>
    private void initDefaults()
    {
      // These values are both the starting units of each new instance and the default side of
      // every conversion.
      airQvUnitId = unitId.uiLiterPerSec;
      airVeUnitId = unitId.uiCubicMeterPerSecSq;
      airDpUnitId = unitId.uiPascal;
      lengthUnitId = unitId.uiMm;
      liqQvUnitId = unitId.uiLiterPerSec;
      liqDpUnitId = unitId.uiKiloPascal;
      liqVeUnitId = unitId.uiCubicMeterPerSecSq;
      lpUnitId = unitId.uiLpA;
      massUnitId = unitId.uiKilogram;
      powerUnitId = unitId.uiWatt;
      tempUnitId = unitId.uiCelsius;
      volUnitId = unitId.uiCubicMeters;
    }

    /// <summary>
    /// Method get the right amount of decimals for request unit
    /// </summary>
    /// <param name="isVentilation">Hvac discipline</param>
    /// <param name="unit">The unit that decimals is returned for</param>
    private int solveDecimalCount(bool isVentilation, unitId unit)
    {
      // If no decimal source is assigned, the library's default count for the unit is used.
      if (unitDecimals == null)
        return TorviLix.CUnits.defaultCountOfDecimal(unit);

      int _count = 0;
      // Air processes map to disVentilation and all others to disWater, matching the callers' air
      // test.
      disciplineId _disId = (isVentilation ? disciplineId.disVentilation : disciplineId.disWater);
      // If getDecimalCount returns false, _count is ignored and the code falls back to the library
      // default.
      if (unitDecimals.getDecimalCount(_disId, unit, out _count))
      {
        return _count;
      }
      return TorviLix.CUnits.defaultCountOfDecimal(unit);
    }

    #endregion Protected and private functions
  }
}
