/*
 * Collects text-attribute records, each pairing a display text with a tag, converting millimetre
 * positions and heights to feet and shifting the insertion point by an offset that depends on an
 * alignment code. It follows the same code groups as CText2D but stores a horizontal and a
 * vertical alignment flag separately and converts the height without reducing it. Both overloads
 * append to one list exposed through textAttributeList.
 */
using System;
using System.Collections.Generic;

namespace Welvidor.SymbolUtils.Geometry
{

    class CTextAttribute2D
    {

        /// <summary>
        /// Filled by both overloads in call order and exposed directly through textAttributeList.
        /// </summary>
        List<Creation.CTextAttribute> m_textAttributeList;

        public CTextAttribute2D()
        {
            m_textAttributeList = new List<Creation.CTextAttribute>();
        }

        public List<Creation.CTextAttribute> textAttributeList
        {
            get
            {
                return m_textAttributeList;
            }
        }

        /// <summary>
        /// Adds an attribute whose horizontal alignment comes from the first switch and vertical
        /// alignment from the second; a null text, tag, position or direction returns false and
        /// adds nothing. Example: text "AB", height 10, code 6 gives centre and middle alignment,
        /// an x shift of -0.6*10*2 = -12 and a y shift of -0.35*10 = -3.5.
        /// </summary>
        public bool newTextAttribute(string text, string tag, double height, Autodesk.Revit.DB.XYZ position, Autodesk.Revit.DB.XYZ directionX, Autodesk.Revit.DB.XYZ directionY, Int16 textAlignFlag)
        {


            Autodesk.Revit.DB.TextAlignFlags currentTextAlignFlags;
            Autodesk.Revit.DB.TextAlignFlags subAlignFlag;

            double xInterval;
            double yInterval;
            int nCount;
            Creation.CTextAttribute textAttribute = null;

            if ((text != null) && (tag != null) && (position != null) && (directionX != null) && (directionY != null))
            {
                xInterval = 0;

                yInterval = 0;

                nCount = text.Length;


                // Codes 0, 4, 8, 16 are left with no shift; 2, 6, 10, 18 are centre, shifted left
                // by 0.6 of the height per character; 1, 5, 9, 17, 32 and any other code are right
                // with no shift.
                switch (textAlignFlag)
                {
                    case 0:
                    case 4:
                    case 8:
                    case 16:
                        currentTextAlignFlags = Autodesk.Revit.DB.TextAlignFlags.TEF_ALIGN_LEFT;
                        break;

                    case 2:
                    case 6:
                    case 10:
                    case 18:
                        currentTextAlignFlags = Autodesk.Revit.DB.TextAlignFlags.TEF_ALIGN_CENTER;
                        xInterval = -0.6 * height * nCount;
                        break;

                    case 1:
                    case 5:
                    case 9:
                    case 17:
                    case 32:
                        {
                            xInterval = 0;
                            currentTextAlignFlags = Autodesk.Revit.DB.TextAlignFlags.TEF_ALIGN_RIGHT;
                            break;
                        }
                    default:
                        {
                            xInterval = 0;
                            currentTextAlignFlags = Autodesk.Revit.DB.TextAlignFlags.TEF_ALIGN_RIGHT;
                            break;
                        }
                }

                // Codes 0 to 2 and 4 to 6 are middle-aligned and lowered by 0.35 of the height; 8
                // to 10 and 32 are bottom and 16 to 18 top, both with no vertical shift; any other
                // code falls back to bottom.
                switch (textAlignFlag)
                {
                    case 0:
                    case 1:
                    case 2:
                    case 4:
                    case 5:
                    case 6:
                        subAlignFlag = Autodesk.Revit.DB.TextAlignFlags.TEF_ALIGN_MIDDLE;
                        yInterval = -0.35 * height;
                        break;

                    case 8:
                    case 9:
                    case 10:
                    case 32:
                        subAlignFlag = Autodesk.Revit.DB.TextAlignFlags.TEF_ALIGN_BOTTOM;
                        break;

                    case 16:
                    case 17:
                    case 18:
                        subAlignFlag = Autodesk.Revit.DB.TextAlignFlags.TEF_ALIGN_TOP;
                        break;

                    default:
                        subAlignFlag = Autodesk.Revit.DB.TextAlignFlags.TEF_ALIGN_BOTTOM;
                        break;
                }




                // Offsets are applied in millimetres before the point is converted; both alignment
                // flags and the tag travel with the record.
                textAttribute = new Creation.CTextAttribute(Utility.CUnit.mmTofeetXYZ(new Autodesk.Revit.DB.XYZ(position.X + xInterval, position.Y + yInterval, position.Z)), directionX, directionY, Utility.CUnit.mmTofeet(height), currentTextAlignFlags, subAlignFlag, text, tag);


                if (textAttribute != null)
                {
                    m_textAttributeList.Add(textAttribute);
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }

        }

        /// <summary>
        /// Variant without an alignment code: right and bottom alignment, with the point raised by
        /// four fifths of the height, e.g. 8 for height 10.
        /// </summary>
        public bool newTextAttribute(string text, string tag, double height, Autodesk.Revit.DB.XYZ position, Autodesk.Revit.DB.XYZ directionX, Autodesk.Revit.DB.XYZ directionY)
        {
            Creation.CTextAttribute textAttribute;

            textAttribute = null;

            if ((text != null) && (tag != null) && (position != null) && (directionX != null) && (directionY != null))
            {

                textAttribute = new Creation.CTextAttribute(Utility.CUnit.mmTofeetXYZ(new Autodesk.Revit.DB.XYZ(position.X, position.Y + (4 * height / 5), position.Z)), directionX, directionY, Utility.CUnit.mmTofeet(height), Autodesk.Revit.DB.TextAlignFlags.TEF_ALIGN_RIGHT, Autodesk.Revit.DB.TextAlignFlags.TEF_ALIGN_BOTTOM, text, tag);


                if (textAttribute != null)
                {
                    m_textAttributeList.Add(textAttribute);
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }

        }

    }
}
