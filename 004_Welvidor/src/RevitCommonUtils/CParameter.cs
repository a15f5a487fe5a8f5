/*
 * Wraps a Revit Parameter together with its element and a CParamDef describing it. Its value and
 * state accessors fall back to defaults when the element has no such parameter. The constructor
 * that takes a definition chooses how to look the parameter up from the paramId range, and
 * createParameter picks the shared subclass for shared parameters. Dispose holds nothing at this
 * level; subclasses override Dispose(bool).
 */
using System;

using Autodesk.Revit.DB;
using System.Xml.XPath;
using Welvidor.RevitAPI.Common;


namespace Welvidor.RevitCommonUtils
{
    public class CParameter:IDisposable
    {
        protected Parameter m_parameter;
        protected Element m_element;
        protected CParamDef m_definition;

        /// <summary>
        /// For subclasses, which fill the fields themselves. The definition starts as a plain
        /// CParamDef.
        /// </summary>
        protected CParameter()
        {
            m_parameter = null;
            m_element = null;
            m_definition = new CParamDef();
        }

        /// <summary>
        /// parameter must not be null, because its Element is read at once. The definition stays a
        /// plain CParamDef, so name is taken from the Revit parameter.
        /// </summary>
        public CParameter(Parameter parameter)
        {
            m_parameter = parameter;
            m_element = parameter.Element;
            m_definition = new CParamDef();
        }

        public CParameter(CParamDef definition, Element element)
        {
            CSharedParamDef sharedParamDef = null;

            // Ids 2000-2999 are looked up by the GUID of a CSharedParamDef, ids 1000-1999 by the
            // definition name, and any other id is cast to a BuiltInParameter; an id of 1500, for
            // example, is searched by name. A 2000-range definition that isn't a CSharedParamDef
            // leaves m_parameter null.
            if (definition.paramId >= 2000 && definition.paramId < 3000)
            {
                sharedParamDef = definition as CSharedParamDef;

                if (sharedParamDef != null)
                {
                    Guid guid = sharedParamDef.guid;
                    m_parameter = element.get_Parameter(guid);
                }
            }
            else if (definition.paramId >= 1000 && definition.paramId < 2000)
            {
                m_parameter = element.LookupParameter(definition.name);
            }
            else
            {
                m_parameter = element.get_Parameter((BuiltInParameter)definition.paramId);
            }
            m_element = element;
            m_definition = definition;
        }

        #region IDisposable

        protected virtual void Dispose(bool disposing)
        {
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion

        #region creators
        /// <summary>
        /// Null input returns null rather than a wrapper.
        /// </summary>
        public static CParameter createParameter(Parameter parameter)
        {
            if (parameter == null)
            {
                return null;
            }

            if (parameter.IsShared)
            {
                // Shared parameters get CSharedParameter so that bindingExists and
                // sharedDefinition are available on them.
                return new CSharedParameter(parameter);
            }
            return new CParameter(parameter);
        }
        #endregion

        #region properties

        public CParamDef magiDefinition
        {
            get { return this.m_definition; }
            set { this.m_definition = value; }

        }
        /// <summary>
        /// Return true if parameter is shared.
        /// Returns true
        /// - if m_parameter != null and m_parameter.IsShared is true or
        /// - if m_parameter == null and m_definition is a CSharedParamDef instance.
        /// Return: true/false
        /// </summary>
        public bool isShared
        {
            get 
            {
                if (m_parameter != null)
                {
                    return m_parameter.IsShared;
                }
                else
                {
                    return m_definition.GetType() == typeof(CSharedParamDef);
                }
            }
        }
        /// <summary>
        /// Returns true if parameter is readonly.
        /// Returns true
        /// - if m_parameter != null and m_parameter.IsReadOnly is true or
        /// - if m_parameter == null.
        /// </summary>
        public bool isReadOnly
        {
            get
            {
                if (m_parameter != null)
                {
                    return m_parameter.IsReadOnly;
                }
                else
                {
                    return true;
                }
            }
        }
        /// <summary>
        /// Return true if parameter exists.
        /// Returns true if m_parameter != null.
        /// </summary>
        public bool paramExists
        {
            get
            {
                if (m_parameter != null)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }
        /// <summary>
        /// Gets the name of the parameter, or of its definition if the parameter is missing.
        /// </summary>
        public string name
        {
            get
            {
                if (m_parameter != null)
                {
                    return m_parameter.Definition.Name;
                }
                else if (m_definition != null)
                {
                    return m_definition.name;
                }
                return string.Empty;
            }
        }

        public Parameter parameter { get { return this.m_parameter; } }

        public Element element { get { return this.m_element; } }

        #endregion

        /// <summary>
        /// Converts the internal-unit value into unit. With no parameter, this converts 0.
        /// </summary>
        public double asDouble (DisplayUnitType unit)
        {
            return UnitUtils.ConvertFromInternalUnits ( asDouble(), unit);
        }
        
        /// <summary>
        /// A missing parameter reads as 0, so only paramExists tells it apart from a stored 0.
        /// </summary>
        public double asDouble()
        {
            if (m_parameter != null)
            {
                return m_parameter.AsDouble();
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// A missing parameter gives InvalidElementId.
        /// </summary>
        public ElementId asElementId()
        {
            if (m_parameter != null)
            {
                return m_parameter.AsElementId();
            }
            else
            {
                return Autodesk.Revit.DB.ElementId.InvalidElementId;
            }
        }

        public int asInteger()
        {
            if (m_parameter != null)
            {
                return m_parameter.AsInteger();
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// A missing parameter gives an empty string.
        /// </summary>
        public string asValueString()
        {
            if (m_parameter != null)
            {
                return m_parameter.AsValueString();
            }
            else
            {
                return string.Empty;
            }
        }

};
}
