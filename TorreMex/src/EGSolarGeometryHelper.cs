/*
 * Builds the geometry for laying a solar panel array onto a support face. It derives the solar
 * plane either from the array's tilt and azimuth or from the support face itself. It also samples
 * face boundaries and polylines into point lists, and turns panel positions given in solar-plane
 * coordinates into world-space panel records pushed down onto the support. GetSolarPlane and the
 * placement re-basing put the plane origin 100000 units along its normal from the world origin.
 * The spacing and placement-orientation code read the static SupportPlane field, so callers must
 * set it first, and GetSolarPlane can write azimuth and tilt back into the array.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Teigha.DatabaseServices;
using Teigha.Geometry;
using EGSolar;
using BrepLib = Teigha.BoundaryRepresentation;
using EGBase;


namespace TorreMex
{
    public static class EGSolarGeometryHelper
    {
        /// <summary>
        /// Shared support plane read by GetOrientedPlacementPlane and
        /// GetProjectedDistanceOnSolarPlane instead of their arguments; it starts as a
        /// default-constructed Plane until a caller assigns it.
        /// </summary>
        public static Plane SupportPlane = new Plane();

        /// <summary>
        /// Starts from the array's own tilt and azimuth and then overrides the result for flat
        /// placement (the face sets both) and for tilt-with-face-azimuth placement (the face sets
        /// only azimuth). Any other preference keeps the first plane.
        /// </summary>
        public static Plane GetSolarPlane(Plane supportPlane, EGSPanelsArray CurrentArray)
        {
            var location = EGSolarApp.Instance().TheDocument.LocationDetails;
            var tiltAngRad = MathNet.Spatial.Units.Angle.FromDegrees(CurrentArray.TiltDeg).Radians;

            var geogEast = location.GetGeographicEast().ToBcadVector3d();
            var azmthAngRad = MathNet.Spatial.Units.Angle.FromDegrees(CurrentArray.AzimuthDeg).Radians;
            // Azimuth turns clockwise seen from above, hence the negative angle: azimuth 0 keeps
            // the axis on geographic east.
            var azmthAxis = geogEast.RotateBy(-1 * azmthAngRad, Vector3d.ZAxis);
            // Tilting +Z about the azimuth axis gives the panel normal; with tilt 0 it stays +Z,
            // so the plane is horizontal.
            var normalDir = Vector3d.ZAxis.RotateBy(-1 * tiltAngRad, azmthAxis);
            // The origin only needs to lie on the plane through this normal; 100000 units keeps it
            // well away from the model.
            var testPt = Point3d.Origin + normalDir * 100000;
            // The plane's X axis is the azimuth axis, so panel rows run along it.
            var plane = new Plane(testPt, azmthAxis, normalDir.CrossProduct(azmthAxis));
            if (CurrentArray.PlacementPref.IsPPFlat)
            {
                var selectedface = supportPlane;
                // Flat placement copies the support face's own orientation into the array, so the
                // array's stored tilt and azimuth change as a side effect.
                double az = GetSupportFaceAzimuthDeg(selectedface);
                double tilt = GetSupportFaceTiltDeg(selectedface);
                CurrentArray.SetAzimuthDeg(az);
                CurrentArray.SetTiltDeg(tilt);
                var solarPlNormal = selectedface.Normal;
                var zAxis = Vector3d.ZAxis;
                double solarAngle = solarPlNormal.GetAngleTo(zAxis);
                // A face whose normal is more than 90 degrees from +Z faces down, so its normal is
                // flipped.
                if ((solarAngle * 180 / Math.PI) > 90)
                    normalDir = -solarPlNormal;
                else
                    normalDir = solarPlNormal;
                testPt = Point3d.Origin + normalDir * 100000;

                // The plane axes use solarPlNormal as given, while the origin uses the flipped
                // normalDir. The first matching case wins: face slope along the azimuth axis, face
                // slope along geographic north, horizontal face, and otherwise the face's own
                // horizontal line.
                var solarPlAxis = new Vector3d(0, 0, 0);
                var solarPlRotAxis = new Vector3d(0, 0, 0);
                var solarRotAx = solarPlNormal.CrossProduct(zAxis);

                // azmthAxis here still reflects the array azimuth read before SetAzimuthDeg above,
                // not the face azimuth just stored.
                if (solarRotAx.IsParallelTo(azmthAxis))
                {
                    solarPlAxis = azmthAxis;
                    solarPlRotAxis = solarPlNormal.CrossProduct(solarPlAxis);
                    plane = new Plane(testPt, solarPlAxis, solarPlRotAxis);
                }
                else if (solarRotAx.IsParallelTo(location.GeograhicNorth.ToBcadVector3d()))
                {
                    solarPlRotAxis = location.GeograhicNorth.ToBcadVector3d();
                    solarPlAxis = solarPlRotAxis.CrossProduct(solarPlNormal);
                    plane = new Plane(testPt, solarPlAxis, solarPlRotAxis);
                }
                else if (solarPlNormal.IsParallelTo(zAxis))
                {
                    solarPlAxis = azmthAxis;
                    solarPlRotAxis = zAxis.CrossProduct(solarPlAxis);
                    plane = new Plane(testPt, solarPlAxis, solarPlRotAxis);
                }
                else
                {
                    // Normal × Z is horizontal and lies in the face, so the X axis follows the
                    // face's level line and Y runs down its slope.
                    solarPlAxis = solarPlNormal.CrossProduct(zAxis);
                    solarPlRotAxis = solarPlNormal.CrossProduct(solarPlAxis);
                    plane = new Plane(testPt, solarPlAxis, solarPlRotAxis);
                }

            }
            else if (CurrentArray.PlacementPref.IsPPTiltFaceAzimuth)
            {
                var selectedface = supportPlane;
                double az = GetSupportFaceAzimuthDeg(selectedface);
                CurrentArray.SetAzimuthDeg(az);

                // Tilt stays the array's own value; only the azimuth is taken from the face before
                // the axis and normal are rebuilt the same way as at the top.
                azmthAngRad = MathNet.Spatial.Units.Angle.FromDegrees(az).Radians;
                azmthAxis = geogEast.RotateBy(-1 * azmthAngRad, Vector3d.ZAxis);
                normalDir = Vector3d.ZAxis.RotateBy(-1 * tiltAngRad, azmthAxis);
                testPt = Point3d.Origin + normalDir * 100000;
                plane = new Plane(testPt, azmthAxis, normalDir.CrossProduct(azmthAxis));
            }

            return plane;
        }
        /// <summary>
        /// Returns the compass direction of the face normal in degrees, clockwise from geographic
        /// north and rounded to 2 decimals. A normal that IsParallelTo reports parallel to -Z keeps
        /// the default 180.
        /// </summary>
        public static double GetSupportFaceAzimuthDeg(Plane selectedface)
        {
            var vec = selectedface.Normal;
            var zDown = new Vector3d(0, 0, -1);
            double DegAngleVal = 180;
            if (!vec.IsParallelTo(zDown))
            {
                var geoNrth = EGSolarApp.Instance().TheDocument.LocationDetails.GeograhicNorth.ToBcadVector3d();
                // Projection onto the XY plane removes the slope so only the horizontal heading is
                // compared with north.
                var vecFlat = vec.OrthoProjectTo(Vector3d.ZAxis);
                double angle = geoNrth.GetAngleTo(vecFlat);
                DegAngleVal = (angle * 180) / Math.PI;
                // GetAngleTo only gives 0..180, so the sign of the cross product's Z picks the
                // side. With north = +Y, east (+X) gives Y×X = -Z and stays 90, while west (-X)
                // gives +Z and becomes 360 - 90 = 270.
                if (geoNrth.CrossProduct(vecFlat).DotProduct(new Vector3d(0, 0, -1)) < 0)
                {
                    DegAngleVal = 360 - DegAngleVal;
                }

                DegAngleVal = Math.Round(DegAngleVal, 2);
            }

            return DegAngleVal;
        }
        /// <summary>
        /// Angle in degrees between the face normal and +Z, rounded to 2 decimals. A horizontal
        /// face, up or down, returns 0.
        /// </summary>
        public static double GetSupportFaceTiltDeg(Plane selectedface)
        {
            var vec = selectedface.Normal;
            var zUP = Vector3d.ZAxis;
            double DegAngleVal = 0;
            if (!vec.IsParallelTo(zUP))
            {
                // For a normal of (0, 1, 1) the angle to +Z is 45 degrees.
                double angle = zUP.GetAngleTo(vec);
                DegAngleVal = (angle * 180) / Math.PI;
                DegAngleVal = Math.Round(DegAngleVal, 2);
            }

            return DegAngleVal;
        }

        /// <summary>
        /// Any preference other than flat counts as tilted here, so both tilted preferences are
        /// re-based against the support.
        /// </summary>
        internal static Plane GetPanelPlacementPlane(EGJDCreatePanelArray pgData)
        {
            var solarPlane = pgData.SolarPlane;
            var isTilted = !pgData.PanelArray.PlacementPref.IsPPFlat;
            var supportPlane = pgData.SupportPlane;

            return GetOrientedPlacementPlane(solarPlane, isTilted, supportPlane);
        }


        /// <summary>
        /// Leaves flat placement, horizontal and parallel supports unchanged. Otherwise it re-bases the
        /// plane so its X axis follows the line where it meets the support, keeping panel rows
        /// parallel to the support's slope line.
        /// </summary>
        private static Plane GetOrientedPlacementPlane(Plane PlacementPlane, bool IsPPTilted, Plane supportPlane)
        {
            // The horizontal test reads the static SupportPlane field, not the supportPlane
            // argument, so the field must already hold the current support.
            bool canOrientTowardsGround = !SupportPlane.Normal.IsParallelTo(Vector3d.ZAxis);
            if (!IsPPTilted || !canOrientTowardsGround)
                return PlacementPlane;
            var testpl = PlacementPlane;
            // Parallel planes leave no line to use; the plane then already lies along the support.
            Line3d ln = testpl.IntersectWith(supportPlane);
            if (ln == null)
                return PlacementPlane;
            Vector3d lineDir = ln.Direction;
            // Y is normal × line direction, keeping the rebuilt plane's normal the same as before
            // while its X axis follows the intersection line.
            Vector3d nDir = testpl.Normal.CrossProduct(lineDir);
            testpl = new Plane(Point3d.Origin + testpl.Normal * 100000, lineDir, nDir);
            return testpl;
        }

        /// <summary>
        /// Joins every contour of the surface into one point sequence; each contour's curves are
        /// matched against the ends of the whole sequence built so far. The result is a deferred
        /// LINQ chain that is re-evaluated whenever it is enumerated.
        /// </summary>
        public static IEnumerable<Point3d> GetSampledBoundary(ExternalBoundedSurface s)
        {
            IEnumerable<Point3d> sampledBdryWCS = Enumerable.Empty<Point3d>();
            foreach (CurveBoundary bdry in s.GetContours())
            {
                sampledBdryWCS = GetSampledCrvBdry(bdry, sampledBdryWCS);
            }

            return sampledBdryWCS;
        }

        /// <summary>
        /// Appends each curve's samples to the running chain. A curve whose start meets the chain's
        /// start is reversed and prepended, a start at the chain's end is appended as is, an end at
        /// the chain's start is prepended as is, and an end at the chain's end is reversed and
        /// appended. A curve that matches nothing within 0.01 is simply appended.
        /// </summary>
        public static IEnumerable<Point3d> GetSampledCrvBdry(CurveBoundary bdry, IEnumerable<Point3d> sampledBdryWCS)
        {
            var crvBry = bdry.Contour;

            var ents = crvBry.GetCurve3ds();
            foreach (var e in ents)
            {

                // Each curve must be an ExternalCurve3d, since the as-cast otherwise yields null
                // before NativeCurve is read.
                var samplePts = (e as ExternalCurve3d).NativeCurve.GetSamplePoints(10);
                IEnumerable<Point3d> pts3d = samplePts.Select(x => x.Point);

                bool insertAtFront = false;
                bool reversePts3d = false;
                if (sampledBdryWCS.Any())
                {
                    var firstSampledPt = sampledBdryWCS.First();
                    var lastSampledPt = sampledBdryWCS.Last();
                    var tolerance = 0.01;

                    if (pts3d.Any())
                    {
                        var firstpt = pts3d.First();
                        var lastpt = pts3d.Last();

                        if (firstSampledPt.DistanceTo(firstpt) <= tolerance)
                        {
                            reversePts3d = true;
                            insertAtFront = true;
                        }
                        else if (lastSampledPt.DistanceTo(firstpt) <= tolerance)
                        {
                            reversePts3d = false;
                            insertAtFront = false;
                        }
                        else if (firstSampledPt.DistanceTo(lastpt) <= tolerance)
                        {
                            reversePts3d = false;
                            insertAtFront = true;
                        }
                        else if (lastSampledPt.DistanceTo(lastpt) <= tolerance)
                        {
                            reversePts3d = true;
                            insertAtFront = false;
                        }
                        if (reversePts3d)
                            pts3d = pts3d.Reverse();
                    }

                }
                // Concat keeps both copies of a shared junction point, so a joint between two
                // curves appears twice in the result.
                if (insertAtFront)
                    sampledBdryWCS = pts3d.Concat(sampledBdryWCS);
                else
                    sampledBdryWCS = sampledBdryWCS.Concat(pts3d);
            }

            return sampledBdryWCS;
        }

        /// <summary>
        /// Builds each contour's points separately and then returns two lists: the last contour's
        /// points first, followed by the points of all earlier contours flattened into one list
        /// (empty when there is only one contour). ElementAt(0) needs at least one contour.
        /// </summary>
        public static IEnumerable<IEnumerable<Point3d>> GetSampledBoundaryTest(ExternalBoundedSurface s)
        {
            var sampledBdryWCS = Enumerable.Empty<IEnumerable<Point3d>>();
            IEnumerable<Point3d> src = Enumerable.Empty<Point3d>();
            var listlstPts = new List<IEnumerable<Point3d>>();
            foreach (CurveBoundary bdry in s.GetContours())
            {
                // Each call starts from the same empty src, so contours are not chained together.
                // Each contour is added as its own entry to listlstPts, and the returned list is
                // that same growing list.
                sampledBdryWCS = GetSampledCrvBdryTest(bdry, src, listlstPts);
            }
            IEnumerable<IEnumerable<Point3d>> revSampledBdryWCS = sampledBdryWCS.Reverse().AsEnumerable();
            var skipFirstItem = revSampledBdryWCS.Skip(1);
            List<Point3d> otherLoopsPts = new List<Point3d>();
            foreach (var item in skipFirstItem)
            {
                otherLoopsPts.AddRange(item);
            }
            var lastLoopPts = revSampledBdryWCS.ElementAt(0);
            var lastLoopLst = new List<IEnumerable<Point3d>>();
            var otherLoopsLst = new List<IEnumerable<Point3d>>();

            lastLoopLst.Add(lastLoopPts);
            otherLoopsLst.Add(otherLoopsPts);
            // Union compares the two inner lists by reference, so both are kept and in this order.
            listlstPts = lastLoopLst.Union(otherLoopsLst).ToList();
            return listlstPts;
        }
        public static List<IEnumerable<Point3d>> GetSampledCrvBdryTest(CurveBoundary bdry, IEnumerable<Point3d> sampledBdryWCS, List<IEnumerable<Point3d>> finalBdry)
        {
            var crvBry = bdry.Contour;

            var ents = crvBry.GetCurve3ds();
            foreach (var e in ents)
            {
                // Samples with 100 points per curve instead of 10, using the same four endpoint
                // cases as GetSampledCrvBdry.
                var samplePts = (e as ExternalCurve3d).NativeCurve.GetSamplePoints(100);
                var pts3d1 = samplePts.Select(x => x.Point);

                bool insertAtFront = false;
                bool reversePts3d = false;
                if (sampledBdryWCS.Any())
                {
                    var firstSampledPt = sampledBdryWCS.First();
                    var lastSampledPt = sampledBdryWCS.Last();
                    var tolerance = 0.01;

                    if (pts3d1.Any())
                    {
                        var firstpt = pts3d1.First();
                        var lastpt = pts3d1.Last();

                        if (firstSampledPt.DistanceTo(firstpt) <= tolerance)
                        {
                            reversePts3d = true;
                            insertAtFront = true;
                        }
                        else if (lastSampledPt.DistanceTo(firstpt) <= tolerance)
                        {
                            reversePts3d = false;
                            insertAtFront = false;
                        }
                        else if (firstSampledPt.DistanceTo(lastpt) <= tolerance)
                        {
                            reversePts3d = false;
                            insertAtFront = true;
                        }
                        else if (lastSampledPt.DistanceTo(lastpt) <= tolerance)
                        {
                            reversePts3d = true;
                            insertAtFront = false;
                        }
                        if (reversePts3d)
                            pts3d1 = pts3d1.Reverse();
                    }
                }
                // Union keeps only distinct points, so shared junction points, and any repeated
                // point, appear once in the contour.
                if (insertAtFront)
                    sampledBdryWCS = pts3d1.Union(sampledBdryWCS.ToList());
                else
                    sampledBdryWCS = sampledBdryWCS.ToList().Union(pts3d1);
            }
            finalBdry.Add(sampledBdryWCS.ToList());
            return finalBdry;
        }
        /// <summary>
        /// Wraps the vertex list in a one-element list to match the nested shape
        /// GetSampledBoundaryTest returns.
        /// </summary>
        public static IEnumerable<IEnumerable<Point3d>> GetCoordsFor2DPolylineTest(Polyline pl)
        {
            int noOfVertices = pl.NumberOfVertices;
            var res = new List<Point3d>();
            for (int i = 0; i < noOfVertices; i++)
            {
                Point3d pt = pl.GetPoint3dAt(i);
                res.Add(pt);
            }
            return new List<IEnumerable<Point3d>> { res };
        }
        /// <summary>
        /// Only vertices are read, so arc segments contribute just their end vertices.
        /// </summary>
        public static IEnumerable<Point3d> GetCoordsFor2DPolyline(Polyline pl)
        {
            int noOfVertices = pl.NumberOfVertices;
            var res = new List<Point3d>();
            for (int i = 0; i < noOfVertices; i++)
            {
                Point3d pt = pl.GetPoint3dAt(i);
                res.Add(pt);
            }
            return res;
        }

        /// <summary>
        /// Iterating a Polyline3d yields its vertex ObjectIds, each opened for read through Tx, so
        /// a transaction must be open.
        /// </summary>
        public static IEnumerable<Point3d> GetCoordsFor3DPolyline(Transaction Tx, Polyline3d acPoly3d)
        {
            var res = new List<Point3d>();
            foreach (ObjectId acObjId in acPoly3d)
            {
                PolylineVertex3d pt = Tx.GetObject(acObjId, OpenMode.ForRead) as PolylineVertex3d;
                res.Add(pt.Position);
            }
            return res.AsEnumerable();
        }
        public static IEnumerable<IEnumerable<Point3d>> GetCoordsFor3DPolylineTest(Transaction Tx, Polyline3d acPoly3d)
        {
            var res = new List<Point3d>();
            foreach (ObjectId acObjId in acPoly3d)
            {
                PolylineVertex3d pt = Tx.GetObject(acObjId, OpenMode.ForRead) as PolylineVertex3d;
                res.Add(pt.Position);
            }
            return new List<IEnumerable<Point3d>> { res };
        }

        /// <summary>
        /// Each new vertex triggers a recheck of every vertex gathered so far. The first one at
        /// 1e-6 or more from the plane ends both loops with false, while a polyline with no
        /// vertices returns true.
        /// </summary>
        public static bool CheckIfCoplanar(Transaction Tx, Polyline3d acPoly3d, Plane supportplane)
        {
            var res = new List<Point3d>();
            double e1 = Math.Pow(10, -6);
            bool isPlaneEqual = true;
            foreach (ObjectId acObjId in acPoly3d)
            {
                PolylineVertex3d pt = Tx.GetObject(acObjId, OpenMode.ForRead) as PolylineVertex3d;
                res.Add(pt.Position);
                for (int j = 0; j < res.Count; j++)
                {
                    if (Math.Abs(supportplane.GetSignedDistanceTo(res[j])) < e1)
                        isPlaneEqual = true;
                    else
                    {
                        isPlaneEqual = false;
                        break;
                    }
                }
                if (!isPlaneEqual)
                {
                    break;
                }
            }
            return isPlaneEqual;
        }

        /// <summary>
        /// Returns null when the subentity is not a face or its surface is not an
        /// ExternalBoundedSurface.
        /// </summary>
        public static ExternalBoundedSurface GetSurfaceFromEntity(FullSubentityPath subEntityPath)
        {
            ExternalBoundedSurface nullExternalSurf = null;
            var subent = subEntityPath.SubentId;
            using (var BrpFace = new BrepLib.Face(subEntityPath))
            {
                if (subent.Type == SubentityType.Face)
                {
                    nullExternalSurf = BrpFace.Surface as ExternalBoundedSurface;
                }
            }
            return nullExternalSurf;
        }

        public static Plane GetSupportPlanePolyline3DTest(Polyline3d acPoly3d, IEnumerable<IEnumerable<Point3d>> acPts3d)
        {
            // The normal is flipped to have a non-negative Z so support planes face upward; the
            // origin is the first point of the first loop, which must exist.
            var acpoly3dplane = acPoly3d.GetPlane().Normal;

            double xDot = acpoly3dplane.DotProduct(Vector3d.ZAxis);
            Vector3d Normal = acpoly3dplane;
            if (xDot < 0)
                Normal = acpoly3dplane.Negate();

            var orgPt = acPts3d.First().First();
            return new Plane(orgPt, Normal);
        }

        /// <summary>
        /// Same upward flip as the Test variant; an empty point sequence gives default(Point3d) as
        /// the origin.
        /// </summary>
        public static Plane GetSupportPlanePolyline3D(Polyline3d acPoly3d, IEnumerable<Point3d> acPts3d)
        {
            var imp = acPoly3d.GetPlane().Normal;
            Vector3d Normal = imp;
            double xDot = Normal.DotProduct(Vector3d.ZAxis);
            if (xDot < 0)
                Normal = imp.Negate();

            return new Plane(acPts3d.FirstOrDefault(), Normal);
        }
        /// <summary>
        /// Origin is vertex 0, so the polyline needs at least one vertex.
        /// </summary>
        public static Plane GetSupportPlanePolyline2D(Polyline pl)
        {
            var imp = pl.GetPlane().Normal;
            Vector3d Normal = imp;
            double xDot = Normal.DotProduct(Vector3d.ZAxis);
            if (xDot < 0)
                Normal = imp.Negate();

            return new Plane(pl.GetPoint3dAt(0), Normal);
        }

        /// <summary>
        /// Row spacing is measured along the plane's Y axis from the panel height, and column
        /// spacing along X from the panel width, both against the static SupportPlane field.
        /// </summary>
        public static void GetProjectedDistanceOnSolarPlane(Plane solarPl, double PanelHt, double RowSpacing, double PanelW, double ColumnSpacing, out double ProjectedRowSpacing, out double ProjectedColumnSpacing)
        {
            ProjectedRowSpacing = 0;
            ProjectedColumnSpacing = 0;
            CoordinateSystem3d pCoordSys = solarPl.GetCoordinateSystem();
            Vector3d pXDir = pCoordSys.Xaxis;
            Vector3d pYDir = pCoordSys.Yaxis;

            ProjectedRowSpacing = GetProjectedDistOnSolarPlaneInGivenDirection(PanelHt, RowSpacing, solarPl, pYDir, SupportPlane);

            ProjectedColumnSpacing = GetProjectedDistOnSolarPlaneInGivenDirection(PanelW, ColumnSpacing, solarPl, pXDir, SupportPlane);
        }

        /// <summary>
        /// Finds the gap to use on the solar plane so the gap is Spacing once measured on the
        /// support. It steps PanelDim along DirVec, projects both ends onto the support along the
        /// solar normal, steps Spacing further on the support, and projects back. If the two planes
        /// are parallel, projection keeps lengths and the result equals Spacing. Here the parameter
        /// named SupportPlane is used, not the static field.
        /// </summary>
        public static double GetProjectedDistOnSolarPlaneInGivenDirection(double PanelDim, double Spacing, Plane solarPl, Vector3d DirVec, Plane SupportPlane)
        {
            double ActualDist = 0;

            try
            {
                double dn = Math.Sqrt(Math.Pow(DirVec.X, 2) + Math.Pow(DirVec.Y, 2) + Math.Pow(DirVec.Z, 2));
                Vector3d CrVecDir_Yn = new Vector3d(DirVec.X / dn, DirVec.Y / dn, DirVec.Z / dn);

                var solarOrg = solarPl.PointOnPlane;
                Point3d PtWithPanelDim = solarOrg + (CrVecDir_Yn) * PanelDim;

                Point3d ProjPt1 = solarOrg.Project(SupportPlane, solarPl.Normal);
                Point3d ProjPt2 = PtWithPanelDim.Project(SupportPlane, solarPl.Normal);

                var x = ProjPt2.X - ProjPt1.X;
                var y = ProjPt2.Y - ProjPt1.Y;
                var z = ProjPt2.Z - ProjPt1.Z;
                Vector3d DirX = new Vector3d(x, y, z);

                //Direction vector on support plane
                double DirXN = Math.Sqrt(Math.Pow(DirX.X, 2) + Math.Pow(DirX.Y, 2) + Math.Pow(DirX.Z, 2));
                Vector3d CrVecDir_XN = new Vector3d(DirX.X / DirXN, DirX.Y / DirXN, DirX.Z / DirXN);

                Point3d ptWithSpacing = ProjPt2 + (CrVecDir_XN) * Spacing;

                Point3d FinalPt_OnSolarPlane = ptWithSpacing.Project(solarPl, solarPl.Normal);

                // The distance is taken from the panel edge point, so it covers only the gap and
                // not PanelDim.
                ActualDist = FinalPt_OnSolarPlane.DistanceTo(PtWithPanelDim);
            }
            catch (System.Exception ex)
            {
                // Any exception is logged and the method returns 0.
                EGLogger.Instance().UserLog.Info("\nGetProjectedDistOnSolarPlaneInGivenDirection:" + ex.ToString());
            }
            return ActualDist;
        }

        static string ConvertToCoordString(Point3d pt)
        {
            string CoordString = string.Format("Point coords={0},{1},{2}", pt.X, pt.Y, pt.Z);
            return CoordString;
        }
        /// <summary>
        /// Panel points are lower-left corners in solar-plane coordinates. Each panel's four
        /// corners go to world space and are pushed along -normal by the smallest corner distance
        /// to the support, so the nearest corner touches it. One record per input point is added to
        /// the caller's list.
        /// </summary>
        public static void CreatePanelBoundariesWCS(IEnumerable<Point3d> panelPts3dPCS, EGSPanelSpec pSpec, Plane solarPl, Plane supportPl, List<EGSPanelInstCadData> lstPanelInstData)
        {
            double wd = pSpec.Width;
            double ht = pSpec.Height;

            Matrix3d solarPlMat = Matrix3d.PlaneToWorld(solarPl);
            foreach (var pt in panelPts3dPCS)
            {
                Point3d ptSolpl = pt.TransformBy(solarPlMat);
                Point3d pWCSMl_ptob = (pt + new Vector3d(wd, 0, 0)).TransformBy(solarPlMat);
                Point3d pWCSMl_ptoc = (pt + new Vector3d(wd, ht, 0)).TransformBy(solarPlMat);
                Point3d pWCSMl_ptod = (pt + new Vector3d(0, ht, 0)).TransformBy(solarPlMat);

                var solarPlNormal = solarPl.Normal;

                var DistA = GetAbsDistFromPlInDir(ptSolpl, solarPlNormal, supportPl);
                DistA = Math.Min(DistA, GetAbsDistFromPlInDir(pWCSMl_ptob, solarPlNormal, supportPl));
                DistA = Math.Min(DistA, GetAbsDistFromPlInDir(pWCSMl_ptod, solarPlNormal, supportPl));
                DistA = Math.Min(DistA, GetAbsDistFromPlInDir(pWCSMl_ptoc, solarPlNormal, supportPl));

                // Distances are absolute, so the shift is always toward -normal; a corner with no
                // intersection gives 0 and then no shift.
                Matrix3d solarPlMatDist = Matrix3d.Displacement(solarPlNormal.MultiplyBy(-DistA));
                Point3d dispPt1 = ptSolpl.TransformBy(solarPlMatDist);
                Point3d dispPt2 = pWCSMl_ptob.TransformBy(solarPlMatDist);

                // Only the first two corners are kept: the shifted origin and the width vector,
                // together with the normal.
                EGSPanelInstCadData panelInstData = new EGSPanelInstCadData(pSpec, dispPt1, (dispPt2 - dispPt1), solarPlNormal);

                lstPanelInstData.Add(panelInstData);
            }

        }
        /// <summary>
        /// Measures along the infinite line through pt in dir; a line parallel to the plane has no
        /// intersection and returns 0.
        /// </summary>
        static private double GetAbsDistFromPlInDir(Point3d pt, Vector3d dir, Plane pl)
        {
            Line3d ln = new Line3d(pt, dir);
            var isectPts = pl.IntersectWith(ln);
            double Dist = 0;
            if (isectPts.Any())
            {
                var pt2 = isectPts[0];
                Dist = pt.DistanceTo(pt2);
            }
            return Math.Abs(Dist);
        }
    }
}
