/*
 * Stores and reads a fixed set of product fields on a Revit element through extensible storage,
 * under one schema that is built or looked up once and then shared by every instance through a
 * static field. Each instance fetches the element's entity on first use and keeps it in m_entity.
 * Reads and writes then go through that cached entity, and nothing reaches the element until save
 * or saveAndCommit calls SetEntity. A blank entity from initBlank replaces the cached one, so
 * later sets fill it and save writes it as new data. fieldName gives the stored field name used
 * both when building the schema and on every Get and Set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;

namespace Welvidor.RevitCommonUtils
{
    /// <summary>
    /// Container class for storing MagiCAD product information to Revit project.
    /// Should generally not be accessed directly.
    /// </summary>
    internal class CMagiElementData
    {
        /// <summary>
        /// Element that the entity is read from and written back to; it is checked for null and
        /// validity only at construction.
        /// </summary>
        private Element m_elem;
        /// <summary>
        /// Cached entity. It is null until loadElementData or initBlank runs, and reset sets it
        /// back to null so the next access reloads it from the element.
        /// </summary>
        private Entity m_entity;
        /// <summary>
        /// Schema shared by all instances; createSchema fills it on first use and it is kept for
        /// the rest of the session.
        /// </summary>
        private static Schema sm_schema;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="elem">Element where data is to be stored or read</param>
        public CMagiElementData(Element elem)
        {
            m_elem = elem;
            // The checks run before any storage call, so a null or deleted element fails here
            // rather than inside the Revit API.
            if (m_elem == null)
            {
                throw new ArgumentNullException("elem");
            }
            if (!m_elem.IsValidObject)
            {
                throw new InvalidOperationException("Element is not a valid.");
            }
        }

        /// <summary>
        /// Returns true if element doesn't contain magics data
        /// </summary>
        public bool isEmpty
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                loadElementData();
                if (m_entity == null)
                {
                    return true;
                }

                // GetEntity returns an entity that is not valid when the element holds nothing
                // under the schema, so both a null and an invalid entity count as empty.
                if (!m_entity.IsValid())
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Accessor to qpd binary data, null if element doesn't contain magics data
        /// </summary>
        public CQbDataConverter qbData
        {
            get
            {
                CQbDataConverter qbdata = null;
                IList<byte> binaryData = null;
                
                loadElementData();
                // Empty storage yields null rather than a converter over zero bytes, so callers
                // can tell missing data from an empty payload.
                if (isEmpty)
                {
                    return null;
                }
                // The byte list is read from the array field named "qpd" and wrapped. ToString on
                // the result gives uppercase hex, for example bytes 0x0A, 0x1F give "0A1F".
                binaryData = m_entity.Get<IList<byte>>(fieldName(ElementDataField.qbd));
                qbdata = new CQbDataConverter(binaryData);
                    
                return qbdata;
            }
        }

        /// <summary>
        /// Prepares blank data container
        /// </summary>
        public void initBlank()
        {
            createSchema();
            // The new entity exists only in memory. Because m_entity is now non-null, later
            // loadElementData calls keep it instead of fetching the stored one, and it reaches the
            // element only on save.
            m_entity = new Entity(sm_schema);
        }

        /// <summary>
        /// Resets container element.
        /// </summary>
        public void reset()
        {
            // Only the cached entity is dropped; the element's stored entity is untouched and is
            // fetched again on the next access.
            m_entity = null;
        }

        /// <summary>
        /// Saves data into Revit element.
        /// </summary>
        public void save()
        {
            loadElementData();
            if (m_entity != null)
            {
                // An invalid entity, meaning the element had no data and initBlank was not called,
                // is not written, so save does nothing for empty storage. SetEntity changes the
                // document and so needs an open transaction.
                if (m_entity.IsValid())
                {
                    m_elem.SetEntity(m_entity);
                }
            }
        }

        /// <summary>
        /// Saves data to Revit element in its own transaction
        /// </summary>
        public void saveAndCommit()
        {
            Transaction trans = null;

            loadElementData();

            // Wraps save in a transaction of its own that is started and committed here, for
            // callers that have none open.
            using (trans = new Transaction(m_elem.Document, "Save MC element data"))
            {
                trans.Start();
                save();
                trans.Commit();
            }
        }

        /// <summary>
        /// Read string value
        /// </summary>
        /// <param name="field">Requested field</param>
        /// <returns>Stored value</returns>
        public string valueStr(ElementDataField field)
        {
            CQbDataConverter binaryData = null;

            loadElementData();
            if (isEmpty)
            {
                return string.Empty;
            }
            // Flags is stored as an int, so it is returned as decimal text, for example 12 gives
            // "12".
            if (field == ElementDataField.flags)
            {
                int iVal = m_entity.Get<int>(fieldName(field));
                return iVal.ToString();
            }
            else if (field == ElementDataField.qbd)
            {
                // The qpd bytes come back as hex text; every other field is stored as a string and
                // read directly.
                binaryData = qbData;
                return binaryData != null ? binaryData.ToString() : String.Empty;
            }

            return m_entity.Get<string>(fieldName(field));
        }

        /// <summary>
        /// Read integer value
        /// </summary>
        /// <param name="field">Requested field</param>
        /// <returns>Stored value</returns>
        public int valueInt(ElementDataField field)
        {
            int val = 0;

            loadElementData();
            // The empty check comes before the field check, so asking for a non-int field on an
            // element without data returns 0 instead of throwing.
            if (isEmpty)
            {
                return 0;
            }

            // Flags is the only int field in the schema; the others are strings or a byte array.
            if (field != ElementDataField.flags)
            {
                throw new ArgumentException("Field doesn't supported int return type.", "field");
            }

            val = m_entity.Get<int>(fieldName(field));

            return val;
        }

		/// <summary>
		/// Sets an int value for given field
		/// </summary>
		/// <param name="field">Targeted field</param>
		/// <param name="val">Value to set</param>
		public void setValue(ElementDataField field, Int32 val)
        {
            loadElementData();

            // With no valid entity the write is silently dropped; initBlank must have run first
            // for an element that holds no data.
            if (isEmpty)
            {
				return;
			}
            if (field == ElementDataField.flags)
            {
                m_entity.Set<Int32>(fieldName(field), val);
            }
            else
            {
                // Other fields receive the decimal text of val through the string overload. For
                // example 12 becomes "12", which the qpd branch reads as the single byte 0x12.
                setValue(field, val.ToString());
            }
		}

		/// <summary>
		/// Sets a string value for given field
		/// </summary>
		/// <param name="field">Targeted field</param>
		/// <param name="val">Value to set</param>
		public void setValue(ElementDataField field, string val)
        {
            CQbDataConverter qbdata = null;
            loadElementData();

            if (isEmpty)
            {
                return;
            }

            // A qpd value must be hex text with an even number of characters, otherwise the
            // converter throws ArgumentException; "0A1F" is stored as the bytes 0x0A and 0x1F.
            if (field == ElementDataField.qbd)
            {
                qbdata = new CQbDataConverter(val);
                m_entity.Set<IList<byte>>(fieldName(field), qbdata.bytes);
            }
            else if (field == ElementDataField.flags)
            {
                // Int32.Parse throws FormatException for text that is not a whole number, so a
                // value such as "abc" fails here and nothing is stored.
                int iVal = Int32.Parse(val);
                m_entity.Set<int>(fieldName(field), iVal);
            }
            else
            {
                m_entity.Set<string>(fieldName(field), val);
            }
		}

        /// <summary>
        /// Sets qbData value
        /// </summary>
        public void setQbData(CQbDataConverter qbd)
        {
            loadElementData();
            // Writes straight to m_entity with no empty check, so it relies on an entity already
            // loaded from the element or created by initBlank.
            m_entity.Set<IList<byte>>(fieldName(ElementDataField.qbd), qbd.bytes);
        }

        protected static void createSchema()
        {
            Guid schemaGUID = new Guid("4D6A1378-F081-4F5B-83AF-EF9D49BE0001");
            Guid schGuid;
            SchemaBuilder schemaBuilder = null;
            string schemaName, vendor, schemaDesc;
            FieldBuilder fieldBuilder = null;


            schGuid = Guid.Empty;
            schemaName = vendor = schemaDesc = null;
            fieldBuilder = null;

            // The static cache means the lookup and build below run only until a schema has been
            // obtained.
            if (sm_schema != null)
            {
                return;
            }


            schGuid = schemaGUID;

            // Lookup returns the schema when it is already registered in the session, for example
            // by an earlier document that held this data.
            sm_schema = Schema.Lookup(schGuid);
            if (sm_schema != null)
            {// already created
                return;
            }

            schemaBuilder = new SchemaBuilder(schGuid);
            schemaName = "MagiCAD_ProductData";
            vendor = "MAGI";
            schemaDesc = "Schema for MagiCAD product data";

            schemaBuilder.SetSchemaName(schemaName);
            schemaBuilder.SetVendorId(vendor);
            schemaBuilder.SetReadAccessLevel(AccessLevel.Public);
            schemaBuilder.SetWriteAccessLevel(AccessLevel.Public);
            // Seven fields follow. Their names come from fieldName, and their types must match the
            // Get and Set calls: flags is int, qpd is a byte array, and the rest are strings.
            schemaBuilder.SetDocumentation(schemaDesc);

            // additionalSymbolId
            fieldBuilder = schemaBuilder.AddSimpleField(fieldName(ElementDataField.additionalSymbolId), typeof(string));
            fieldBuilder.SetDocumentation("Reference to air flow symbol etc.");
            // flags
            fieldBuilder = schemaBuilder.AddSimpleField(fieldName(ElementDataField.flags), typeof(int));
            fieldBuilder.SetDocumentation("Flags for different purposes in MagiCAD");
            // family
            fieldBuilder = schemaBuilder.AddSimpleField(fieldName(ElementDataField.family), typeof(string));
            fieldBuilder.SetDocumentation("Product family ID");
            // qbd
            fieldBuilder = schemaBuilder.AddArrayField(fieldName(ElementDataField.qbd), typeof(Byte));
            fieldBuilder.SetDocumentation("Qpd data");
            // symbolFile
            fieldBuilder = schemaBuilder.AddSimpleField(fieldName(ElementDataField.symbolFileName), typeof(string));
            fieldBuilder.SetDocumentation("2D symbol file reference");
			// symbolId
            fieldBuilder = schemaBuilder.AddSimpleField(fieldName(ElementDataField.symbolId), typeof(string));
            fieldBuilder.SetDocumentation("2d Symbol ID");
            // XML
            fieldBuilder = schemaBuilder.AddSimpleField(fieldName(ElementDataField.XML), typeof(string));
            fieldBuilder.SetDocumentation("XML data for AHUs");

			try
            {
                // Finish registers the schema. Any failure is turned into the
                // InvalidOperationException below, so callers see one exception type.
                sm_schema = schemaBuilder.Finish();
            }
			catch (Exception)
			{
				sm_schema = null;
            }

            if(sm_schema == null)
            {
                throw new InvalidOperationException("Schema could not be created.");
            }
        }

        protected void loadElementData()
        {
            // The shared schema must exist before GetEntity can be asked for an entity under it.
            createSchema();
            // The entity is fetched once per instance, so later changes made to the element by
            // other code are not seen until reset.
            if (m_entity == null)
            {
                m_entity = m_elem.GetEntity(sm_schema);
            }
        }

        private static string fieldName(ElementDataField field)
        {
            // Stored names do not all match the enum names: family is stored as "ProductFamilyId"
            // and qbd as "qpd". These strings must stay as they are for existing entities to be
            // read.
            switch (field)
            {
                case ElementDataField.additionalSymbolId:
                    return "additionalSymbolId";
                case ElementDataField.flags:
                    return "flags";
                case ElementDataField.family:
                    return "ProductFamilyId";
                case ElementDataField.qbd:
                    return "qpd";
                case ElementDataField.symbolFileName:
                    return "symbolFileName";
                case ElementDataField.symbolId:
                    return "symbolId";
                case ElementDataField.XML:
                    return "XML";
                default:
                    throw new ArgumentException("Unknown field identifier");
            }
        }
    }
}
