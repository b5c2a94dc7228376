// Stand-in for the CAD host API: namespace OblaLio.Geometry. The value types do real math; the rest are
// declarations of what src/ uses or implements.
using System;

namespace OblaLio.Geometry
{
    public struct Point3D
    {
        public double X, Y, Z;
        public Point3D(double x, double y, double z) { X = x; Y = y; Z = z; }
        public static double GetDistanceOfTwoPoints(Point3D a, Point3D b) { return Math.Sqrt(GetDistanceSquaredOfTwoPoints(a, b)); }
        public static double GetDistanceSquaredOfTwoPoints(Point3D a, Point3D b) { var d = a - b; return Vector.Dot(d, d); }
        public static Vector operator -(Point3D a, Point3D b) { return new Vector(a.X - b.X, a.Y - b.Y, a.Z - b.Z); }
        public static Point3D operator -(Point3D a, Vector v) { return new Point3D(a.X - v.X, a.Y - v.Y, a.Z - v.Z); }
        public static Point3D operator +(Point3D a, Vector v) { return new Point3D(a.X + v.X, a.Y + v.Y, a.Z + v.Z); }
        public override string ToString() { return $"({X}, {Y}, {Z})"; }
    }

    public struct Vector
    {
        public double X, Y, Z;
        public Vector(double x, double y, double z) { X = x; Y = y; Z = z; }
        public static Vector Zero => new Vector();
        public double Magnitude => Math.Sqrt(Dot(this, this));
        public static double Dot(Vector a, Vector b) { return a.X * b.X + a.Y * b.Y + a.Z * b.Z; }
        public static double Dot(Direction d, Vector v) { return d.X * v.X + d.Y * v.Y + d.Z * v.Z; }
        public static double Dot(Vector v, Direction d) { return Dot(d, v); }
        public static Vector operator *(Vector v, double s) { return new Vector(v.X * s, v.Y * s, v.Z * s); }
        public static Vector operator +(Vector a, Vector b) { return new Vector(a.X + b.X, a.Y + b.Y, a.Z + b.Z); }
        public static Vector operator -(Vector a, Vector b) { return new Vector(a.X - b.X, a.Y - b.Y, a.Z - b.Z); }
    }

    /// <summary>A unit vector.</summary>
    public struct Direction
    {
        public double X, Y, Z;
        public Direction(double x, double y, double z)
        {
            double l = Math.Sqrt(x * x + y * y + z * z);
            X = x / l; Y = y / l; Z = z / l;
        }
        public static Vector operator *(Direction d, double s) { return new Vector(d.X * s, d.Y * s, d.Z * s); }
    }

    /// <summary>An affine 3D transform: a 3x3 part and a translation.</summary>
    public class Matrix
    {
        readonly double[] m = { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0 };
        public static Matrix Identity => new Matrix();
        public static Matrix CreateTranslation(Vector v) { var r = new Matrix(); r.m[3] = v.X; r.m[7] = v.Y; r.m[11] = v.Z; return r; }
        public static Matrix CreateScale(double s) { var r = new Matrix(); r.m[0] = r.m[5] = r.m[10] = s; return r; }
        public static Point3D operator *(Matrix t, Point3D p)
        {
            var m = t.m;
            return new Point3D(m[0] * p.X + m[1] * p.Y + m[2] * p.Z + m[3], m[4] * p.X + m[5] * p.Y + m[6] * p.Z + m[7], m[8] * p.X + m[9] * p.Y + m[10] * p.Z + m[11]);
        }
    }

    public struct Box { }
    public struct Interval { public double Start, End; public Interval(double start, double end) { Start = start; End = end; } }
    public struct BoxUV { public Interval RangeU, RangeV; public BoxUV(Interval u, Interval v) { RangeU = u; RangeV = v; } }
    public struct ParamUV { public double U, V; public ParamUV(double u, double v) { U = u; V = v; } }
    public struct UV<T> { public T U, V; }
    public struct Bounds<T> { public T Start, End; public Bounds(T start, T end) { Start = start; End = end; } }

    public interface IPlane { Point3D Origin { get; } Direction Direction { get; } }
    public class Plane : IPlane
    {
        public Plane(Point3D origin, Direction direction) { Origin = origin; Direction = direction; }
        public Plane(IPlane other) : this(other.Origin, other.Direction) { }
        public Point3D Origin { get; }
        public Direction Direction { get; }
    }

    public interface ILine { }
    public class Line : ILine
    {
        public Line(Point3D origin, Direction direction) { Origin = origin; Direction = direction; }
        public Point3D Origin { get; }
        public Direction Direction { get; }
    }

    public interface IGeometry { }
    public interface ICurve : IGeometry
    {
        ICurveEvaluation Evaluate(double param);
        ICurveEvaluation ProjectPoint(Point3D point);
    }
    public interface ICurveEvaluation { Point3D Point { get; } double Param { get; } Vector Derivative { get; } Vector Derivative2 { get; } }
    public class CurveEvaluation : ICurveEvaluation
    {
        public CurveEvaluation(double param, Point3D point, Vector derivative, Vector derivative2) { Param = param; Point = point; Derivative = derivative; Derivative2 = derivative2; }
        public Point3D Point { get; }
        public double Param { get; }
        public Vector Derivative { get; }
        public Vector Derivative2 { get; }
    }
    public interface ISurface : IGeometry { ISurfaceEvaluation Evaluate(ParamUV param); }
    public interface ISurfaceEvaluation { Point3D Point { get; } ParamUV Param { get; } }
    public class SurfaceEvaluation : ISurfaceEvaluation
    {
        public SurfaceEvaluation(ParamUV param, Point3D point) { Param = param; Point = point; }
        public Point3D Point { get; }
        public ParamUV Param { get; }
    }
    public interface ITrimmedSurface { ISurfaceEvaluation ProjectPoint(Point3D point); }
    public interface IBoundedGeometry { IGeometry Geometry { get; } }
    public interface IParameterization { }
    public class Parameterization : IParameterization
    {
        public Parameterization(ParamForm form, ParamType type, Bounds<double?> bounds) { Bounds = bounds; }
        public Bounds<double?> Bounds { get; }
    }

    public static class Accuracy { public const double FitTolerance = 1e-6; }

    public enum ParamForm { Arbitrary }
    public enum ParamType { Circular }
    public enum SurfaceType { SubDiv }
    public enum GeometryComparison { NotEqual, Same }
    public enum ModelerBehavior { Default }
    public enum UorV { U, V }
    public enum Containment { Inside, Outside }
    public enum GeometryRepairStatus { None }

    public interface IFrame { }
    public interface IHasGeometry { }
    public interface ISurfaceMathEvaluation { }
    public interface ITrimmedCurve { }
    public interface ISurfaceCurveIntPoint { }
    public interface ISurfaceSurfaceIntersection { }
    public class BSplineData { }
    public class NurbsSurfaceData { }
    public class NonUniformScale { }
}
