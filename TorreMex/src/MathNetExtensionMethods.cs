/*
 * Converts MathNet.Spatial points, vectors and unit vectors to the CAD library's Point3d and
 * Vector3d by copying X, Y and Z, so MathNet geometry can feed drawing code.
 */
using MathNet.Spatial.Euclidean;
using MathNet.Spatial.Units;
using Teigha.Geometry;

namespace TorreMex
{
    public static class MathNetExtensionMethods
    {
        public static Point3d ToBcadPoint3d(this Point3D pt)
        {
            return new Point3d(pt.X, pt.Y, pt.Z);
        }

        public static Vector3d ToBcadVector3d(this Vector3D vec)
        {
            return new Vector3d(vec.X, vec.Y, vec.Z);
        }

        public static Vector3d ToBcadVector3d(this UnitVector3D uvec)
        {
            return new Vector3d(uvec.X, uvec.Y, uvec.Z);
        }
    }
}
