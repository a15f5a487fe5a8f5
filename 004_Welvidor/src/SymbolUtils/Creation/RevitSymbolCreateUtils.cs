/*
 * Holds the settings for placing a text note: an origin point, base and up direction vectors, a
 * text size, an alignment and the text itself. CTextAttribute adds a tag and separate horizontal
 * and vertical alignments. Values are set only in a constructor and read back through get-only
 * properties, so an instance does not change after creation. Each class has two constructors that
 * fill different alignment fields, and the field a constructor skips keeps its default value.
 */
using Autodesk.Revit;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.Creation;
using Autodesk.Revit.ApplicationServices;

using System;
using System.Windows;

using Welvidor.RevitCommonUtils;

namespace Welvidor.SymbolUtils.Creation
{
    class TextNoteCreationData
    {
        XYZ m_origin;
        XYZ m_baseVec;
        XYZ m_upVec;
        Double m_textSize;
        /// <summary>
        /// Filled only by the TextAlignFlags constructor; the Int16 constructor leaves it at the
        /// enum's zero value.
        /// </summary>
        TextAlignFlags m_textAlign;
        /// <summary>
        /// Filled only by the Int16 constructor; the TextAlignFlags constructor leaves it at 0.
        /// </summary>
        Int16 m_txtAlignFlag;
        String m_text;

        public TextNoteCreationData(XYZ origin, XYZ baseVec, XYZ upVec, Double textSize, Int16 textAlignFlag, String text)
        {
            m_origin = origin;
            m_baseVec = baseVec;
            m_upVec = upVec;
            m_textSize = textSize;
            m_txtAlignFlag = textAlignFlag;
            m_text = text;
        }
        public TextNoteCreationData(XYZ origin, XYZ baseVec, XYZ upVec, Double textSize, TextAlignFlags textAlign, String text)
        {
            m_origin = origin;
            m_baseVec = baseVec;
            m_upVec = upVec;
            m_textSize = textSize;
            m_textAlign = textAlign;
            m_text = text;
        }

        public XYZ origin
        {
            get
            {
                return m_origin;
            }
        }

        public XYZ baseVec
        {
            get
            {
                return m_baseVec;
            }
        }

        public XYZ upVec
        {
            get
            {
                return m_upVec;
            }
        }

        public Double textSize
        {
            get
            {
                return m_textSize;
            }
        }

        /// <summary>
        /// Reads 0 when the instance was built with the TextAlignFlags constructor, so callers need
        /// to know which constructor made the object.
        /// </summary>
        public Int16 textAlignFlag
        {
            get
            {
                return m_txtAlignFlag;
            }
        }

        public TextAlignFlags textAlign
        {
            get { return m_textAlign; }
        }

        public String text
        {
            get
            {
                return m_text;
            }
        }


    }

    class CTextAttribute
    {
        XYZ m_origin;
        XYZ m_baseVec;
        XYZ m_upVec;
        Double m_textSize;
        /// <summary>
        /// hAlign and vAlign are set only by the second constructor; the first leaves both at the
        /// enum's zero value.
        /// </summary>
        TextAlignFlags m_hAlign;
        TextAlignFlags m_vAlign;
        /// <summary>
        /// Set only by the first constructor; the second leaves it at 0.
        /// </summary>
        Int16 m_txtAlignFlag;
        String m_text;
        /// <summary>
        /// Stored as given by either constructor and returned unchanged by the tag property.
        /// </summary>
        String m_tag;

        public CTextAttribute(XYZ origin, XYZ baseVec, XYZ upVec, Double textSize, Int16 textAlignFlag, String text, String tag)
        {
            m_origin = origin;
            m_baseVec = baseVec;
            m_upVec = upVec;
            m_textSize = textSize;
            m_txtAlignFlag = textAlignFlag;
            m_text = text;
            m_tag = tag;
        }
        
        /// <summary>
        /// Takes separate horizontal and vertical alignments in place of the single Int16 flag used
        /// by the other constructor.
        /// </summary>
        public CTextAttribute(XYZ origin, XYZ baseVec, XYZ upVec, Double textSize, TextAlignFlags hAlign, TextAlignFlags vAlign, String text, String tag)
        {
            m_origin = origin;
            m_baseVec = baseVec;
            m_upVec = upVec;
            m_textSize = textSize;
            m_hAlign = hAlign;
            m_vAlign = vAlign;
            m_text = text;
            m_tag = tag;
        }

        public XYZ origin
        {
            get
            {
                return m_origin;
            }
        }

        public XYZ baseVec
        {
            get
            {
                return m_baseVec;
            }
        }

        public XYZ upVec
        {
            get
            {
                return m_upVec;
            }
        }

        public Double textSize
        {
            get
            {
                return m_textSize;
            }
        }

        public Int16 textAlignFlag
        {
            get
            {
                return m_txtAlignFlag;
            }
        }

        public TextAlignFlags hAlign
        {
            get { return m_hAlign; }
        }

        public TextAlignFlags vAlign
        {
            get { return m_vAlign; }
        }

        public String text
        {
            get
            {
                return m_text;
            }
        }

        public String tag
        {
            get
            {
                return m_tag;
            }
        }
    }
}
