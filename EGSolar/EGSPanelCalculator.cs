using System;
using System.Collections.Generic;
using System.Linq;
using MathNet.Spatial.Euclidean;

namespace EGSolar
{
    /// <summary>
    /// Lays out a grid of panels in the 2D coordinates of the placement plane: it returns the
    /// lower-left corners of the grid cells anchored at a point whose panels lie wholly inside the
    /// boundary (and, for the obstruction forms, wholly outside every obstruction).
    /// </summary>
    public class EGSPanelCalculator
    {
        private const double Tol = 1e-6;
        private readonly List<Point2D> m_Boundary;
        private readonly List<List<Point2D>> m_Obstructions;
        private readonly double m_Width;
        private readonly double m_Height;
        private readonly double m_ColumnStep;
        private readonly double m_RowStep;
        private readonly bool m_Staggered;

        public EGSPanelCalculator(Polygon2D boundary, double width, double height, double rowSpacing, double columnSpacing, bool staggered)
            : this(boundary, width, height, rowSpacing, columnSpacing, staggered, Enumerable.Empty<Point2D>())
        {
        }

        public EGSPanelCalculator(Polygon2D boundary, double width, double height, double rowSpacing, double columnSpacing, bool staggered, IEnumerable<Point2D> obstruction)
            : this(boundary, width, height, rowSpacing, columnSpacing, staggered, new[] { obstruction })
        {
        }

        public EGSPanelCalculator(Polygon2D boundary, double width, double height, double rowSpacing, double columnSpacing, bool staggered, IEnumerable<IEnumerable<Point2D>> obstructions)
        {
            m_Boundary = boundary.Vertices.ToList();
            m_Obstructions = obstructions.Select(o => o.ToList()).ToList();
            m_Width = width;
            m_Height = height;
            m_ColumnStep = width + columnSpacing;
            m_RowStep = height + rowSpacing;
            m_Staggered = staggered;
        }

        public IEnumerable<Point2D> CalculatePanelLocationsLL(Point2D anchor)
        {
            return GridCorners(anchor).Where(p => IsInside(p, m_Boundary)).ToList();
        }

        public IEnumerable<Point2D> CalculatePanelLocationsLLTest(Point2D anchor)
        {
            return GridCorners(anchor).Where(p => IsInside(p, m_Boundary) && m_Obstructions.All(o => o.Count < 3 || IsOutside(p, o))).ToList();
        }

        /// <summary>
        /// Lower-left corners of every grid cell that can touch the boundary's bounding box; odd
        /// rows move half a column step when staggered.
        /// </summary>
        private IEnumerable<Point2D> GridCorners(Point2D anchor)
        {
            if (m_Boundary.Count < 3 || m_ColumnStep <= 0 || m_RowStep <= 0)
            {
                yield break;
            }
            int jMin = (int)Math.Floor((m_Boundary.Min(p => p.Y) - anchor.Y) / m_RowStep) - 1;
            int jMax = (int)Math.Ceiling((m_Boundary.Max(p => p.Y) - anchor.Y) / m_RowStep);
            int iMin = (int)Math.Floor((m_Boundary.Min(p => p.X) - anchor.X) / m_ColumnStep) - 1;
            int iMax = (int)Math.Ceiling((m_Boundary.Max(p => p.X) - anchor.X) / m_ColumnStep);
            for (int j = jMin; j <= jMax; j++)
            {
                double shift = (m_Staggered && j % 2 != 0) ? m_ColumnStep / 2 : 0;
                for (int i = iMin; i <= iMax; i++)
                {
                    yield return new Point2D(anchor.X + i * m_ColumnStep + shift, anchor.Y + j * m_RowStep);
                }
            }
        }

        /// <summary>
        /// The panel at ll is inside the polygon when no polygon edge enters the panel's open
        /// rectangle and the panel's centre is inside the polygon.
        /// </summary>
        private bool IsInside(Point2D ll, List<Point2D> poly)
        {
            return !AnyEdgeEntersPanel(ll, poly) && ContainsPoint(poly, new Point2D(ll.X + m_Width / 2, ll.Y + m_Height / 2));
        }

        private bool IsOutside(Point2D ll, List<Point2D> poly)
        {
            return !AnyEdgeEntersPanel(ll, poly) && !ContainsPoint(poly, new Point2D(ll.X + m_Width / 2, ll.Y + m_Height / 2));
        }

        private bool AnyEdgeEntersPanel(Point2D ll, List<Point2D> poly)
        {
            for (int k = 0; k < poly.Count; k++)
            {
                if (SegmentEntersRectangle(poly[k], poly[(k + 1) % poly.Count], ll.X, ll.Y, ll.X + m_Width, ll.Y + m_Height))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Clips segment a-b to the closed rectangle; the clipped piece lies in the open interior
        /// exactly when its midpoint does, because the rectangle is convex.
        /// </summary>
        private static bool SegmentEntersRectangle(Point2D a, Point2D b, double x0, double y0, double x1, double y1)
        {
            double t0 = 0, t1 = 1;
            double dx = b.X - a.X, dy = b.Y - a.Y;
            if (!Clip(-dx, a.X - x0, ref t0, ref t1) || !Clip(dx, x1 - a.X, ref t0, ref t1)
                || !Clip(-dy, a.Y - y0, ref t0, ref t1) || !Clip(dy, y1 - a.Y, ref t0, ref t1))
            {
                return false;
            }
            double mx = a.X + dx * (t0 + t1) / 2, my = a.Y + dy * (t0 + t1) / 2;
            return mx > x0 + Tol && mx < x1 - Tol && my > y0 + Tol && my < y1 - Tol;
        }

        /// <summary>
        /// One Liang-Barsky step: keeps the part of the segment where p*t &lt;= q.
        /// </summary>
        private static bool Clip(double p, double q, ref double t0, ref double t1)
        {
            if (p == 0)
            {
                return q >= 0;
            }
            double t = q / p;
            if (p < 0)
            {
                t0 = Math.Max(t0, t);
            }
            else
            {
                t1 = Math.Min(t1, t);
            }
            return t0 <= t1;
        }

        /// <summary>
        /// Even-odd ray cast to +X.
        /// </summary>
        private static bool ContainsPoint(List<Point2D> poly, Point2D p)
        {
            bool inside = false;
            for (int k = 0, m = poly.Count - 1; k < poly.Count; m = k++)
            {
                if ((poly[k].Y > p.Y) != (poly[m].Y > p.Y)
                    && p.X < poly[m].X + (p.Y - poly[m].Y) * (poly[k].X - poly[m].X) / (poly[k].Y - poly[m].Y))
                {
                    inside = !inside;
                }
            }
            return inside;
        }
    }
}
