/*
 * Moves and turns a placed family instance the way the silencer insertion needs: to a point, about an
 * axis through its location point, and so that its two end connectors face the ways two given
 * connectors face (the end connectors of a bend, or of a duct). The work is done by the host's
 * ElementTransformUtils; the instance's connectors follow once the document is regenerated.
 */
namespace Welvidor.Privoza
{
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;

public static class CInstanceCreator
{
    /// <summary>
    /// Moves the instance so that its location point is at the point.
    /// </summary>
    public static bool moveTo( FamilyInstance instance, XYZ point ) {
        LocationPoint lp = instance.Location as LocationPoint;
        if ( null == lp || null == point )
            return false;

        XYZ translation = point.Subtract( lp.Point );
        if ( !translation.IsZeroLength() )
            ElementTransformUtils.MoveElement( instance.Document, instance.Id, translation );

        return true;
    }

    /// <summary>
    /// Turns the instance by the angle (radians) about the axis direction through its location point.
    /// </summary>
    public static bool rotateInstance( FamilyInstance instance, XYZ axisDir, double angle ) {
        LocationPoint lp = instance.Location as LocationPoint;
        if ( null == lp || null == axisDir || axisDir.IsZeroLength() )
            return false;

        if ( Math.Abs( angle ) > 1e-12 ) {
            Line axis = Line.CreateBound( lp.Point, lp.Point.Add( axisDir.Normalize() ) );
            ElementTransformUtils.RotateElement( instance.Document, instance.Id, axis, angle );
        }

        return true;
    }

    /// <summary>
    /// Turns the instance about its location point so that its two end connectors face as the two given
    /// connectors face. The ends must meet at the angle the given connectors meet at. Of the two ways to pair
    /// them, the end that is nearer to facing as the first connector is turned to it; the second end is then
    /// turned about the first connector's direction to face as the second.
    /// </summary>
    public static bool rotateInstance( FamilyInstance instance, List<Connector> connectors ) {
        List<XYZ> ends = endDirections( instance );
        if ( null == ends || null == connectors || 2 != connectors.Count )
            return false;

        XYZ to0 = connectors[0].CoordinateSystem.BasisZ;
        XYZ to1 = connectors[1].CoordinateSystem.BasisZ;
        if ( Math.Abs( ends[0].AngleTo( ends[1] ) - to0.AngleTo( to1 ) ) > 1e-6 )
            return false;

        int first = ends[0].AngleTo( to0 ) <= ends[1].AngleTo( to0 ) ? 0 : 1;
        XYZ from = ends[first];

        // turn the first end to face as the first connector
        double angle = from.AngleTo( to0 );
        XYZ axis = from.CrossProduct( to0 );
        if ( axis.IsZeroLength() && angle > Math.PI / 2 ) {
            // facing the opposite way: half a turn about the perpendicular nearest to upright
            axis = from.CrossProduct( XYZ.BasisZ ).CrossProduct( from );
            if ( axis.IsZeroLength() )
                axis = XYZ.BasisX;
        }
        if ( !axis.IsZeroLength() && !rotateInstance( instance, axis, angle ) )
            return false;
        instance.Document.Regenerate();

        // turn the second end about the first connector's direction to face as the second connector
        ends = endDirections( instance );
        XYZ second = ends[1 - first];
        if ( !second.IsAlmostEqualTo( to1, 1e-9 ) ) {
            if ( !rotateInstance( instance, to0, second.AngleOnPlaneTo( to1, to0 ) ) )
                return false;
            instance.Document.Regenerate();
            ends = endDirections( instance );
        }

        return ends[first].IsAlmostEqualTo( to0, 1e-6 ) && ends[1 - first].IsAlmostEqualTo( to1, 1e-6 );
    }

    private static List<XYZ> endDirections( FamilyInstance instance ) {
        List<XYZ> directions = new List<XYZ>();

        foreach ( Connector con in instance.MEPModel.ConnectorManager.Connectors ) {
            if ( con.ConnectorType == ConnectorType.End )
                directions.Add( con.CoordinateSystem.BasisZ );
        }

        return 2 == directions.Count ? directions : null;
    }
}
}
