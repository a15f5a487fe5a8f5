/*
 * Builds 2D annotation content inside an open Revit family document: detail curves, filled
 * regions, text notes and attribute labels, and it can also rename the family. Each public method
 * wraps its edits in its own CTransaction. It commits when the work produced something and rolls
 * back otherwise. Curve input is first scaled by 1/scaleFactor through CSupport, then placed in
 * the view that getView picks from the family category. Exceptions from Revit calls are caught and
 * counted in m_errCount, and the latest message is kept in m_errorInfo; both are read back through
 * errCount and errInfo.
 */
using System;
using System.Collections.Generic;

using Autodesk.Revit.DB;
using Autodesk.Revit.Creation;
using Autodesk.Revit.Exceptions;

using Welvidor.RevitCommonUtils;
using Welvidor.SymbolUtils.Utility;
using Welvidor.RevitAPI.Element;

using Document = Autodesk.Revit.DB.Document;

namespace Welvidor.SymbolUtils.Creation
{
  //
  // class CAnnotation2D
  //
  class CAnnotation2D
  {
    /// <summary>
    /// Stores the family document, the flag passed to CSupport on every scaling call, and the scale
    /// divisor. A scaleFactor of 4 makes each later curve method scale geometry by 0.25.
    /// </summary>
    public CAnnotation2D (Document familyDocument, bool isAirArrow, short scaleFactor)
    {
      m_familyDocument = familyDocument;
      m_isAirArrow     = isAirArrow;
      m_scaleFactor    = scaleFactor;
      m_util           = new CSupport();
    }

    //
    // Create detail in a curve array
    //
    public bool createDetailCurves(CurveArray curveArr)
    {
      CTransaction   ts ;
      DetailCurveArray dcArr ;
      View           view;
      bool           ret = true ;

      dcArr = null;
      // Places all scaled curves of curveArr as one detail-curve array in the view from getView.
      // It returns the commit result only when at least one detail curve was made. An empty input,
      // a missing view, an empty scaled array or a Revit exception all end in rollBack's result.
      using(ts = new CTransaction(m_familyDocument, "Family Document 01")) {
        creationFamily   = m_familyDocument.FamilyCreate ;
        m_util           = new CSupport() ;

        // An empty array is rejected before start is called.
        if(curveArr.IsEmpty) { ret = ts.rollBack() ; }
        else {
          ts.start();
          // The 1.0 keeps this a floating division. With m_scaleFactor 4 it is 0.25, whereas
          // integer 1 / 4 would give 0.
          double scaleFactor = 1.0 / m_scaleFactor ;
          curveArr = m_util.getScaledCurves(curveArr, scaleFactor, m_isAirArrow, false) ;
          view     = getView() ;
          if((view != null) && (curveArr != null) && (curveArr.Size > 0)) {
            try {
              // On an exception the message is kept, the count is bumped, and dcArr stays null, so
              // the transaction is rolled back below.
              dcArr  = creationFamily.NewDetailCurveArray(view, curveArr);
            } catch (Exception err) {
              m_errorInfo  = err.Message ;
              m_errCount ++ ;
            }

            if(dcArr != null) {
              foreach(DetailCurve detCurve in dcArr) {
                // Each new detail curve whose LINE_VISIBILITY is present, writable and not already
                // 0 is set to 0. Read-only or missing parameters are left as they are.
                Parameter param = detCurve.get_Parameter(BuiltInParameter.LINE_VISIBILITY);
                if((param != null)
                && (!param.IsReadOnly)
                && (param.AsInteger() != 0)) {
                  param.Set(0);
                }
              }
            }
          }

          if(dcArr == null) { ret = ts.rollBack(); }
          else {
            if(dcArr.Size == 0) { ret = ts.rollBack(); }
            else { ret = ts.commit(); }
          }
        } // if
      }
      return(ret);
    }

    //
    // Create filled regions in a curve array
    //
    public bool create2DFilledShape(List<CurveArrArray> curveArrArr)
    {
      CTransaction      ts ;
      View              view ;
      List<Element>     fregTypeList ;
      Element           fregType ;
      CurveArrArray     curveArrArr1 ;
      List<CurveLoop>   curveLoopList ;
      CurveArray        curveArr ;
      CurveLoop         curveLoop ;
      string            errStr ;
      FilledRegion      filledRegion ;
      bool              freg ;
      bool              ret ;

      fregTypeList  = null ;
      fregType      = null ;
      curveArrArr1  = null ;
      curveLoopList = null ;
      curveArr      = null ;
      curveLoop     = null ;
      errStr        = null ;
      ret           = true ;

      // Each entry in curveArrArr becomes one filled region whose boundary is the list of scaled
      // loops from that entry. All regions use the first FilledRegionType found in the document.
      using(ts = new CTransaction(m_familyDocument, "Family Document 02")) {
        creationFamily   = m_familyDocument.FamilyCreate ;
        m_util           = new CSupport() ;

        if(curveArrArr.Count > 0) {
          double scaleFactor = 1.0 / m_scaleFactor ;
          ts.start();
          view = getView() ;
          freg = false ;
          // Only the first filled region type returned is used. With none, fregType stays null and
          // the first region attempt rolls back.
          fregTypeList = CElementIter.findElements(m_familyDocument, typeof(FilledRegionType)) ;
          if(fregTypeList.Count > 0) {
            fregType = fregTypeList[0] ;
          }

          foreach(CurveArrArray acaMultiLoopCone in curveArrArr) {
            curveArrArr1  = acaMultiLoopCone ;
            // A new list is made per entry, so loops from one entry never join the next region's
            // boundary.
            curveLoopList = new List<CurveLoop>();
            
            foreach(CurveArray acaSingleLoopCone in curveArrArr1) {
              curveArr  = acaSingleLoopCone ;
              // Loops that come back null are dropped. errStr is passed by ref across all loops
              // and checked after each one.
              curveLoop = m_util.getScaledCurveLoop(curveArr, scaleFactor, m_isAirArrow, true, ref errStr);
              if (curveLoop != null) {
                curveLoopList.Add(curveLoop);
              }
              if(!String.IsNullOrEmpty(errStr)) {
                m_errorInfo = errStr;
                m_errCount++;
              }
            }

            // A missing view or region type rolls the whole transaction back and returns at once,
            // discarding regions already created in this call.
            if((view != null) && (fregType != null)) {
              try {
                filledRegion = FilledRegion.Create(m_familyDocument, fregType.Id, view.Id, curveLoopList);
                freg         = true ;
              } catch (Exception err1) {
                freg         = false ;
                m_errorInfo  = err1.Message ;
                m_errCount ++ ;
              }
            }
            else {
              return(ts.rollBack());
            }
          }

          // freg holds only the outcome of the last region. If earlier regions succeeded but the
          // last threw, everything is rolled back. If an earlier one threw and the last succeeded,
          // the successful ones are committed.
          if(freg == false) { ret = ts.rollBack(); }
          else              { ret = ts.commit(); }
        }
        else {
          ret = ts.rollBack();
        } // if
      }
      return(ret);
    }

    //
    // Create filled regions in a curve array
    //
    public bool create2DFilledShape2(List<CurveArray> curveArrArr)
    {
      CTransaction      ts ;
      View              view ;
      CurveArray        curveArr ;
      DetailCurve       dcv;
      Parameter         param;
      Parameter         param1;
      bool              ret, freg ;

      ret      = true ;
      view     = null ;
      curveArr = null ;
      
      // Instead of filled regions, draws every scaled curve of each array as a separate detail
      // curve. Each curve gets LINE_FILL_VISIBLE set to 1, and LINE_VISIBILITY set to 0 where
      // writable.
      using(ts = new CTransaction(m_familyDocument, "Family Document 02")) {
        creationFamily   = m_familyDocument.FamilyCreate ;
        m_util           = new CSupport() ;

        if(curveArrArr.Count > 0) {
          double scaleFactor = 1.0 / m_scaleFactor ;
          ts.start();
          view = getView() ;
          freg = false ;

          foreach(CurveArray acaSingleLoopCone in curveArrArr) {
            curveArr  = acaSingleLoopCone ;
            // Each array is scaled separately. A null result, like a missing view, rolls back and
            // returns immediately.
            curveArr  = m_util.getScaledCurves(curveArr, scaleFactor, m_isAirArrow, false);
            if((view != null) && (curveArr != null)) {

              foreach(Curve curv in curveArr) {
                dcv    = creationFamily.NewDetailCurve(view, curv);
                param  = dcv.get_Parameter(BuiltInParameter.LINE_FILL_VISIBLE);
                if(param != null) {
                  // freg takes the result of Set, so a failed Set can clear a value set by an
                  // earlier curve.
                  freg = param.Set(1);
                }
                param1 = dcv.get_Parameter(BuiltInParameter.LINE_VISIBILITY);
                if((param1 != null)
                && (!param1.IsReadOnly)
                && (param1.AsInteger() != 0)) {
                  param1.Set(0);
                }
                
                // A DetailLine sets freg back to true even after a failed Set. The commit below
                // depends on freg as left by the last curve.
                if(dcv is DetailLine)
                {
                    freg = true; 
                }
              } 
            }
            else {
              return(ts.rollBack()); 
            }
          }

          if(freg == false) { ret = ts.rollBack(); }
          else              { ret = ts.commit(); }
        }
        else {
          ret = ts.rollBack();
        } // if
      }
      return(ret);
    }
    
    //
    // Create text notes for the specified text string
    // Return true, if successful, else return false
    // note that the width of the text container is hard-coded to 1.08
    // times the text size times the number of characters in the container
    //
    public bool createTextNotes(List<TextNoteCreationData> textNoteDataList)
    {
      CTransaction       ts ;
      View               view;
      TextNote           txtNote ;
      TextNoteType       txtNoteType ;
      TextNoteCreationData txtNoteData ;
      short              typeIndex ;
      bool               succeed ;
      bool               ret ;
      string             typeName;
      double             ftTextSize ;
      double             containerWidth;

      txtNoteType = null ;
      txtNoteData = null ;
      txtNote     = null ;

      // Makes one text note per entry, each with its own named TextNoteType sized to that entry.
      // Only a generic annotation family with a non-empty list starts the transaction; otherwise
      // false is returned without starting.
      using(ts = new CTransaction(m_familyDocument, "Family Document 03")) {
        creationFamily   = m_familyDocument.FamilyCreate ;
        view             = getView() ;

        if(m_familyDocument.OwnerFamily.FamilyCategory.Id.IntegerValue != (int) BuiltInCategory.OST_GenericAnnotation) {
          ret = false;
        }
        else if(textNoteDataList.Count <= 0) {
          ret = false;
        }
        else {
          ts.start();
          // typeIndex starts at 1 and rises only after a note is fully styled, so type names count
          // successful notes.
          typeIndex   = 1 ;
          succeed     = false ;

          if((textNoteDataList.Count > 0)
          && (view != null)) {
            foreach(TextNoteCreationData txtData in textNoteDataList) {
              txtNoteData = txtData;
              txtNote     = creationFamily.NewTextNote(view, txtNoteData.origin,
                                                              txtNoteData.baseVec,
                                                              txtNoteData.upVec,
                                                              txtNoteData.textSize,
                                                              txtNoteData.textAlign,
                                                              txtNoteData.text);
              // Hard code width === "[1.08 * textSize * Number of Characters of the text]"
              containerWidth = 1.08 * txtNoteData.textSize * txtNoteData.text.Length;
              if(txtNote != null) {
                // Converts feet to millimetres (1 ft = 304.8 mm) and rounds to one decimal. For
                // example, 0.0082 ft becomes 2.49936 and then 2.5, naming the first type "Type 1
                // 2.5 mm".
                ftTextSize = Math.Round(txtNoteData.textSize * 304.8, 1);
                try {
                  // The first styled note renames the type it was created with. Later notes
                  // duplicate their own current type under a new name, so each styled note gets
                  // its own type.
                  if(txtNoteType == null) {
                    txtNoteType = txtNote.TextNoteType;
                    typeName    = "Type " + typeIndex + " " + ftTextSize + " mm";
                    txtNoteType.Name = typeName;
                  }
                  else {
                    typeName    = "Type " + typeIndex + " " + ftTextSize + " mm";
                    txtNoteType = (TextNoteType) txtNote.TextNoteType.Duplicate(typeName);
                  }

                  txtNoteType.get_Parameter(BuiltInParameter.TEXT_SIZE).Set(txtNoteData.textSize);
                  txtNoteType.get_Parameter(BuiltInParameter.TEXT_SCALE).Set(1);
                  txtNoteType.get_Parameter(BuiltInParameter.TEXT_WIDTH_SCALE).Set(0.0);
                  txtNote.TextNoteType = txtNoteType;
                  // containerWidth example: textSize 0.01 with text "ABCDE" gives 1.08 * 0.01 * 5
                  // = 0.054.
                  txtNote.Width = containerWidth;
                  typeIndex ++ ;
                  succeed   = true ;
                } catch (Exception err1) {
                  succeed      = false;
                  m_errorInfo  = err1.Message ;
                  m_errCount ++ ;
                }
              }
            }
          }

          // succeed reflects only the last created note. A failure on the last note rolls back all
          // notes, while an earlier failure followed by a success commits.
          if(succeed == false) { ts.rollBack(); ret = false;}
          else                 { ret = ts.commit(); }            
        }
      }
      return(ret);
    }

    //
    // Create labels for attributes
    //
    public bool createLabels(List<CTextAttribute> textAttributeList)
    {
      CTransaction    ts ;
      TextElement     textElem ;
      TextElementType txtType ;
      short           count, aindex ;
      string          param_texts ;
      double          ftTextSize ;
      FamilyParameter famParam ;
      TextElement     te ;
      CTextAttribute  txtAttribute ;
      List<Element>   teList ;
      bool            ret ;
      string          typeName;

      teList    = null ;
      textElem  = null ;
      te        = null ;
      txtType   = null ;
      famParam  = null ;
      txtAttribute = null ;

      // Expects a generic annotation family holding parameters Att0 to Att9 and text elements
      // showing those names. Each attribute takes the next AttN parameter, renames it to the tag
      // and sets its value to the text. It then relabels the matching text element, positions it
      // and gives it a sized type.
      using(ts = new CTransaction(m_familyDocument, "Family Document 03")) {
        creationFamily = m_familyDocument.FamilyCreate ;
        if(m_familyDocument.OwnerFamily.FamilyCategory.Id.IntegerValue != (int) BuiltInCategory.OST_GenericAnnotation) {
          ret = false ;
        }
        else {
          ts.start();
          count   = 0 ;
          // count advances only when AttN is found, so after a missing parameter the next
          // attribute tries the same name.
          foreach(CTextAttribute textAttribute in textAttributeList) {
            txtAttribute   = textAttribute ;
            param_texts    = "Att" + count;
            famParam       = m_familyDocument.FamilyManager.get_Parameter(param_texts);

            if(famParam != null) {
              m_familyDocument.FamilyManager.RenameParameter(famParam, txtAttribute.tag);
              m_familyDocument.FamilyManager.Set(famParam, txtAttribute.text);

              // The first text element whose text equals the parameter name gets the tag as its
              // text. If none matches, textElem stays null, and the exception from using its Id
              // below is caught and counted.
              teList = CElementIter.findElements(m_familyDocument, typeof(TextElement));
              textElem = null ;

              foreach(Element elem1 in teList) {
                te       = (TextElement) elem1;
                if(te.Text == param_texts) {
                  textElem = te ;
                  te.Text = txtAttribute.tag ;
                  break;
                }
              }

              // alpha is the angle from the X axis to baseVec measured about Z; a baseVec along +Y
              // gives π/2. The text is rotated about the Z axis through the origin, then moved by
              // the origin vector.
              double alpha = XYZ.BasisX.AngleOnPlaneTo(txtAttribute.baseVec, XYZ.BasisZ);
              XYZ   origin = txtAttribute.origin ;
              Line  axis = Line.CreateUnbound(XYZ.Zero, XYZ.BasisZ);

              try {
                ElementTransformUtils.RotateElement(m_familyDocument, textElem.Id, axis, alpha);
                ElementTransformUtils.MoveElement(m_familyDocument, textElem.Id, origin);
                ftTextSize    = Math.Round(txtAttribute.textSize * 304.8, 1) ;

                // Type naming follows createTextNotes but counts from 0, so the first label type
                // is "Type 0 …".
                if(txtType == null) {
                  txtType   = textElem.Symbol;
                  typeName  = "Type " + count + " " + ftTextSize + " mm";
                  txtType.Name = typeName;
                }
                else {
                  typeName  = "Type " + count + " " + ftTextSize + " mm";
                  txtType   = (TextElementType) textElem.Symbol.Duplicate(typeName);
                }

                txtType.get_Parameter(BuiltInParameter.TEXT_SIZE).Set(txtAttribute.textSize);
                txtType.get_Parameter(BuiltInParameter.TEXT_SCALE).Set(1);
                textElem.ChangeTypeId(txtType.Id);
                // hAlign and vAlign are cast to int and written directly into the alignment
                // parameters.
                textElem.get_Parameter(BuiltInParameter.TEXT_ALIGN_HORZ).Set((int) txtAttribute.hAlign);
                textElem.get_Parameter(BuiltInParameter.TEXT_ALIGN_VERT).Set((int) txtAttribute.vAlign);
              } catch (Exception err1) {
                m_errorInfo  = err1.Message;
                m_errCount ++ ;
              }
              // Increment to get the next param  
              count ++ ;
            }     
          }
          // Leftover template parameters are removed. With three labels placed, Att3 through Att9,
          // seven parameters, are deleted.
          aindex = count ;

          while(aindex < 10) {
            param_texts = "Att" + aindex ;
            famParam    = m_familyDocument.FamilyManager.get_Parameter(param_texts);
            m_familyDocument.FamilyManager.RemoveParameter(famParam);
            aindex ++ ;
          }
          // Commits whatever errors were caught per attribute.
          ret = ts.commit();
        }
      }

      return(ret);
    }

    //
    // Set symbol name
    public Document setSymbolName(string syName)
    {
      CTransaction   ts;
      Document       family;

      // Renames the owner family in its own transaction and returns the same document. A null name
      // skips the transaction and returns null. The commit result is not checked.
      using(ts = new CTransaction(m_familyDocument, "Family Document 04"))
      {
        if (null != syName)
        {
          ts.start();
          m_familyDocument.OwnerFamily.Name = syName;
          ts.commit();
          family = m_familyDocument;
        }
        else
        {
            family = null;
        }
      }

      return(family);
    }

    //
    // Private methods

    private View getView()
    {
        View     view ;
        List<Element> refPlaneList ;
        List<Element> genConList ;

        refPlaneList  = null ;

        // Picks the drawing view by family category. For detail components it takes the first
        // result of the views search given "Ref. Level", and for generic annotation the first
        // sheet instance. Any other category returns null, which makes the curve, region and
        // text-note methods roll back.
        if(m_familyDocument.OwnerFamily.FamilyCategory.Id.IntegerValue == (int) BuiltInCategory.OST_DetailComponents) {
          refPlaneList = CElementIter.findElements(m_familyDocument, BuiltInCategory.OST_Views, "Ref. Level") ;
          if(refPlaneList.Count > 0) {
            view = (View) refPlaneList[0];
          }
          else {
            view = null ;
          }
        }
        else if(m_familyDocument.OwnerFamily.FamilyCategory.Id.IntegerValue == (int) BuiltInCategory.OST_GenericAnnotation) {
          genConList = CElementIter.findElementInstances(m_familyDocument, BuiltInCategory.OST_Sheets);
          if(genConList.Count > 0) {
            view = (View) genConList[0];
          }
          else {
            view = null ;
          }
        }
        else {
          view = null ;
        }
        return(view);
    }

    // Data members
    private FamilyItemFactory          creationFamily ;
    /// <summary>
    /// Recreated at the start of each curve and region method; the text-note and label methods
    /// don't use it.
    /// </summary>
    private CSupport                   m_util ;
    private Document                   m_familyDocument ;
    /// <summary>
    /// The count grows across all calls on this instance and is not reset in this class.
    /// m_errorInfo keeps only the latest message.
    /// </summary>
    private int                        m_errCount ;
    private string                     m_errorInfo ;
    private CurveArray                 m_2DCurves ;
    private List<CurveArrArray>        m_2DShapes ;
    /// <summary>
    /// Used as the divisor for every curve scaling.
    /// </summary>
    private short                      m_scaleFactor ;
    private bool                       m_isAirArrow ;

    public int errCount
    {
        get { return(m_errCount);  }
    }

    public string errInfo
    {
        get { return(m_errorInfo); }
    }
  }
}
