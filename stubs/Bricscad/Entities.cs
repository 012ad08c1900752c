// Stand-in for the CAD host's entities (Teigha.DatabaseServices): block references, 2D and 3D
// polylines, planar regions and box solids, with sub-entity paths.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Teigha.Geometry;

namespace Teigha.DatabaseServices
{
    public enum SubentityType
    {
        Null,
        Face,
    }

    public enum Poly3dType
    {
        SimplePoly,
    }

    public struct SubentityId
    {
        public SubentityId(SubentityType type, int index)
        {
            Type = type;
        }

        public SubentityType Type { get; }
    }

    /// <summary>The ids from the outermost container down to the entity, and which part of it.</summary>
    public struct FullSubentityPath
    {
        private readonly ObjectId[] m_ids;

        public FullSubentityPath(ObjectId[] ids, SubentityId subentId)
        {
            m_ids = ids;
            SubentId = subentId;
        }

        public static FullSubentityPath Null => new FullSubentityPath(new ObjectId[0], new SubentityId(SubentityType.Null, 0));
        public SubentityId SubentId { get; }

        public ObjectId[] GetObjectIds() => m_ids;
    }

    public class ViewTableRecord
    {
        public Vector3d ViewDirection { get; internal set; }
    }

    public class Entity : DBObject
    {
        /// <summary>The block (or model space) the entity was appended to.</summary>
        internal BlockTableRecord Owner { get; set; }

        /// <summary>A new entity for the given part of this one, or null when it has no such part.</summary>
        public virtual Entity GetSubentity(FullSubentityPath path) => null;
    }

    public class BlockReference : Entity
    {
        public BlockReference(Point3d position, ObjectId blockId)
        {
            BlockTableRecord = blockId;
            BlockTransform = Matrix3d.Displacement(position.GetAsVector());
        }

        public ObjectId BlockTableRecord { get; }

        /// <summary>Maps the block definition's coordinates to those of the owner.</summary>
        public Matrix3d BlockTransform { get; private set; }

        public void TransformBy(Matrix3d transform)
        {
            BlockTransform = transform * BlockTransform;
        }
    }

    /// <summary>Shared math of the point-list entities.</summary>
    internal static class PointList
    {
        /// <summary>The plane through the first point with the loop's Newell normal.</summary>
        internal static Plane PlaneOf(IList<Point3d> pts)
        {
            double x = 0, y = 0, z = 0;
            for (int i = 0; i < pts.Count; i++)
            {
                Point3d a = pts[i];
                Point3d b = pts[(i + 1) % pts.Count];
                x += (a.Y - b.Y) * (a.Z + b.Z);
                y += (a.Z - b.Z) * (a.X + b.X);
                z += (a.X - b.X) * (a.Y + b.Y);
            }
            return new Plane(pts[0], new Vector3d(x, y, z));
        }

        internal static bool IsPlanar(IList<Point3d> pts)
        {
            Plane pl = PlaneOf(pts);
            return pts.All(p => System.Math.Abs(pl.GetSignedDistanceTo(p)) <= 1e-9 * (1 + p.GetAsVector().Length));
        }
    }

    /// <summary>A lightweight polyline of straight segments; a closed one ends where it starts.</summary>
    public class Polyline : Entity
    {
        internal readonly List<Point3d> Points;

        public Polyline(IEnumerable<Point3d> points, bool closed)
        {
            Points = points.ToList();
            Closed = closed;
        }

        public bool Closed { get; }
        public int NumberOfVertices => Points.Count;
        public bool IsPlanar => PointList.IsPlanar(Points);
        public bool IsOnlyLines => true;
        public Point3d StartPoint => Points[0];
        public Point3d EndPoint => Closed ? Points[0] : Points[Points.Count - 1];

        public Point3d GetPoint3dAt(int index) => Points[index];
        public Plane GetPlane() => PointList.PlaneOf(Points);
    }

    public class PolylineVertex3d : Entity
    {
        internal PolylineVertex3d(Point3d position)
        {
            Position = position;
        }

        public Point3d Position { get; }
    }

    /// <summary>A 3D polyline whose vertices join the database with it; enumerates their ids.</summary>
    public class Polyline3d : Entity, IEnumerable<ObjectId>
    {
        private readonly List<PolylineVertex3d> m_vertices;

        public Polyline3d(Poly3dType type, Point3dCollection vertices, bool closed)
        {
            m_vertices = vertices.Select(p => new PolylineVertex3d(p)).ToList();
            Closed = closed;
        }

        public bool Closed { get; }
        internal List<Point3d> Points => m_vertices.Select(v => v.Position).ToList();
        public Point3d StartPoint => m_vertices[0].Position;
        public Point3d EndPoint => Closed ? StartPoint : m_vertices[m_vertices.Count - 1].Position;

        public Plane GetPlane() => PointList.PlaneOf(Points);

        internal override void AddOwned(Database db)
        {
            m_vertices.ForEach(v => db.Add(v));
        }

        public IEnumerator<ObjectId> GetEnumerator() => m_vertices.Select(v => v.ObjectId).ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>
    /// A planar face bounded by one closed loop of straight edges (Loop, in order). Its only face is
    /// itself: GetSubentity with a Face path gives a copy.
    /// </summary>
    public class Region : Entity
    {
        internal readonly Point3d[] Loop;

        public Region(IEnumerable<Point3d> loop)
        {
            Loop = loop.ToArray();
        }

        public Vector3d Normal => PointList.PlaneOf(Loop).Normal;

        public override Entity GetSubentity(FullSubentityPath path) =>
            path.SubentId.Type == SubentityType.Face ? new Region(Loop) : null;
    }

    /// <summary>A box solid kept as its eight corners.</summary>
    public class Solid3d : Entity
    {
        internal Point3d[] Corners = new Point3d[0];

        /// <summary>Makes this a box of the given sizes centred at the origin.</summary>
        public void CreateBox(double x, double y, double z)
        {
            Corners = Enumerable.Range(0, 8)
                .Select(i => new Point3d(((i & 1) - 0.5) * x, ((i >> 1 & 1) - 0.5) * y, ((i >> 2) - 0.5) * z))
                .ToArray();
        }

        public void TransformBy(Matrix3d transform)
        {
            Corners = Corners.Select(p => p.TransformBy(transform)).ToArray();
        }
    }
}
