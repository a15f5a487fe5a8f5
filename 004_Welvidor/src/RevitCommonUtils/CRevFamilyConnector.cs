/*
 * Builds MEP connectors inside a Revit family document and binds their parameters to family
 * parameters or fixed values. Callers set the properties and fill the entry lists through
 * connectorParamsAdd and holderParamsAdd, then call create. For STATIC, create extrudes a small
 * cube at m_origin facing m_direction. For MOVING, it places a holder family instance at the model
 * origin. Either way it takes a planar face from that geometry and hosts an electrical, pipe or
 * duct connector on it, after which the queued entries are associated or written. createToFace and
 * get skip the geometry step, using a supplied face or matching an existing duct connector;
 * failures are journaled and reported as false or null rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.Exceptions;
using Welvidor.RevitAPI.Element;
using Welvidor.RevitAPI.Utils;
using WelvidorRevitAPI151;
namespace Welvidor.RevitCommonUtils
{
    public partial class CRevFamilyConnector
    {
#region Fields

        /// <summary>
        /// Used for plane creation and for writing exception text to the journal; every catch block
        /// dereferences it, so it must be set before any creation call.
        /// </summary>
        private Application m_application;
        /// <summary>
        /// Target document; every creation path first checks IsFamilyDocument and returns false
        /// when it is a project document.
        /// </summary>
        private Document m_familyDocument;
        /// <summary>
        /// Filled by create, createToFace or get, then read by rotate, rectConnectorRotation and
        /// the parameter pass.
        /// </summary>
        private ConnectorElement m_connectorElement;
        /// <summary>
        /// Entries applied to the connector in insertion order by setValueAndParamToConnector.
        /// </summary>
        private List<CRevElementParam> m_connectorParams;
        /// <summary>
        /// Entries applied to the holder instance in the MOVING path, and scanned again there for
        /// family parameter names containing concLocR.
        /// </summary>
        private List<CRevElementParam> m_connectorHolderParams;
        /// <summary>
        /// Together with m_holderSymbolName, matched case-insensitively by findFamilySymbol to pick
        /// the holder type.
        /// </summary>
        private string m_holderFamilyName;
        private string m_holderSymbolName;
        /// <summary>
        /// Set by createMovingConnector and used as the host for the connector face and the holder
        /// parameter entries.
        /// </summary>
        private FamilyInstance m_holderInstance;
        /// <summary>
        /// Sort key for sortByTypeId and the number written before each parameter name in
        /// QmdConnectorList.
        /// </summary>
        private int m_qmdTypeID;
        private int m_qmdTypeIdByQModel;
        /// <summary>
        /// Discipline-specific system types; only the one matching m_mepDiscipline is read when a
        /// connector is created.
        /// </summary>
        private ElectricalSystemType m_eSystemType;
        private PipeSystemType m_pSystemType;
        private DuctSystemType m_dSystemType;
        /// <summary>
        /// Connector location; also the base point of the rotation axis and the centre of the
        /// STATIC cube face.
        /// </summary>
        private XYZ m_origin;
        /// <summary>
        /// Facing of the connector and the direction of the rotation axis used by rotate.
        /// </summary>
        private XYZ m_direction;
        /// <summary>
        /// Reference direction that rectConnectorRotation measures the connector's BasisY against.
        /// </summary>
        private XYZ m_qmdNormal;
        private CConnectorCreationMethod m_creationMethod;
        private CMepDiscipline m_mepDiscipline;
        /// <summary>
        /// Angle in radians handed to ElementTransformUtils.RotateElement.
        /// </summary>
        private double m_rotation;
        private double m_pipeSize;
        /// <summary>
        /// When true, radius associations are also recorded in the QmdConnectorList family
        /// parameter.
        /// </summary>
        private bool m_isParametricRfa;

#endregion

#region Constructors

        /// <summary>
        /// Copies every field. The two entry lists become new lists holding the same
        /// CRevElementParam objects, so adding to one copy's list leaves the other alone, but
        /// changing a shared entry affects both. Revit objects such as the document, connector and
        /// holder instance are shared by reference, not duplicated.
        /// </summary>
        public CRevFamilyConnector(CRevFamilyConnector familyConnector)
        {
            m_application                       = familyConnector.m_application;
            m_familyDocument                    = familyConnector.m_familyDocument;
            m_connectorElement                  = familyConnector.m_connectorElement;
            m_connectorParams                   = new List<CRevElementParam>(familyConnector.m_connectorParams);
            m_connectorHolderParams             = new List<CRevElementParam>(familyConnector.m_connectorHolderParams);
            m_holderFamilyName                  = familyConnector.m_holderFamilyName;
            m_holderSymbolName                  = familyConnector.m_holderSymbolName;
            m_holderInstance                    = familyConnector.m_holderInstance;
            m_qmdTypeID                         = familyConnector.m_qmdTypeID;
            m_qmdTypeIdByQModel                 = familyConnector.m_qmdTypeIdByQModel;
            m_eSystemType                       = familyConnector.m_eSystemType;
            m_pSystemType                       = familyConnector.m_pSystemType;
            m_dSystemType                       = familyConnector.m_dSystemType;
            m_origin                            = familyConnector.m_origin;
            m_direction                         = familyConnector.m_direction;
            m_qmdNormal                         = familyConnector.m_qmdNormal;
            m_creationMethod                    = familyConnector.m_creationMethod;
            m_mepDiscipline                     = familyConnector.m_mepDiscipline;
            m_rotation                          = familyConnector.m_rotation;
            m_pipeSize                          = familyConnector.m_pipeSize;
            m_isParametricRfa                   = familyConnector.m_isParametricRfa;
        }

        /// <summary>
        /// Starts with empty entry lists and isParametricRfa false. Application, document,
        /// discipline, creation method and geometry still have to be set through the properties
        /// before create is called.
        /// </summary>
        public CRevFamilyConnector()
        {
            m_connectorParams                   = new List<CRevElementParam>();
            m_connectorHolderParams             = new List<CRevElementParam>();
            m_isParametricRfa                   = false;
        }

#endregion
#region Methods

        /// <summary>
        /// Dispatches on creationMethod; any value other than STATIC or MOVING creates nothing and
        /// returns false.
        /// </summary>
        public bool create()
        {
            if (m_creationMethod == CConnectorCreationMethod.STATIC)
            {
                return createStaticConnector();
            }
            else if (m_creationMethod == CConnectorCreationMethod.MOVING)
            {
                return createMovingConnector();
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Hosts a connector on a face supplied by the caller instead of building geometry. It
        /// opens no transaction, so it must run while one is open on the family document. Returns
        /// true only when a connector element exists afterwards, once its queued entries have been
        /// applied.
        /// </summary>
        public bool createToFace(PlanarFace planarFace)
        {
            if (!m_familyDocument.IsFamilyDocument)
            {
                return false;
            }
            try
            {
                if (m_mepDiscipline == CMepDiscipline.MEP_ELECTRICAL)
                {
                    m_connectorElement = ConnectorElement.CreateElectricalConnector(m_familyDocument,
                                                                                                   m_eSystemType,
                                                                                                   planarFace.Reference);
                }
                else if (m_mepDiscipline == CMepDiscipline.MEP_PIPE)
                {
                    // Only the pipe branch changes the owner family's system classification
                    // parameter before creating its connector; electrical and duct leave it
                    // untouched.
                    m_familyDocument.OwnerFamily.get_Parameter(BuiltInParameter.SYSTEM_CLASSIFICATION_PARAM).Set(1);
                    m_connectorElement = ConnectorElement.CreatePipeConnector(m_familyDocument,
                                                                                     m_pSystemType,
                                                                                     planarFace.Reference);
                }
                else if (m_mepDiscipline == CMepDiscipline.MEP_DUCT)
                {
                    // The shape that connectorProfileType gives the duct connector decides whether
                    // rectConnectorRotation later does anything.
                    m_connectorElement = ConnectorElement.CreateDuctConnector(m_familyDocument,
                                                                                     m_dSystemType,
                                                                                     connectorProfileType,
                                                                                     planarFace.Reference);
                }
                // Entries are applied only when a connector exists; otherwise false is returned
                // and neither entry list is read.
                if (m_connectorElement != null)
                {
                    setValueAndParamToConnector();
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                // Exceptions are journaled, not rethrown, so callers learn of a failure only
                // through the false result.
                m_application.WriteJournalComment("CRevFamilyConnector::createStaticConnector exception:\n" + ex.ToString(), false);
                return false;
            }

        }

        /// <summary>
        /// Looks for an existing connector in the family document that matches a position and
        /// facing, and stores it as connectorElement. Only the duct discipline is searched; for any
        /// other discipline every element is passed over and false is returned. The first matching
        /// connector wins.
        /// </summary>
        public bool get(XYZ origin, XYZ direction, CMepDiscipline mepDiscipline)
        {

            FilteredElementCollector collector = null;
            FilteredElementIterator iterator = null;
            ConnectorElement connector = null;
            XYZ connectorOrigin = null;
            Element elem = null;

            Exception error = null;
            collector = new FilteredElementCollector(m_familyDocument);

            // Restricting the collector to ConnectorElement means every element the iterator
            // yields can be cast to ConnectorElement below.
            collector.OfClass(typeof(ConnectorElement));
            iterator = collector.GetElementIterator();
            while (iterator.MoveNext())
            {
                elem = iterator.Current;
                if (mepDiscipline == CMepDiscipline.MEP_DUCT)
                {
                    try
                    {
                        connector = (ConnectorElement)elem;
                        connectorOrigin = connector.CoordinateSystem.Origin;
                        // Tolerances are 0.02 in internal length units (feet) and 0.001 radians.
                        // AngleTo returns an angle between 0 and π, so a connector facing the
                        // opposite way gives about 3.14 and is rejected. Example: a connector 0.01
                        // from origin whose BasisZ equals direction matches.
                        double distance = connectorOrigin.DistanceTo(origin);
                        double angle = connector.CoordinateSystem.BasisZ.AngleTo(direction);
                        if (distance < 0.02 && angle < 0.001)
                        {
                            m_connectorElement = connector;
                            return true;
                        }
                    }
                    catch (Exception ex)
                    {
                        // An exception on any element ends the whole search with false instead of
                        // moving on to the next connector.
                        error = ex;
                        m_application.WriteJournalComment("CRevFamilyConnector::get exception:\n" + error.ToString(), false);
                        return false;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Measures the angle between a rectangular connector's BasisY and qmdNormal and turns the
        /// connector by it about the direction axis. It works on the connector already stored,
        /// opens no transaction, and overwrites rotation with the measured angle. Connectors of
        /// other shapes are left untouched.
        /// </summary>
        public void rectConnectorRotation()
        {
            XYZ basisY = null;
            if (connectorElement.Shape == ConnectorProfileType.Rectangular)
            {
                basisY = connectorElement.CoordinateSystem.BasisY;
                basisY = basisY.Normalize();
                rotation = qmdNormal.AngleTo(basisY);
                // Rotation is skipped when BasisY is already parallel or antiparallel to qmdNormal
                // within 0.001 radians. AngleTo is unsigned, so rotate always turns in the
                // positive sense about the axis. Example: an angle of π/2 (about 1.571) passes
                // both checks and the connector turns by 1.571 radians.
                if ((Math.Abs(rotation) > 0.001) && (Math.Abs(rotation - Math.PI) > 0.001))
                {
                    rotate();
                }
            }
        }

        /// <summary>
        /// Each connectorParamsAdd overload queues one connector entry; nothing touches Revit until
        /// setValueAndParamToConnector runs during creation. This overload links to a family
        /// parameter identified by a built-in id.
        /// </summary>
        public void connectorParamsAdd(BuiltInParameter elemParam, BuiltInParameter familyParam)
        {
            m_connectorParams.Add(new CRevElementParam(elemParam, new CRevFamilyParam(familyParam)));
        }

        public void connectorParamsAdd(BuiltInParameter elemParam, CRevFamilyParam familyParam)
        {
            m_connectorParams.Add(new CRevElementParam(elemParam, familyParam));
        }

        /// <summary>
        /// Links to a family parameter built from a shared parameter id in doc.
        /// </summary>
        public void connectorParamsAdd(Document doc, BuiltInParameter elemParam, CSharedParamId paramId)
        {
            m_connectorParams.Add(new CRevElementParam(elemParam, new CRevFamilyParam(doc, paramId)));
        }

        /// <summary>
        /// Links to a family parameter identified only by its name.
        /// </summary>
        public void connectorParamsAdd(BuiltInParameter elemParam, string paramName)
        {
            m_connectorParams.Add(new CRevElementParam(elemParam, new CRevFamilyParam(paramName)));
        }
        /// <summary>
        /// Links by name and carries the group, type and instance flag used if the family parameter
        /// has to be added.
        /// </summary>
        public void connectorParamsAdd(BuiltInParameter elemParam, 
                                       string           familyParam,  
                                       ParameterType    familyParamType, 
                                       BuiltInParameterGroup familyParamGroup,
                                       bool                  isInstance) 
        {
            m_connectorParams.Add(new CRevElementParam(elemParam, new CRevFamilyParam(familyParam,
                                                                                      familyParamType, 
                                                                                      familyParamGroup, 
                                                                                      isInstance )));
        }
        /// <summary>
        /// Queues a fixed value instead of a family parameter; the value's flags decide which
        /// Parameter.Set overload is called.
        /// </summary>
        public void connectorParamsAdd(BuiltInParameter elemParam, CRevParamValue value)
        {
            m_connectorParams.Add(new CRevElementParam(elemParam, value));
        }

        /// <summary>
        /// Queues a holder entry for the holder parameter named elemParam, linked to a family
        /// parameter that is added by name when absent and not shared. Only the MOVING path reads
        /// these entries.
        /// </summary>
        public void holderParamsAdd(string      elemParam, 
                                    string      familyParam, 
                                    ParameterType familyParamType, 
                                    BuiltInParameterGroup familyParamGroup,
                                    bool                  isInstance)
        {
            connectorHolderParams.Add(new CRevElementParam(elemParam, new CRevFamilyParam(familyParam,
                                                                                          familyParamType,
                                                                                          familyParamGroup,
                                                                                          isInstance)));
        }

        /// <summary>
        /// Comparison usable with List.Sort to order connectors by ascending qmdTypeID. Example:
        /// ids 7 and 3 give 1, so the 7 sorts after the 3. Equal ids return 0, and since List.Sort
        /// is not stable their relative order can change.
        /// </summary>
        public static int sortByTypeId(CRevFamilyConnector connector1, CRevFamilyConnector connector2)
        {
            if (connector1.qmdTypeID == connector2.qmdTypeID) 
            {
                return 0;
            }
            else if (connector1.qmdTypeID > connector2.qmdTypeID)
            {
                return 1;
            }
            else
            {
                return -1;
            }
        }

        #endregion

#region properties

        public Application revApplication
        {
            set
                {
                    m_application = value; 
                }
            get
                {
                    return m_application;
                }
        }

        public Document familyDocument
        {
            set
                {
                    m_familyDocument = value;
                }
            get
                {
                    return m_familyDocument;
                }
        }

        /// <summary>
        /// Returns the live list, so callers can add or remove entries directly before creation.
        /// </summary>
        public List<CRevElementParam> connectorParams
        {
            get
                {
                    return m_connectorParams;
                }
        }

        public List<CRevElementParam> connectorHolderParams
        {
            get
                {
                    return m_connectorHolderParams;
                }
        }

        public int qmdTypeID
        {
            set
                {
                    m_qmdTypeID = value;
                }
            get
                {
                    return m_qmdTypeID;
                }
        }

        public int qmdTypeIdByQModel
        {
            set
                {
                    m_qmdTypeIdByQModel = value;
                }
            get
                {
                    return m_qmdTypeIdByQModel;
                }
        }

        public ElectricalSystemType eSystemType
        {
            set
                {
                    m_eSystemType = value;
                }
            get
                {
                    return m_eSystemType;
                }
        }

        /// <summary>
        /// Write-only; the value is read only in the pipe creation branches.
        /// </summary>
        public PipeSystemType pSystemType
        {
            set
                {
                    m_pSystemType = value;
                }
        }

        /// <summary>
        /// Write-only; the value is read only in the duct creation branches, together with
        /// connectorProfileType.
        /// </summary>
        public DuctSystemType dSystemType
        {
            set
                {
                    m_dSystemType = value;
                }
        }

        public XYZ origin
        {
            set
                {
                    m_origin = value;
                }
            get
                {
                    return m_origin;
                }
        }

        public XYZ direction
        {
            set
                {
                    m_direction = value;
                }
            get
                {
                    return m_direction;
                }
        }

        public XYZ qmdNormal
        {
            set
                {
                    m_qmdNormal = value;
                }
            get
                {
                    return m_qmdNormal;
                }
        }

        /// <summary>
        /// Radians. createMovingConnector rotates only when it is positive, and
        /// rectConnectorRotation overwrites it with the angle it measures.
        /// </summary>
        public double rotation
        {
            set
                {
                    m_rotation = value;
                }
            get
                {
                    return m_rotation;
                }
        }

        public double pipeSize
        {
            set
            {
                m_pipeSize = value;
            }
            get
            {
                return m_pipeSize;
            }
        }

        /// <summary>
        /// Chooses the connector kind; get searches only when it is MEP_DUCT.
        /// </summary>
        public CMepDiscipline mepDiscipline
        {
            set
                {
                    m_mepDiscipline = value;
                }
            get
                {
                    return m_mepDiscipline;
                }
        }

        public CConnectorCreationMethod creationMethod
        {
            set
                {
                    m_creationMethod = value;
                }
            get
                {
                    return m_creationMethod;
                }
        }

        public string holderFamilyName
        {
            set
            {
                m_holderFamilyName = value;
            }
            get
            {
                return m_holderFamilyName;
            }
        }

        public string holderSymbolName
        {
            set
            {
                m_holderSymbolName = value;
            }
            get
            {
                return m_holderSymbolName;
            }
        }

        /// <summary>
        /// Read-only; on a new instance it stays null until create, createToFace or get stores a
        /// connector.
        /// </summary>
        public ConnectorElement connectorElement
        {
            get
                {
                    return m_connectorElement;
                }
        }

        public bool isParametricRfa
        {
            set
            {
                m_isParametricRfa = value;
            }
            get
            {
                return m_isParametricRfa;
            }
        }

#endregion

#region helper methods

        /// <summary>
        /// Builds a cube with edge 0.1 whose face in the sketch plane lies at m_origin facing
        /// m_direction, then hosts the connector on that face. Two transactions are used: the cube
        /// is committed before planarFaceFromCube reads its faces, so its geometry exists when the
        /// face is searched.
        /// </summary>
        private bool createStaticConnector()
        {
            Transaction trans = null;
            if (!m_familyDocument.IsFamilyDocument)
            {
                return false;
            }
            Exception error = null;
            try
            {
                // vec1 must not be parallel to m_direction. Example: direction (1,0,0) crossed
                // with (1,0,0) is zero length, so the Y axis (0,1,0) is used instead.
                XYZ vec1 = new XYZ(1, 0, 0);
                if (m_direction.CrossProduct(vec1).IsZeroLength())
                {
                    vec1 = new XYZ(0, 1, 0);
                }

                XYZ dir = null;
                Extrusion cube = null;
                PlanarFace planarFace = null;
                trans = new Transaction(m_familyDocument, "Create connector holder");
                // using captures this first transaction, so reassigning trans below still disposes
                // the outer one when the block exits.
                using (trans)
                {
                    trans.Start();
                    dir = m_direction;
                    cube = createCube(m_origin, dir, vec1, 0.1);
                    trans.Commit();
                    planarFace = planarFaceFromCube(cube, m_origin);
                    // The second transaction starts only after the first has committed, because
                    // Revit allows only one open transaction per document at a time.
                    trans = new Transaction(m_familyDocument, "Create connector");
                    using (trans)
                    {
                        trans.Start();
                        if (m_mepDiscipline == CMepDiscipline.MEP_ELECTRICAL)
                        {
                            m_connectorElement = ConnectorElement.CreateElectricalConnector(m_familyDocument,
                                                                                                           m_eSystemType,
                                                                                                           planarFace.Reference);
                        }
                        else if (m_mepDiscipline == CMepDiscipline.MEP_PIPE)
                        {
                            m_connectorElement = ConnectorElement.CreatePipeConnector(m_familyDocument,
                                                                                             m_pSystemType,
                                                                                             planarFace.Reference);
                        }
                        else if (m_mepDiscipline == CMepDiscipline.MEP_DUCT)
                        {
                            m_connectorElement = ConnectorElement.CreateDuctConnector(m_familyDocument,
                                                                                             m_dSystemType,
                                                                                             connectorProfileType, 
                                                                                             planarFace.Reference);
                        }
                        // Entries are applied inside the same transaction as the connector; if
                        // anything throws before Commit, disposing the uncommitted transaction
                        // rolls the connector back, while the already committed cube remains.
                        setValueAndParamToConnector();
                        trans.Commit();
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                error = ex;
                m_application.WriteJournalComment("CRevFamilyConnector::createStaticConnector exception:\n" + ex.ToString(), false);
                return false;
            }
        }

        /// <summary>
        /// Places a holder family instance at the model origin, binds its parameters, then hosts
        /// the connector on a face of the holder. It follows the same two-transaction pattern as
        /// createStaticConnector: the holder is committed before its face is looked up. The
        /// connector is then configured, optionally rotated, and concLocR holder parameters receive
        /// a random value.
        /// </summary>
        private bool createMovingConnector()
        {
            Transaction trans = null;
            FamilyParameter familyParameter = null;
            PlanarFace planarFace = null;
            CRevFamilyParam famParam = null;
            Random random = null;
            double randomNumber = 0.0;
            Exception error = null;
            
            if (!m_familyDocument.IsFamilyDocument)
            {
                return false;
            }
            try
            {
                using (trans = new Transaction(m_familyDocument, "Create holder instance"))
                {
                    trans.Start();
                    // The holder is placed at XYZ.Zero regardless of m_origin, and its face is
                    // sought relative to XYZ.Zero as well.
                    m_holderInstance = createHolderInstance();
                    setValueAndParamToConnectorHolder();
                    trans.Commit();
                    planarFace = planarFaceFromHolder(m_holderInstance, XYZ.Zero);
                    using (trans = new Transaction(m_familyDocument, "Create connector"))
                    {
                        trans.Start();
                        if (m_mepDiscipline == CMepDiscipline.MEP_ELECTRICAL)
                        {
                            m_connectorElement = ConnectorElement.CreateElectricalConnector(m_familyDocument,
                                                                                            m_eSystemType,
                                                                                            planarFace.Reference);
                        }
                        else if (m_mepDiscipline == CMepDiscipline.MEP_PIPE)
                        {
                            m_connectorElement = ConnectorElement.CreatePipeConnector(m_familyDocument,
                                                                                      m_pSystemType,
                                                                                      planarFace.Reference);
                        }
                        else if (m_mepDiscipline == CMepDiscipline.MEP_DUCT)
                        {
                            m_connectorElement = ConnectorElement.CreateDuctConnector(m_familyDocument,
                                                                                      m_dSystemType,
                                                                                      connectorProfileType,
                                                                                      planarFace.Reference);
                        }
                        setValueAndParamToConnector();
                        // Only positive angles rotate; zero and negative values leave the
                        // connector as created.
                        if (m_rotation > 0.0)
                        {
                            rotate();
                        }
                        // Holder entries whose family parameter name contains concLocR receive a
                        // random value; entries whose family parameter does not exist are skipped.
                        foreach(CRevElementParam connHolderParam in m_connectorHolderParams)
                        {
                            famParam = connHolderParam.associatedFamilyParam;
                            familyParameter = m_familyDocument.FamilyManager.get_Parameter(famParam.name);
                            if (familyParameter != null)
                            {
                                if (familyParameter.Definition.Name.IndexOf("concLocR") != -1)
                                {
                                    random = new Random();
                                    // Next(200) gives 0 to 199 and Next(201, 1000) gives 201 to
                                    // 999, so the sum lies between 201 and 1198, and after
                                    // dividing by 100 the value is between 2.01 and 11.98.
                                    // Example: 50 + 300 = 350 gives 3.5.
                                    randomNumber = random.Next(200) + random.Next(201, 1000);
                                    randomNumber = randomNumber / 100.0;
                                    // FamilyManager.Set writes the value for the family's current
                                    // type only.
                                    m_familyDocument.FamilyManager.Set(familyParameter, randomNumber);
                                }
                            }
                        }
                        trans.Commit();
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                error = ex;
                m_application.WriteJournalComment("CRevFamilyConnector::createMovingConnector exception:\n" + ex.ToString(), false);
                return false;
            }
        }

        /// <summary>
        /// Extrudes a square of side edgeLength lying in the plane through bottomCenter with the
        /// given normal. The end offset is -edgeLength, so the solid lies on the side opposite to
        /// normal. Returns null after journaling when any step throws.
        /// </summary>
        private Extrusion createCube(XYZ bottomCenter, XYZ normal, XYZ faceDirection, double edgeLength)
        {
            Plane plane = null;
            SketchPlane sketchPlane = null;
            XYZ vec1 = null;
            XYZ p0 = null;
            XYZ p1 = null;
            XYZ p2 = null;
            XYZ p3 = null;
            Line lineBound1 = null;
            Line lineBound2 = null;
            Line lineBound3 = null;
            Line lineBound4 = null;
            Extrusion extrusion = null;
            CurveArray array = null;
            CurveArrArray array1 = null;
            Exception error = null;
            try
            {
                plane = m_application.Create.NewPlane(normal, bottomCenter);
                sketchPlane = SketchPlane.Create(m_familyDocument, plane);
                // vec1 is the in-plane axis perpendicular to faceDirection; the profile is a true
                // square only when faceDirection is a unit vector perpendicular to normal.
                vec1 = normal.CrossProduct(faceDirection).Normalize();
                // Corners run round the square starting at bottomCenter + (faceDirection +
                // vec1)·edgeLength/2. Example: bottomCenter (0,0,0), normal (0,0,1), faceDirection
                // (1,0,0) and edgeLength 0.1 give vec1 (0,1,0) and corners (0.05,0.05,0),
                // (-0.05,0.05,0), (-0.05,-0.05,0), (0.05,-0.05,0).
                p0 = bottomCenter.Add(faceDirection.Multiply(edgeLength / 2.0));
                p0 = p0.Add(vec1.Multiply(edgeLength / 2.0));
                p1 = p0.Subtract(faceDirection.Multiply(edgeLength));
                p2 = p1.Subtract(vec1.Multiply(edgeLength));
                p3 = p2.Add(faceDirection.Multiply(edgeLength));
                // The four bound lines close the loop p0→p1→p2→p3→p0, which NewExtrusion needs as
                // one closed profile in the single CurveArray.
                lineBound1 = Line.CreateBound(p0, p1);
                lineBound2 = Line.CreateBound(p1, p2);
                lineBound3 = Line.CreateBound(p2, p3);
                lineBound4 = Line.CreateBound(p3, p0);
                array1 = new CurveArrArray();
                array = new CurveArray();
                array.Append(lineBound1);
                array.Append(lineBound2);
                array.Append(lineBound3);
                array.Append(lineBound4);
                array1.Append(array);
                // A negative end offset extrudes against the sketch plane normal; with the example
                // above the cube spans z from 0 down to -0.1.
                extrusion = m_familyDocument.FamilyCreate.NewExtrusion(true, array1, sketchPlane, -1.0 * edgeLength);
                // get_Parameter is called without a null check here, so an extrusion lacking this
                // parameter throws and the method returns null.
                extrusion.get_Parameter( BuiltInParameter.EXTRUSION_END_CAP).Set(0);
                return extrusion;
            }
            catch (Exception ex)
            {
                error = ex;
                m_application.WriteJournalComment("CRevFamilyConnector::createCube exception:\n" + ex.ToString(), false);
                return null;
            }
        }

        /// <summary>
        /// Applies every queued connector entry to m_connectorElement. Entries with a family
        /// parameter are associated with it, and a non-shared, non-built-in one is added by name
        /// when absent; entries with a value are written directly. Each entry runs in its own try
        /// block, so a failing entry is journaled and skipped while the rest still apply, and the
        /// method always returns true. It needs an open transaction.
        /// </summary>
        private bool setValueAndParamToConnector()
        {
            CRevElementParam connectorParam = null;
            CRevFamilyParam famParam = null;
            FamilyParameter familyParameter = null;
            Parameter paramInstance = null;
            FamilyParameter qmdConnectorList = null;
            string strQmdConnListValue = null;
            string separator = null;
            Exception error = null;

            foreach (CRevElementParam param in m_connectorParams)
            {
                connectorParam = param;
                try
                {
                    // paramInstance is the connector's own parameter for the built-in id; the
                    // entry's family parameter or value is bound to it below.
                    paramInstance = m_connectorElement.get_Parameter(connectorParam.builtInParamName);
                    if (connectorParam.associatedFamilyParam != null)
                    {
                        famParam = connectorParam.associatedFamilyParam;
                        if (famParam.isBuiltIn == true)
                        {
                            familyParameter = m_familyDocument.FamilyManager.get_Parameter(famParam.builtInParameter);
                        }
                        else
                        {
                            familyParameter = m_familyDocument.FamilyManager.get_Parameter(famParam.name);
                        }
                        // Shared and built-in family parameters are only looked up, never added,
                        // so when absent familyParameter stays null for the association call.
                        if ((familyParameter == null) && (famParam.isShared == false) && (famParam.isBuiltIn == false))
                        {
                            familyParameter = m_familyDocument.FamilyManager.AddParameter(famParam.name, famParam.group,   famParam.type, famParam.isInstance);
                        }
                        m_familyDocument.FamilyManager.AssociateElementParameterToFamilyParameter(paramInstance, familyParameter);
                        // For parametric families, each association of the connector radius is
                        // also recorded in QmdConnectorList as a typeId;parameterName pair.
                        if(m_isParametricRfa &&  (connectorParam.builtInParamName == BuiltInParameter.CONNECTOR_RADIUS))
                        {
                            // QmdConnectorList is a type-level text parameter in the Data group,
                            // created on first use.
                            qmdConnectorList = m_familyDocument.FamilyManager.get_Parameter("QmdConnectorList");
                            if (qmdConnectorList == null)
                            {
                                qmdConnectorList = m_familyDocument.FamilyManager.AddParameter("QmdConnectorList", BuiltInParameterGroup.PG_DATA, ParameterType.Text, false);
                            }
                            // The value is read and written for the current family type only, so
                            // the list builds up per type.
                            strQmdConnListValue = m_familyDocument.FamilyManager.CurrentType.AsString(qmdConnectorList);
                            if (strQmdConnListValue == null)
                            {
                                strQmdConnListValue = "";
                            }
                            // A separator is added only when the existing text is longer than two
                            // characters. Example: qmdTypeID 12 linked to a parameter named R
                            // gives "12;R"; a later entry with id 15 and name R2 gives
                            // "12;R;15;R2".
                            if (strQmdConnListValue.Length > 2)
                            {
                                separator = ";";
                            }
                            else
                            {
                                separator = "";
                            }
                            strQmdConnListValue = strQmdConnListValue + separator + Convert.ToString(m_qmdTypeID) + ";" + familyParameter.Definition.Name;
                            m_familyDocument.FamilyManager.Set(qmdConnectorList, strQmdConnListValue);
                        }
                    }//connectorParam.associatedFamilyParam
                    else if (connectorParam.value != null)
                    {
                        // The flags are tested independently, so an entry with several flags set
                        // is written several times and the last matching Set wins.
                        if (connectorParam.value.is_int == true)
                        {
                            paramInstance.Set(connectorParam.value.valueInt);
                        }
                        if (connectorParam.value.is_double == true)
                        {
                            paramInstance.Set(connectorParam.value.valueDouble);
                        }
                        if (connectorParam.value.is_String == true)
                        {
                            paramInstance.Set(connectorParam.value.valueString);
                        }
                        if (connectorParam.value.is_ElementId == true)
                        {
                            paramInstance.Set(connectorParam.value.valueElementId);
                        }
                    }//(connectorParam.value != null)
                }//try
                catch (Exception ex)
                {
                    error = ex;
                    m_application.WriteJournalComment("CRevFamilyConnector::rotate exception:\n" + error.ToString(), false);
                    continue;
                }
            }//for m_connectorParams
            return true;
        }

        /// <summary>
        /// Turns the stored connector by m_rotation radians about the line through m_origin along
        /// m_direction. The axis end point, at twice the direction from the origin, only has to
        /// differ from the start. Callers must have a transaction open. A zero-length direction
        /// makes Line.CreateBound throw, which is journaled and returns false.
        /// </summary>
        private bool rotate()
        {
            Line axis = null;
            Exception error = null;
            try
            {
                axis = Line.CreateBound(m_origin, m_origin.Add(m_direction.Multiply(2.0)));
                // A zero angle skips the call but still returns true.
                if (m_rotation != 0.0)
                {
                    ElementTransformUtils.RotateElement(m_familyDocument, m_connectorElement.Id, axis, m_rotation);
                }
                return true;
            }
            catch (Exception ex)
            {
                error = ex;
                m_application.WriteJournalComment("CRevFamilyConnector::rotate exception:\n" + error.ToString(), false);
                return false;
            }
        }

        /// <summary>
        /// Places the holder type found by family and type name at the model origin as a
        /// non-structural instance. Any exception from the lookup or the placement is journaled and
        /// null is returned.
        /// </summary>
        private FamilyInstance createHolderInstance()
        {
            FamilySymbol holderSymbol = null;
            FamilyInstance holderInstance = null;
            Exception error = null;
            try
            {
                holderSymbol = findFamilySymbol(m_familyDocument, m_holderFamilyName, m_holderSymbolName);

                holderInstance = m_familyDocument.NewFamilyInstance(XYZ.Zero, holderSymbol, StructuralType.NonStructural);
                // The null-conditional call skips holder families that lack this parameter instead
                // of failing.
                holderInstance.get_Parameter(BuiltInParameter.EXTRUSION_END_CAP)?.Set(0);
                return holderInstance;
            }
            catch (Exception ex)
            {
                error = ex;
                m_application.WriteJournalComment("CRevFamilyConnector::createHolderInstance exception:\n" + error.ToString(), false);
                return null;
            }
        }

        /// <summary>
        /// Applies holder entries to m_holderInstance in the same way as
        /// setValueAndParamToConnector, but finds element parameters by name with LookupParameter
        /// and family parameters by name only. A non-shared family parameter that is missing by
        /// name is added first. Each entry fails independently and the method always returns true.
        /// </summary>
        private bool setValueAndParamToConnectorHolder()
        {
            CRevElementParam connectorParam = null;
            CRevFamilyParam famParam = null;
            Parameter paramInstance = null;
            FamilyParameter familyParameter = null;
            Exception error = null;

            foreach (CRevElementParam param in m_connectorHolderParams)
            {
                connectorParam = param;
                try
                {
                    // When several parameters share this name on the holder, LookupParameter
                    // returns just one of them.
                    paramInstance = m_holderInstance.LookupParameter(connectorParam.name);
                    if (connectorParam.associatedFamilyParam != null)
                    {
                        famParam = connectorParam.associatedFamilyParam;
                        familyParameter = m_familyDocument.FamilyManager.get_Parameter(famParam.name);
                        if ((familyParameter == null) && (famParam.isShared == false))
                        {
                            familyParameter = m_familyDocument.FamilyManager.AddParameter(famParam.name, famParam.group, famParam.type, famParam.isInstance);
                        }
                        m_familyDocument.FamilyManager.AssociateElementParameterToFamilyParameter(paramInstance, familyParameter);
                    }//connectorParam.associatedFamilyParam
                    else if (connectorParam.value != null)
                    {
                        if (connectorParam.value.is_int == true)
                        {
                            paramInstance.Set(connectorParam.value.valueInt);
                        }
                        if (connectorParam.value.is_double == true)
                        {
                            paramInstance.Set(connectorParam.value.valueDouble);
                        }
                        if (connectorParam.value.is_String == true)
                        {
                            paramInstance.Set(connectorParam.value.valueString);
                        }
                        if (connectorParam.value.is_ElementId == true)
                        {
                            paramInstance.Set(connectorParam.value.valueElementId);
                        }
                    }//(connectorParam.value != null)
                }//try
                catch (Exception ex)
                {
                    error = ex;
                    m_application.WriteJournalComment("CRevFamilyConnector::setValueAndParamToConnectorHolder exception:\n" + error.ToString(), false);
                    continue;
                }
            }//for m_connParams
            return true;
        }

        /// <summary>
        /// Scans every FamilySymbol in document and returns the first whose type name and family
        /// name both equal the given ones, ignoring case; null when none matches. Example: the
        /// names "Holder" and "type a" also match a type named "Type A" in family "HOLDER".
        /// </summary>
        private FamilySymbol findFamilySymbol(Document document, string familyName, string symbolName)
        {
            ElementClassFilter elemClFilter = null;
            FilteredElementCollector collector = null;
            IList<Element> familyTypes = null;
            IEnumerator<Element> etor = null;
            Element elem = null;
            FamilySymbol familyTypeElement = null;

            elemClFilter = new ElementClassFilter(typeof(FamilySymbol));
            collector = new FilteredElementCollector(document);
            collector.WherePasses(elemClFilter);
            familyTypes = collector.ToElements();
            etor = familyTypes.GetEnumerator();
            // The using disposes the enumerator once the scan returns, whether or not a match was
            // found.
            using (etor)
            {
                while (etor.MoveNext())
                {
                    elem = etor.Current;
                    familyTypeElement = (FamilySymbol)elem;
                    if ((familyTypeElement.Name.Equals(symbolName, StringComparison.OrdinalIgnoreCase)) && (familyTypeElement.Family.Name.Equals(familyName, StringComparison.OrdinalIgnoreCase)) == true)
                    {
                        return familyTypeElement;
                    }
                }
                return null;
            }
        }
#endregion
    }
}
