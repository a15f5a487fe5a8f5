using System;
using Autodesk.Revit.DB;
using WelvidorRevitAPI151;
namespace Welvidor.RevitCommonUtils
{
    public partial class CRevFamilyConnector
    {
#region Methods

        public void connectorParamsAdd(BuiltInParameter elemParam,
                                       string           familyParam,
                                       ParameterType    familyParamType,
                                       BuiltInParameterGroup familyParamGroup)
        {
            connectorParamsAdd(elemParam, familyParam, familyParamType, familyParamGroup, false);
        }

        public void holderParamsAdd(string      elemParam,
                                    string      familyParam,
                                    ParameterType familyParamType,
                                    BuiltInParameterGroup familyParamGroup)
        {
            holderParamsAdd(elemParam, familyParam, familyParamType, familyParamGroup, false);
        }

        /// <summary>
        /// The connector as the static geometry converter gives it: place in spherical coordinates (radius in mm,
        /// theta from the z axis, phi from the x axis in the xy plane, radians) and direction in the same angles.
        /// </summary>
        public CMagiConnector convertToMagiConnector()
        {
            CMagiConnector magiConnector = new CMagiConnector();
            double radius = m_origin.GetLength();

            magiConnector.ConTypeID = (short)m_qmdTypeID;
            magiConnector.Origin = m_origin;
            magiConnector.Direction = m_direction;
            magiConnector.Normal = m_qmdNormal;
            magiConnector.ConLocR = radius * 304.8;
            magiConnector.ConcLocTheta = radius > 0.0 ? Math.Acos(Math.Max(-1.0, Math.Min(1.0, m_origin.Z / radius))) : 0.0;
            magiConnector.ConcLocPhi = Math.Atan2(m_origin.Y, m_origin.X);
            magiConnector.ConcDirTheta = Math.Acos(Math.Max(-1.0, Math.Min(1.0, m_direction.Normalize().Z)));
            magiConnector.ConcDirPhi = Math.Atan2(m_direction.Y, m_direction.X);
            magiConnector.Dim1 = m_pipeSize * 304.8;
            return magiConnector;
        }

#endregion

#region properties

        /// <summary>
        /// Profile of a duct connector: the profile type its parameters give, rectangular when it has a width,
        /// else round.
        /// </summary>
        public ConnectorProfileType connectorProfileType
        {
            get
                {
                    bool hasWidth = false;
                    foreach (CRevElementParam param in m_connectorParams)
                    {
                        if (param.builtInParamName == BuiltInParameter.CONNECTOR_PROFILE_TYPE && param.value != null && param.value.is_int)
                        {
                            return (ConnectorProfileType)param.value.valueInt;
                        }
                        if (param.builtInParamName == BuiltInParameter.CONNECTOR_WIDTH)
                        {
                            hasWidth = true;
                        }
                    }
                    return hasWidth ? ConnectorProfileType.Rectangular : ConnectorProfileType.Round;
                }
        }

#endregion

#region helper methods

        /// <summary>
        /// The face of the holder cube that lies in the plane through origin and faces the connector's direction.
        /// </summary>
        private PlanarFace planarFaceFromCube(Extrusion cube, XYZ origin)
        {
            Options options = new Options();
            options.ComputeReferences = true;
            foreach (GeometryObject geomObject in cube.get_Geometry(options))
            {
                PlanarFace face = planarFaceOfSolid(geomObject as Solid, origin, m_direction);
                if (face != null)
                {
                    return face;
                }
            }
            return null;
        }

        /// <summary>
        /// The face of the connector holder's symbol geometry through point (holder coordinates) that faces
        /// outwards along the holder's z axis: the holder's parameters move it and the connector on it.
        /// </summary>
        private PlanarFace planarFaceFromHolder(FamilyInstance holder, XYZ point)
        {
            Options options = new Options();
            options.ComputeReferences = true;
            foreach (GeometryObject geomObject in holder.get_Geometry(options))
            {
                GeometryInstance instance = geomObject as GeometryInstance;
                if (instance == null)
                {
                    continue;
                }
                foreach (GeometryObject symbolObject in instance.GetSymbolGeometry())
                {
                    PlanarFace face = planarFaceOfSolid(symbolObject as Solid, point, XYZ.BasisZ);
                    if (face != null)
                    {
                        return face;
                    }
                }
            }
            return null;
        }

        private static PlanarFace planarFaceOfSolid(Solid solid, XYZ point, XYZ normal)
        {
            if (solid == null)
            {
                return null;
            }
            foreach (Face face in solid.Faces)
            {
                PlanarFace planarFace = face as PlanarFace;
                if (planarFace != null &&
                    Math.Abs(point.Subtract(planarFace.Origin).DotProduct(planarFace.FaceNormal)) < 1e-6 &&
                    planarFace.FaceNormal.IsAlmostEqualTo(normal.Normalize(), 1e-6))
                {
                    return planarFace;
                }
            }
            return null;
        }

#endregion
    }
}
