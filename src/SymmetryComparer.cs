using System;
using OblaLio.Modeler;
using OblaLio.Geometry;
using OblaLio.Settings;
using Point3D = OblaLio.Geometry.Point3D;
using Vector3D = OblaLio.Geometry.Vector;
using System.Collections.Generic;
using System.Collections;

#region Vertex that stores symmetry member of all other VertexWithSymmetryPlane objects
// A class containing Vertex with SymmetryPlane member
class VertexWithSymmetryPlane
{
    public OblaLio.Geometry.IPlane symmetryPlane = null;
    public IVertex Vertex;
    public VertexWithSymmetryPlane(OblaLio.Geometry.IPlane symmetryPlane, IVertex v)
    {
        this.symmetryPlane = symmetryPlane;
        this.Vertex = v;
    }
}

// A comparer for the class VertexWithSymmetryPlane 
class SymmetryComparer : IEqualityComparer<VertexWithSymmetryPlane>
{
    /// <summary>
    /// Two vertices match when their projections onto the symmetry plane lie within FitTolerance,
    /// so a point and its mirror image compare equal. Only v1's plane is used.
    /// </summary>
    public virtual bool Equals(VertexWithSymmetryPlane v1, VertexWithSymmetryPlane v2)
    {
        bool isEqual = false;
        OblaLio.Geometry.Point3D pt1 = v1.Vertex.Position;
        OblaLio.Geometry.Point3D pt2 = v2.Vertex.Position;

        Point3D origin = v1.symmetryPlane.Origin;
        Direction normal = v1.symmetryPlane.Direction;

        Vector3D fromOrigin1 = pt1 - origin;
        Vector3D fromOrigin2 = pt2 - origin;

        Double proj_pt1_onto_normal = OblaLio.Geometry.Vector.Dot(normal, fromOrigin1);
        Double proj_pt2_onto_normal = OblaLio.Geometry.Vector.Dot(normal, fromOrigin2);

        // Removes the component along the normal, leaving the foot of the point on the plane. With
        // origin at zero and normal +Z, (1,2,5) and (1,2,-5) both project to (1,2,0).
        Vector3D normalPart1 = normal * proj_pt1_onto_normal;
        Point3D foot1 = pt1 - normalPart1;

        Vector3D normalPart2 = normal * proj_pt2_onto_normal;
        Point3D foot2 = pt2 - normalPart2;

        Double distance = OblaLio.Geometry.Point3D.GetDistanceOfTwoPoints(foot1, foot2);
        if (distance < OblaLio.Geometry.Accuracy.FitTolerance)
        {
            isEqual = true;
        }
        return isEqual;
    }

    /// <summary>
    /// Hashes the vertex's foot on the symmetry plane, rounded to a grid coarser than FitTolerance,
    /// so a vertex and its mirror image share a hash and lookups reach Equals for them.
    /// </summary>
    public virtual int GetHashCode(VertexWithSymmetryPlane v)
    {
        Direction normal = v.symmetryPlane.Direction;
        Point3D foot = v.Vertex.Position - normal * OblaLio.Geometry.Vector.Dot(normal, v.Vertex.Position - v.symmetryPlane.Origin);
        double grid = OblaLio.Geometry.Accuracy.FitTolerance * 1000;
        return HashCode.Combine(Math.Round(foot.X / grid), Math.Round(foot.Y / grid), Math.Round(foot.Z / grid));
    }
}
#endregion
