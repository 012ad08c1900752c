/*
 * Lets the user pick the surface an array goes on and turns it into a support plane and one list
 * of boundary points. A 2D polyline is handed to GetSupportPlaneAndCoordinatesPolyline, a closed
 * 3D polyline is kept only when CheckIfCoplanar accepts it, and a region is kept only when
 * IsSelectedFaceCoplanarToZAxis accepts its face, which is then sampled for its boundary. All
 * reads happen in one transaction, and the shared EGSolarGeometryHelper.SupportPlane is set after
 * it ends, so this must run before any code that reads that plane.
 */
using System.Collections.Generic;
using System.Linq;
using Bricscad.EditorInput;
using Teigha.DatabaseServices;
using Teigha.Geometry;

namespace TorreMex
{
    public partial class EGCmdAddArray
    {
        /// <summary>
        /// Asks for an upward roof face (a region) or a closed planar polyline and returns its
        /// support plane and boundary, or null when the pick is cancelled or unusable. The plane
        /// also becomes EGSolarGeometryHelper.SupportPlane, which the placement reads.
        /// </summary>
        private Plane SelectSubEntity(out IEnumerable<Point3d> coordinates)
        {
            // The out parameter is set before any return, so a cancelled or rejected pick gives an
            // empty sequence together with a null plane.
            coordinates = Enumerable.Empty<Point3d>();
            Plane supportPlane = null;
            PromptEntityResult res = Ed.GetEntity("\nSelect a roof face or a closed polyline");
            if (res.Status != PromptStatus.OK)
                return null;
            using (Transaction acTrans = Db.TransactionManager.StartTransaction())
            {
                DBObject obj = acTrans.GetObject(res.ObjectId, OpenMode.ForRead);
                if (obj is Polyline pl)
                {
                    // GetSupportPlaneAndCoordinatesPolyline fills coordinates through ref and
                    // gives the plane; no closed check is made here for 2D polylines.
                    supportPlane = GetSupportPlaneAndCoordinatesPolyline(ref coordinates, pl);
                }
                else if (obj is Polyline3d pl3d && pl3d.IsClosed())
                {
                    var pts = EGSolarGeometryHelper.GetCoordsFor3DPolyline(acTrans, pl3d);
                    var plane = EGSolarGeometryHelper.GetSupportPlanePolyline3D(pl3d, pts);
                    // When the points don't lie in the plane, supportPlane stays null and
                    // coordinates stay empty.
                    if (EGSolarGeometryHelper.CheckIfCoplanar(acTrans, pl3d, plane))
                    {
                        coordinates = pts;
                        supportPlane = plane;
                    }
                }
                else if (obj is Region region)
                {
                    // Face 1 of the region is kept in SubentityPath, so other members of the
                    // command can reach the same face.
                    SubentityPath = new FullSubentityPath(new[] { res.ObjectId }, new SubentityId(SubentityType.Face, 1));
                    if (IsSelectedFaceCoplanarToZAxis(SubentityPath))
                    {
                        coordinates = EGSolarGeometryHelper.GetSampledBoundary(EGSolarGeometryHelper.GetSurfaceFromEntity(SubentityPath)).ToList();
                        // The plane passes through the first sampled boundary point and uses the
                        // region's normal, so the boundary must have at least one point.
                        supportPlane = new Plane(coordinates.First(), region.Normal);
                    }
                }
            }
            // SupportPlane is only overwritten on success, so a failed pick leaves the helper's
            // previous plane in place.
            if (supportPlane != null)
                EGSolarGeometryHelper.SupportPlane = supportPlane;
            return supportPlane;
        }
    }
}
