/*
 * Holds no state; its one useful member asks qpdUnit for the default number of decimal places for
 * a unit.
 */
using System;


namespace TorviLix {

public partial class CUnits : IDisposable {

  public CUnits()
  {
  }

  ~CUnits()
  {
    Dispose(false);
  }

  private void native_dtor() {

  }

  // -----------------------------------------------------------------
  public static int  defaultCountOfDecimal(unitId unitId) {
    // A fixed 0.0 value is passed, so the result depends only on the unit.
    return qpdUnit.countOfDecimalPlaces(0.0, (qpdUnit.unitId)unitId);
  }

  private void native_pdtor() {

  }

  [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
  protected virtual void Dispose(bool disposing) {
  }

  public void Dispose() 
  {
    Dispose(true);
    GC.SuppressFinalize(this);
  }

}  // class
}  // namespace
