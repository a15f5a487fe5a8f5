/*
 * Collects text-note creation data, turning a millimetre position and height into feet and
 * shifting the insertion point by an offset chosen from an alignment code. Both newTextNote
 * overloads add to the same list, which textNoteDataList exposes directly, so entries accumulate
 * across calls in call order.
 */
using System;
using System.Collections.Generic;

namespace Welvidor.SymbolUtils.Geometry
{
    class CText2D
    {

        private Autodesk.Revit.DB.Document m_familyDocument;

        /// <summary>
        /// Filled in call order by both overloads; nothing here removes entries.
        /// </summary>
        List<Creation.TextNoteCreationData> m_textNoteList;

        public CText2D()
        {
            m_textNoteList = new List<Creation.TextNoteCreationData>();
        }

        public List<Creation.TextNoteCreationData> textNoteDataList
        {
            get
            {
                return m_textNoteList;
            }
        }



        /// <summary>
        /// Adds note data whose horizontal alignment and x shift come from the first switch and y
        /// shift from the second. Any null text, position or direction returns false without
        /// adding. Example: text "ABC", height 10, code 2 gives a drawn height of 9, an x shift of
        /// -0.7*9*3 = -18.9 and a y shift of 1.25*9 = 11.25, with centre alignment.
        /// </summary>
        public bool newTextNote(string text, double height, Autodesk.Revit.DB.XYZ position, Autodesk.Revit.DB.XYZ directionX, Autodesk.Revit.DB.XYZ directionY, Int16 textAlignFlag)
        {
            double checkingHeight;
            double xInterval;
            double yInterval;

            Autodesk.Revit.DB.TextAlignFlags currentTextAlignFlags;

            int nCount;
            Creation.TextNoteCreationData textNoteData = null;


            if ((text != null) && (position != null) && (directionX != null) && (directionY != null))
            {

                // The note is stored at 90% of the given height, and every offset except the
                // left-aligned x shift is measured from this reduced value.
                checkingHeight = 0.9 * height; //목(6)의 90%의 폭으로 문자를 그림.

                xInterval = 0;
                yInterval = 0;

                nCount = text.Length;

                // Codes 0, 4, 8, 16 map to left, 2, 6, 10, 18 to centre, and 1, 5, 9, 17, 32 or
                // any other value to right. The x shift grows with the character count; e.g. left
                // with height 10 and three characters moves x by -0.6.
                switch (textAlignFlag)
                {
                    case 0:
                    case 4:
                    case 8:
                    case 16:
                        {
                            xInterval = -0.02 * height * nCount;
                            currentTextAlignFlags = Autodesk.Revit.DB.TextAlignFlags.TEF_ALIGN_LEFT;
                            break;
                        }
                    case 2:
                    case 6:
                    case 10:
                    case 18:
                        {
                            xInterval = -0.7 * checkingHeight * nCount;
                            currentTextAlignFlags = Autodesk.Revit.DB.TextAlignFlags.TEF_ALIGN_CENTER;
                            break;
                        }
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
                            currentTextAlignFlags = Autodesk.Revit.DB.TextAlignFlags.TEF_ALIGN_RIGHT;
                            xInterval = 0;
                            break;
                        }
                }

                // Vertical shift by code group: 4 to 6 raise by 1.5, 0 to 2 by 1.25, 8 to 10 and
                // 32 by 0.75, and 16 to 18 or any other code by 0.25 times the reduced height.
                switch (textAlignFlag)
                {
                    case 4:
                    case 5:
                    case 6:
                        {
                            yInterval = 1.5 * checkingHeight;
                            break;
                        }
                    case 0:
                    case 1:
                    case 2:
                        {
                            yInterval = 1.25 * checkingHeight;
                            break;
                        }
                    case 8:
                    case 9:
                    case 10:
                    case 32:
                        {
                            yInterval = 0.75 * checkingHeight;
                            break;
                        }
                    case 16:
                    case 17:
                    case 18:
                        {
                            yInterval = 0.25 * checkingHeight;
                            break;
                        }
                    default:
                        {
                            yInterval = 0.25 * checkingHeight;
                            break;
                        }
                }

                // Offsets are added in millimetres before the point is converted; the direction
                // vectors pass unchanged since they carry no length.
                textNoteData = new Creation.TextNoteCreationData(Utility.CUnit.mmTofeetXYZ(new Autodesk.Revit.DB.XYZ(position.X + xInterval, position.Y + yInterval, position.Z)), directionX, directionY, Utility.CUnit.mmTofeet(checkingHeight), currentTextAlignFlags, text);


                if (textNoteData != null)
                {
                    m_textNoteList.Add(textNoteData);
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
        /// Right-aligned variant with no alignment code: the note keeps the full height, and its
        /// point is raised by four fifths of it, e.g. 4 for height 5.
        /// </summary>
        public bool newTextNote(string text, double height, Autodesk.Revit.DB.XYZ position, Autodesk.Revit.DB.XYZ directionX, Autodesk.Revit.DB.XYZ directionY)
        {
            Creation.TextNoteCreationData textNoteData;

            textNoteData = null;

            if ((text != null) && (position != null) && (directionX != null) && (directionY != null))
            {
                textNoteData = new Creation.TextNoteCreationData(Utility.CUnit.mmTofeetXYZ(new Autodesk.Revit.DB.XYZ(position.X, position.Y + (4 * height / 5), position.Z)), directionX, directionY, Utility.CUnit.mmTofeet(height), Autodesk.Revit.DB.TextAlignFlags.TEF_ALIGN_RIGHT, text);


                if (textNoteData != null)
                {
                    m_textNoteList.Add(textNoteData);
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
