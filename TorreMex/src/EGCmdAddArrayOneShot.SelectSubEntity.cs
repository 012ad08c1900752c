/*
 * Lets the user pick the surface an array goes on and returns its support plane with a list of
 * point lists, the outline first. A region face is sampled by GetSampledBoundaryTest, which
 * returns all of its loops at once. A 2D polyline, or a closed 3D polyline accepted by
 * CheckIfCoplanar, gives only the outline, so a second prompt follows, and the points of a picked
 * 2D or 3D polyline are appended after it. The shared EGSolarGeometryHelper.SupportPlane is set
 * after the transaction ends, so this must run before any code that reads that plane.
 */
using System.Collections.Generic;
using System.Linq;
using Bricscad.EditorInput;
using Teigha.DatabaseServices;
using Teigha.Geometry;

namespace TorreMex
{
    public partial class EGCmdAddArrayOneShot
    {
        /// <summary>
        /// Asks for an upward roof face (a region) or a closed planar polyline and returns its
        /// support plane, or null when the pick is cancelled or unusable. The boundary comes back
        /// as the outline followed by the obstruction outline: a face's inner loops, or one
        /// optional polyline picked after the outline. The plane also becomes
        /// EGSolarGeometryHelper.SupportPlane, which the placement reads.
        /// </summary>
        private Plane SelectSubEntity(out IEnumerable<IEnumerable<Point3d>> coordinates)
        {
            // The out parameter is set before any return, so a cancelled or rejected pick gives an
            // empty list together with a null plane.
            coordinates = Enumerable.Empty<IEnumerable<Point3d>>();
            Plane supportPlane = null;
            PromptEntityResult res = Ed.GetEntity("\nSelect a roof face or a closed polyline");
            if (res.Status != PromptStatus.OK)
                return null;
            using (Transaction trx = Db.TransactionManager.StartTransaction())
            {
                DBObject obj = trx.GetObject(res.ObjectId, OpenMode.ForRead);
                if (obj is Region region)
                {
                    SubentityPath = new FullSubentityPath(new[] { res.ObjectId }, new SubentityId(SubentityType.Face, 1));
                    if (IsSelectedFaceCoplanarToZAxis(SubentityPath))
                    {
                        coordinates = EGSolarGeometryHelper.GetSampledBoundaryTest(EGSolarGeometryHelper.GetSurfaceFromEntity(SubentityPath));
                        // The plane passes through the first point of the first list, the outline,
                        // and uses the region's normal.
                        supportPlane = new Plane(coordinates.First().First(), region.Normal);
                    }
                }
                else
                {
                    if (obj is Polyline pl)
                    {
                        // GetSupportPlaneAndCoordinatesPolyline fills coordinates through ref and
                        // gives the plane.
                        supportPlane = GetSupportPlaneAndCoordinatesPolyline(ref coordinates, pl);
                    }
                    else if (obj is Polyline3d pl3d && pl3d.IsClosed())
                    {
                        var pts = EGSolarGeometryHelper.GetCoordsFor3DPolylineTest(trx, pl3d);
                        var plane = EGSolarGeometryHelper.GetSupportPlanePolyline3DTest(pl3d, pts);
                        // When the points don't lie in the plane, supportPlane stays null, and the
                        // obstruction prompt below is skipped.
                        if (EGSolarGeometryHelper.CheckIfCoplanar(trx, pl3d, plane))
                        {
                            coordinates = pts;
                            supportPlane = plane;
                        }
                    }
                    if (supportPlane != null)
                    {
                        // The obstruction is asked for within the same transaction, and only after
                        // a plane was found. Any status other than OK leaves coordinates as the
                        // outline alone.
                        res = Ed.GetEntity("\nSelect an obstruction outline (Enter for none)");
                        if (res.Status == PromptStatus.OK)
                        {
                            obj = trx.GetObject(res.ObjectId, OpenMode.ForRead);
                            // The picked entity must be a 2D or 3D polyline; any other type is
                            // ignored. ToList evaluates the appended points at once, while the
                            // transaction in which the obstruction was opened is still active.
                            if (obj is Polyline obstruction)
                                coordinates = coordinates.Concat(EGSolarGeometryHelper.GetCoordsFor2DPolylineTest(obstruction)).ToList();
                            else if (obj is Polyline3d obstruction3d)
                                coordinates = coordinates.Concat(EGSolarGeometryHelper.GetCoordsFor3DPolylineTest(trx, obstruction3d)).ToList();
                        }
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
