// Stand-in for the CAD host's geometry API (Teigha.Geometry): points, vectors, 4x4 affine matrices,
// planes, lines and point collections, computed with plain double math.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace Teigha.Geometry
{
    public class Tolerance
    {
        public Tolerance(double equalVector, double equalPoint)
        {
            EqualVector = equalVector;
            EqualPoint = equalPoint;
        }

        public static Tolerance Global { get; } = new Tolerance(1e-12, 1e-10);
        public double EqualVector { get; }
        public double EqualPoint { get; }
    }

    /// <summary>
    /// In this stub a Point2d can only be made as the default (0,0), because it has no constructor;
    /// the library's Point2d also takes x and y.
    /// </summary>
    public struct Point2d
    {
        public double X { get; }
        public double Y { get; }
    }

    public struct Point3d
    {
        public Point3d(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }
        public static Point3d Origin => new Point3d(0, 0, 0);

        public bool IsEqualTo(Point3d p) => IsEqualTo(p, Tolerance.Global);
        public bool IsEqualTo(Point3d p, Tolerance tol) => DistanceTo(p) <= tol.EqualPoint;
        public double DistanceTo(Point3d p) => (p - this).Length;
        public Vector3d GetAsVector() => new Vector3d(X, Y, Z);

        /// <summary>Moves the point along dir until it lies on the plane.</summary>
        public Point3d Project(Plane plane, Vector3d dir)
        {
            var hits = plane.IntersectWith(new Line3d(this, dir));
            if (hits.Length == 0)
            {
                throw new InvalidOperationException("Projection direction is parallel to the plane.");
            }
            return hits[0];
        }

        public Point3d TransformBy(Matrix3d m) => m.Apply(X, Y, Z, 1.0);

        /// <summary>
        /// Equals compares the coordinates exactly, without tolerance, and this stub defines no ==
        /// or != operators for Point3d, which the library's Point3d has, so points can only be
        /// compared through Equals or IsEqualTo.
        /// </summary>
        public override bool Equals(object obj) => obj is Point3d p && p.X == X && p.Y == Y && p.Z == Z;
        public override int GetHashCode() => (X.GetHashCode() * 397 ^ Y.GetHashCode()) * 397 ^ Z.GetHashCode();
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0},{1},{2})", X, Y, Z);

        public static Point3d operator +(Point3d p, Vector3d v) => new Point3d(p.X + v.X, p.Y + v.Y, p.Z + v.Z);
        public static Point3d operator -(Point3d p, Vector3d v) => new Point3d(p.X - v.X, p.Y - v.Y, p.Z - v.Z);
        public static Vector3d operator -(Point3d a, Point3d b) => new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
    }

    /// <summary>
    /// This stub's Vector3d has no TransformBy, unlike the library's, so a vector can only be moved
    /// by a matrix here through Matrix3d.Apply with w = 0.
    /// </summary>
    public struct Vector3d
    {
        public Vector3d(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }
        public double Length => Math.Sqrt(X * X + Y * Y + Z * Z);
        public static Vector3d XAxis => new Vector3d(1, 0, 0);
        public static Vector3d YAxis => new Vector3d(0, 1, 0);
        public static Vector3d ZAxis => new Vector3d(0, 0, 1);

        public Vector3d CrossProduct(Vector3d v) => new Vector3d(Y * v.Z - Z * v.Y, Z * v.X - X * v.Z, X * v.Y - Y * v.X);
        public double DotProduct(Vector3d v) => X * v.X + Y * v.Y + Z * v.Z;
        public Vector3d GetNormal() => this / Length;
        public Vector3d Negate() => -this;
        public Vector3d MultiplyBy(double f) => this * f;

        /// <summary>Angle between the two vectors, 0..pi.</summary>
        public double GetAngleTo(Vector3d v) => Math.Atan2(CrossProduct(v).Length, DotProduct(v));

        /// <summary>True for the same or the opposite direction.</summary>
        public bool IsParallelTo(Vector3d v) => CrossProduct(v).Length <= Tolerance.Global.EqualVector * Length * v.Length;

        /// <summary>Right-hand rotation about axis (Rodrigues).</summary>
        public Vector3d RotateBy(double angle, Vector3d axis)
        {
            var k = axis.GetNormal();
            double c = Math.Cos(angle);
            double s = Math.Sin(angle);
            return this * c + k.CrossProduct(this) * s + k * (k.DotProduct(this) * (1 - c));
        }

        /// <summary>The component perpendicular to normal.</summary>
        public Vector3d OrthoProjectTo(Vector3d normal) => this - normal * (DotProduct(normal) / normal.DotProduct(normal));

        public static Vector3d operator *(Vector3d v, double f) => new Vector3d(v.X * f, v.Y * f, v.Z * f);
        public static Vector3d operator /(Vector3d v, double f) => new Vector3d(v.X / f, v.Y / f, v.Z / f);
        public static Vector3d operator -(Vector3d v) => new Vector3d(-v.X, -v.Y, -v.Z);
        public static Vector3d operator +(Vector3d a, Vector3d b) => new Vector3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Vector3d operator -(Vector3d a, Vector3d b) => new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
    }

    /// <summary>
    /// 4x4 row-major matrix acting on column vectors. The default value is all zeros, not identity.
    /// </summary>
    public struct Matrix3d
    {
        private readonly double[] m;

        private Matrix3d(double[] m)
        {
            this.m = m;
        }

        private double E(int r, int c) => m == null ? 0.0 : m[r * 4 + c];

        public static Matrix3d Identity => FromAxes(Point3d.Origin, Vector3d.XAxis, Vector3d.YAxis, Vector3d.ZAxis);

        public static Matrix3d Displacement(Vector3d v) => FromAxes(Point3d.Origin + v, Vector3d.XAxis, Vector3d.YAxis, Vector3d.ZAxis);

        /// <summary>Maps the "from" coordinate system onto the "to" coordinate system.</summary>
        public static Matrix3d AlignCoordinateSystem(Point3d fromOrigin, Vector3d fromX, Vector3d fromY, Vector3d fromZ,
            Point3d toOrigin, Vector3d toX, Vector3d toY, Vector3d toZ)
        {
            return FromAxes(toOrigin, toX, toY, toZ) * FromAxes(fromOrigin, fromX, fromY, fromZ).Inverse();
        }

        /// <summary>Plane coordinates (x along the plane's X axis, z along its normal) to world.</summary>
        public static Matrix3d PlaneToWorld(Plane plane)
        {
            var cs = plane.GetCoordinateSystem();
            return FromAxes(cs.Origin, cs.Xaxis, cs.Yaxis, cs.Zaxis);
        }

        public static Matrix3d WorldToPlane(Plane plane) => PlaneToWorld(plane).Inverse();

        private static Matrix3d FromAxes(Point3d o, Vector3d x, Vector3d y, Vector3d z)
        {
            return new Matrix3d(new[]
            {
                x.X, y.X, z.X, o.X,
                x.Y, y.Y, z.Y, o.Y,
                x.Z, y.Z, z.Z, o.Z,
                0.0, 0.0, 0.0, 1.0,
            });
        }

        /// <summary>(a * b) applied to p equals a applied to (b applied to p).</summary>
        public static Matrix3d operator *(Matrix3d a, Matrix3d b)
        {
            var r = new double[16];
            for (int i = 0; i < 4; i++)
            {
                for (int j = 0; j < 4; j++)
                {
                    for (int k = 0; k < 4; k++)
                    {
                        r[i * 4 + j] += a.E(i, k) * b.E(k, j);
                    }
                }
            }
            return new Matrix3d(r);
        }

        /// <summary>Gauss-Jordan inversion with partial pivoting.</summary>
        public Matrix3d Inverse()
        {
            var a = new double[4, 8];
            for (int i = 0; i < 4; i++)
            {
                for (int j = 0; j < 4; j++)
                {
                    a[i, j] = E(i, j);
                }
                a[i, i + 4] = 1.0;
            }
            for (int c = 0; c < 4; c++)
            {
                int p = c;
                for (int r = c + 1; r < 4; r++)
                {
                    if (Math.Abs(a[r, c]) > Math.Abs(a[p, c]))
                    {
                        p = r;
                    }
                }
                if (Math.Abs(a[p, c]) < 1e-300)
                {
                    throw new InvalidOperationException("Matrix is singular.");
                }
                for (int j = 0; j < 8; j++)
                {
                    double t = a[c, j];
                    a[c, j] = a[p, j];
                    a[p, j] = t;
                }
                double d = a[c, c];
                for (int j = 0; j < 8; j++)
                {
                    a[c, j] /= d;
                }
                for (int r = 0; r < 4; r++)
                {
                    if (r != c && a[r, c] != 0.0)
                    {
                        double f = a[r, c];
                        for (int j = 0; j < 8; j++)
                        {
                            a[r, j] -= f * a[c, j];
                        }
                    }
                }
            }
            var res = new double[16];
            for (int i = 0; i < 4; i++)
            {
                for (int j = 0; j < 4; j++)
                {
                    res[i * 4 + j] = a[i, j + 4];
                }
            }
            return new Matrix3d(res);
        }

        /// <summary>Applies the matrix to (x, y, z, w); w = 1 for points, 0 for vectors.</summary>
        internal Point3d Apply(double x, double y, double z, double w)
        {
            return new Point3d(
                E(0, 0) * x + E(0, 1) * y + E(0, 2) * z + E(0, 3) * w,
                E(1, 0) * x + E(1, 1) * y + E(1, 2) * z + E(1, 3) * w,
                E(2, 0) * x + E(2, 1) * y + E(2, 2) * z + E(2, 3) * w);
        }
    }

    public class CoordinateSystem3d
    {
        public CoordinateSystem3d(Point3d origin, Vector3d xAxis, Vector3d yAxis, Vector3d zAxis)
        {
            Origin = origin;
            Xaxis = xAxis;
            Yaxis = yAxis;
            Zaxis = zAxis;
        }

        public Point3d Origin { get; }
        public Vector3d Xaxis { get; }
        public Vector3d Yaxis { get; }
        public Vector3d Zaxis { get; }
    }

    public class PointOnSurface
    {
        private readonly Point3d point;

        public PointOnSurface(Point3d point)
        {
            this.point = point;
        }

        public Point3d GetPoint() => point;
    }

    /// <summary>Infinite plane with an orthonormal in-plane axis pair.</summary>
    public class Plane
    {
        private readonly Vector3d xAxis;
        private readonly Vector3d yAxis;

        /// <summary>The world XY plane.</summary>
        public Plane() : this(Point3d.Origin, Vector3d.XAxis, Vector3d.YAxis)
        {
        }

        /// <summary>In-plane X axis from the DXF arbitrary-axis algorithm.</summary>
        public Plane(Point3d origin, Vector3d normal)
        {
            PointOnPlane = origin;
            Normal = normal.GetNormal();
            var ax = Math.Abs(Normal.X) < 1.0 / 64 && Math.Abs(Normal.Y) < 1.0 / 64
                ? Vector3d.YAxis.CrossProduct(Normal)
                : Vector3d.ZAxis.CrossProduct(Normal);
            xAxis = ax.GetNormal();
            yAxis = Normal.CrossProduct(xAxis);
        }

        public Plane(Point3d origin, Vector3d uAxis, Vector3d vAxis)
        {
            PointOnPlane = origin;
            xAxis = uAxis.GetNormal();
            Normal = uAxis.CrossProduct(vAxis).GetNormal();
            yAxis = Normal.CrossProduct(xAxis);
        }

        public Vector3d Normal { get; }
        public Point3d PointOnPlane { get; }

        public CoordinateSystem3d GetCoordinateSystem() => new CoordinateSystem3d(PointOnPlane, xAxis, yAxis, Normal);

        public double GetSignedDistanceTo(Point3d p) => (p - PointOnPlane).DotProduct(Normal);

        public PointOnSurface GetClosestPointTo(Point3d p) => new PointOnSurface(p - Normal * GetSignedDistanceTo(p));

        /// <summary>Empty when the line is parallel to the plane.</summary>
        public Point3d[] IntersectWith(Line3d line)
        {
            double den = line.Direction.DotProduct(Normal);
            if (Math.Abs(den) <= Tolerance.Global.EqualVector * line.Direction.Length)
            {
                return new Point3d[0];
            }
            double t = -GetSignedDistanceTo(line.PointOnLine) / den;
            return new[] { line.PointOnLine + line.Direction * t };
        }

        /// <summary>Null when the planes are parallel.</summary>
        public Line3d IntersectWith(Plane other)
        {
            if (Normal.IsParallelTo(other.Normal))
            {
                return null;
            }
            var u = Normal.CrossProduct(other.Normal);
            double h1 = PointOnPlane.GetAsVector().DotProduct(Normal);
            double h2 = other.PointOnPlane.GetAsVector().DotProduct(other.Normal);
            var p = (other.Normal.CrossProduct(u) * h1 + u.CrossProduct(Normal) * h2) / u.DotProduct(u);
            return new Line3d(Point3d.Origin + p, u.GetNormal());
        }
    }

    /// <summary>
    /// This stub's Line3d derives from nothing, while the library's Line3d is a Curve3d through
    /// LinearEntity3d, so here it can't be passed where a curve is expected.
    /// </summary>
    public class Line3d
    {
        public Line3d(Point3d point, Vector3d direction)
        {
            PointOnLine = point;
            Direction = direction;
        }

        public Point3d PointOnLine { get; }
        public Vector3d Direction { get; }
    }

    /// <summary>
    /// Curve3d is empty in this stub, while the library's offers curve queries such as
    /// GetClosestPointTo, so the only curve code here is LineSegment3d's own members.
    /// </summary>
    public abstract class Curve3d
    {
    }

    public class PointOnCurve3d
    {
        public PointOnCurve3d(Point3d point)
        {
            Point = point;
        }

        public Point3d Point { get; }
    }

    public class LineSegment3d : Curve3d
    {
        public LineSegment3d(Point3d start, Point3d end)
        {
            StartPoint = start;
            EndPoint = end;
        }

        public Point3d StartPoint { get; }
        public Point3d EndPoint { get; }

        /// <summary>n points evenly spaced from StartPoint to EndPoint, both included.</summary>
        public PointOnCurve3d[] GetSamplePoints(int n)
        {
            var pts = new PointOnCurve3d[n];
            var d = EndPoint - StartPoint;
            for (int i = 0; i < n; i++)
            {
                pts[i] = new PointOnCurve3d(StartPoint + d * ((double)i / (n - 1)));
            }
            return pts;
        }
    }

    /// <summary>
    /// This stub's collection only adds and enumerates; it has no Count or indexer like the
    /// library's Point3dCollection, so callers must enumerate to count or reach a point.
    /// </summary>
    public class Point3dCollection : IEnumerable<Point3d>
    {
        private readonly List<Point3d> items = new List<Point3d>();

        public Point3dCollection()
        {
        }

        public Point3dCollection(Point3d[] points)
        {
            items.AddRange(points);
        }

        public void Add(Point3d p) => items.Add(p);

        public IEnumerator<Point3d> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
