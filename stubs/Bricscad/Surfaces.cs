// Stand-in for the CAD host's geometry API (Teigha.Geometry): a planar face's bounded surface with
// polygon loops as contours; also the host's jig drawing (Teigha.GraphicsInterface) and B-rep face
// (Teigha.BoundaryRepresentation).
using System;
using System.Collections.Generic;
using System.Linq;
using Teigha.DatabaseServices;
using Teigha.Geometry;

namespace Teigha.Geometry
{
    /// <summary>A planar surface bounded by closed polygon loops, the first being the outer one.</summary>
    public class ExternalBoundedSurface
    {
        private readonly List<Point3d[]> loops;

        public ExternalBoundedSurface(IEnumerable<IEnumerable<Point3d>> loops)
        {
            this.loops = loops.Select(l => l.ToArray()).ToList();
        }

        public CurveBoundary[] GetContours() => loops.Select(l => new CurveBoundary(l)).ToArray();
    }

    public class CurveBoundary
    {
        public CurveBoundary(Point3d[] vertices)
        {
            Contour = new CompositeCurve3d(vertices);
        }

        public CompositeCurve3d Contour { get; }
    }

    /// <summary>A closed chain of straight edges through the given vertices.</summary>
    public class CompositeCurve3d : Curve3d
    {
        private readonly Curve3d[] edges;

        public CompositeCurve3d(Point3d[] vertices)
        {
            edges = vertices.Select((p, i) => new ExternalCurve3d(new LineSegment3d(p, vertices[(i + 1) % vertices.Length]))).ToArray<Curve3d>();
        }

        public Curve3d[] GetCurve3ds() => edges;
    }

    public class ExternalCurve3d : Curve3d
    {
        public ExternalCurve3d(LineSegment3d nativeCurve)
        {
            NativeCurve = nativeCurve;
        }

        public LineSegment3d NativeCurve { get; }
    }
}

namespace Teigha.GraphicsInterface
{
    public class Polyline
    {
        public Point3dCollection Points { get; set; }
    }

    public class WorldGeometry
    {
        /// <summary>Every polyline drawn, in order.</summary>
        public List<Polyline> Drawn { get; } = new List<Polyline>();

        public bool Polyline(Polyline polyline)
        {
            Drawn.Add(polyline);
            return true;
        }
    }

    public class WorldDraw
    {
        public WorldGeometry Geometry { get; } = new WorldGeometry();
    }
}

namespace Teigha.BoundaryRepresentation
{
    /// <summary>The face a path names, in the coordinates of the path's outermost container.</summary>
    public class Face : IDisposable
    {
        public Face(FullSubentityPath path)
        {
            ObjectId[] ids = path.GetObjectIds();
            var region = ((Entity)ids[ids.Length - 1].Target).GetSubentity(path) as Region;
            if (region != null)
            {
                Matrix3d toOuter = ids.Take(ids.Length - 1).Select(id => id.Target).OfType<BlockReference>()
                    .Aggregate(Matrix3d.Identity, (m, br) => m * br.BlockTransform);
                Surface = new ExternalBoundedSurface(new[] { region.Loop.Select(p => p.TransformBy(toOuter)) });
            }
        }

        /// <summary>Null when the path names no face.</summary>
        public ExternalBoundedSurface Surface { get; }

        public void Dispose()
        {
        }
    }
}
