/*
 * Adds IsClosed for 2D and 3D polylines, judged only by start and end points matching within
 * Tolerance.Global.
 */
using Teigha.Geometry;
using Teigha.DatabaseServices;

namespace TorreMex
{
    public static class GeometryExtensionMethods
    {
        public static bool IsClosed( this Polyline pl)
        {
            return pl.StartPoint.IsEqualTo(pl.EndPoint, Tolerance.Global);
        }
        public static bool IsClosed(this Polyline3d pl)
        {
            return pl.StartPoint.IsEqualTo(pl.EndPoint, Tolerance.Global);
        }

    }
}
