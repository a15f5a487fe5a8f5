using System;

namespace TorviLix {

// The TorviLix enums. Their numbers are those of the native side they are cast to (qpdUnit.unitId,
// CQpd.systemTypeId, CQpd.partClassId, CQpdProductSearch.dataSourceId) and of the dictionary
// MagiQpd.ddq (disciplines, properties). Names that stand for one thing are aliases of one member.

public enum unitId : short {
  uiInvalid = 0,
  uiLiterPerSec = 1,
  uiCubicMeterPerSec = 2,
  uiCubicMeterPerHour = 3,
  uiCubicMeterPerSecSq = 4,   // velocity, m/s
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
  uiLiter = 19
}

public enum systemTypeId : short {
  SYSTEM_TYPE_UNDEFINED = 0,
  supplyAir = 1,
  SYSTEM_TYPE_SUPPLY = supplyAir,
  SUPPLY_SYSTEM = supplyAir,
  SUPPLY_AIR = supplyAir,
  SupplyAir = supplyAir,
  extractAir = 2,
  SYSTEM_TYPE_EXTRACT = extractAir,
  EXTRACT_SYSTEM = extractAir,
  EXTRACT_AIR = extractAir,
  Exhaust = extractAir,
  SUPPLY_AND_EXTRACT_SYSTEM = 3
}

// CQpd.processId; 006 names the processes in several schemes: the flow processes, the AHU systems,
// the localized groups (Supply, Exhaust, Ventilation, General, Heating), the unit groups (airLookup,
// ventilationPartFilter, airproduct) and the clickable diagrams (shell, tailpipe, element).
public enum processId : short {
  undefinedProcess = 0,
  UNKNOWN = undefinedProcess,
  AIR_SUPPLY_FLOW = 1,
  SUPPLY_AIR = AIR_SUPPLY_FLOW,
  Supply = AIR_SUPPLY_FLOW,
  airLookup = AIR_SUPPLY_FLOW,
  shell = AIR_SUPPLY_FLOW,
  AIR_EXTRACT_FLOW = 2,
  EXTRACT_AIR = AIR_EXTRACT_FLOW,
  Exhaust = AIR_EXTRACT_FLOW,
  ventilationPartFilter = AIR_EXTRACT_FLOW,
  tailpipe = AIR_EXTRACT_FLOW,
  AIR_SUPPLYEXTRACT_FLOW = 3,
  Ventilation = AIR_SUPPLYEXTRACT_FLOW,
  airproduct = AIR_SUPPLYEXTRACT_FLOW,
  LIQUID_FLOW = 4,
  General = LIQUID_FLOW,
  PACKAGE_FLOW = 5,
  HEATING = 6,
  Heating = HEATING,
  element = HEATING,
  Cooling = 7
}

public enum partClassId : short {
  pcUndefined = 0,
  acs = 201,    // supply air terminal (FAM_DUSR)
  actc = 202,   // extract air terminal
  acrd = 203,   // flow damper
  fd = 204,     // fire damper
  sc = 205,     // silencer
  chb = 206,    // chilled beam (FAM_CHBM)
  gdt = 207,    // outdoor air terminal
  acrv = 208,   // exhaust air terminal
  fcu = 209,    // fan coil
  fan = 210,
  odc = 211,    // other duct component
  ahu = 220,
  ahup = 221,   // AHU block of an AHU selection
  rad = 301,    // radiator
  rcp = 302,    // cooling panel
  hcd = 303,    // heating/cooling device
  wpt = 309,    // water point
  pmp = 310,    // pump
  vlv = 311,    // valve
  mfd = 319,    // manifold
  spr = 320,    // sprinkler
  gdv = 341,    // gas device
  gcm = 342,    // gas component
  apl = 501,    // appliance
  lgt = 502,    // light
  apu = 504,    // auxiliary power unit
  peq = 601,    // power equipment
  swp = 701,    // sewer point
  swc = 702,    // sewer component
  owl = 703     // outdoor well
}

public enum disciplineId : short {
  disUndefined = 0,
  disVentilation = 1,
  disWater = 2,
  disSewer = 3,
  disGas = 4,
  disElectrical = 5
}

public enum dataSourceIds : short {
  standardDb = 0,
  userDb = 1,
  partDataValidation = 2
}

public enum propertyId : int {
  manufacturer = 1,
  productCode = 2,
  description = 3,
  partClass = 4,
  productGroup = 5,
  size = 6,
  connectionSize = 7,
  length = 8,
  width = 9,
  height = 10,
  weight = 11,
  airFlow = 12,
  pressureDrop = 13,
  heatingPower = 14,
  coolingPower = 15,
  soundLevel = 16,
  electricPower = 17,
  voltage = 18,
  kFactor = 19,
  pipeSize = 20
}

public enum searchCriteriaId : int {
  scManufacturer = propertyId.manufacturer,
  scConnectionSize = propertyId.connectionSize,
  scLength = propertyId.length,
  scWidth = propertyId.width,
  scHeight = propertyId.height,
  scAirFlow = propertyId.airFlow,
  scPressureDrop = propertyId.pressureDrop,
  scHeatingPower = propertyId.heatingPower,
  scCoolingPower = propertyId.coolingPower
}

}  // namespace
