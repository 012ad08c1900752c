/*
 * Tests EGSolarGeometryHelper and the array jig steps on a 10000 × 5000 roof. RunJig starts a new
 * project drawing, fills an EGJDCreatePanelArray and runs one step through ERXDrawJig with a
 * scripted pick. The other tests take support planes, outlines and samples from polylines, a
 * region face and tilted planes. The helper's static SupportPlane is shared state, and the tests
 * set it before asking for a placement plane.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Bricscad.ApplicationServices;
using Bricscad.EditorInput;
using EGSolar;
using ERXBase;
using Teigha.DatabaseServices;
using Teigha.Geometry;
using Xunit;

namespace TorreMex.Tests
{
    /// <summary>
    /// The pick, plane and jig steps beneath the add-array commands, joined as those commands join them.
    /// </summary>
    [Collection("Plugin")]
    public class ArrayGeometryTests
    {
        /// <summary>
        /// The corners are listed counter-clockwise from the origin, at z 0.
        /// </summary>
        private static readonly Point3d[] Roof = { new Point3d(0, 0, 0), new Point3d(10000, 0, 0), new Point3d(10000, 5000, 0), new Point3d(0, 5000, 0) };

        /// <summary>
        /// Adds the entity to model space in its own committed transaction, so that later
        /// transactions can read it, and returns its new id.
        /// </summary>
        private static ObjectId Append(Entity ent)
        {
            Database db = Application.DocumentManager.MdiActiveDocument.Database;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                var table = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead);
                ((BlockTableRecord)tr.GetObject(table[BlockTableRecord.ModelSpace], OpenMode.ForWrite)).AppendEntity(ent);
                tr.AddNewlyCreatedDBObject(ent, true);
                tr.Commit();
            }
            return ent.ObjectId;
        }

        /// <summary>Builds the jig data as the add-array commands do, runs the step through the
        /// jig with a pick at the roof corner and returns the placed panels.</summary>
        private static List<EGSPanelInstCadData> RunJig(bool withObstruction, params Point3d[][] outlines)
        {
            PluginTests.NewProjectDrawing(true);
            var arr = new EGSPanelsArray();
            // The array takes the first panel spec of the new project's current library.
            arr.SetPanelSpecID(EGSolarApp.Instance().TheDocument.CurrentPanelLibrary.PanelSpecs[0].Id);
            var support = new Plane(Point3d.Origin, Vector3d.ZAxis);
            // GetPanelPlacementPlane depends on this static as well as on pgData.SupportPlane, as
            // TiltedSupportPlaneTurnsThePlacementPlane shows, so both are set to the same plane.
            EGSolarGeometryHelper.SupportPlane = support;
            var pgData = new EGJDCreatePanelArray();
            // The placement plane is derived last, from the filled pgData.
            pgData.SolarPlane = EGSolarGeometryHelper.GetSolarPlane(support, arr);
            pgData.PanelArray = arr;
            pgData.BoundingPoints = outlines[0];
            // The first outline is the roof boundary; the list repeats it and then holds any
            // obstruction outlines.
            pgData.BoundingPointsLst = outlines;
            pgData.SupportPlane = support;
            pgData.PanelPlacementPlane = EGSolarGeometryHelper.GetPanelPlacementPlane(pgData);
            var jig = new ERXDrawJig();
            jig.AddStep(withObstruction ? (ERXJigStepBase)new EGJigStepCreateArrayTest(pgData) : new EGJigStepCreateArray(pgData));
            jig.Initialize();
            // One pick at the roof corner, then a blank line to end the drag.
            Editor.Input = new StringReader("0,0,0\n\n");
            Assert.Equal(PromptStatus.OK, jig.Run(Application.DocumentManager.MdiActiveDocument.Editor));
            // The placed panels are read back from pgData once the jig has run.
            return pgData.PanelInstCadData;
        }

        [Fact]
        public void JigPlacesPanelsInsideTheRoof()
        {
            List<EGSPanelInstCadData> panels = RunJig(false, Roof);
            // 992 x 1650 panels: ten columns in 10000 and three rows in 5000.
            Assert.Equal(30, panels.Count);
            Assert.All(panels.SelectMany(p => p.GetPanelBoundary().Cast<Point3d>()), p =>
                Assert.True(p.X > -1e-6 && p.X < 10000 + 1e-6 && p.Y > -1e-6 && p.Y < 5000 + 1e-6 && System.Math.Abs(p.Z) < 1e-6));
        }

        [Fact]
        public void JigWithObstructionKeepsPanelsOutsideIt()
        {
            Point3d[] chimney = { new Point3d(4000, 1000, 0), new Point3d(6000, 1000, 0), new Point3d(6000, 3000, 0), new Point3d(4000, 3000, 0) };
            Point3d[] vent = { new Point3d(500, 500, 0), new Point3d(1500, 500, 0), new Point3d(1500, 1500, 0), new Point3d(500, 1500, 0) };
            List<EGSPanelInstCadData> panels = RunJig(true, Roof, chimney, vent);
            // There must be fewer than the 30 panels of the clear roof, but not none.
            Assert.InRange(panels.Count, 1, 29);
            Assert.All(panels, p =>
            {
                Point3d[] c = p.GetPanelBoundary().Cast<Point3d>().ToArray();
                // Each panel must lie wholly on one side of the obstruction's box, and touching an
                // edge is allowed. For the chimney the panel's right edge is at most 4000, its
                // left edge at least 6000, its top at most 1000 or its bottom at least 3000.
                Assert.True(c.Max(q => q.X) <= 4000 + 1e-6 || c.Min(q => q.X) >= 6000 - 1e-6 || c.Max(q => q.Y) <= 1000 + 1e-6 || c.Min(q => q.Y) >= 3000 - 1e-6);
                Assert.True(c.Max(q => q.X) <= 500 + 1e-6 || c.Min(q => q.X) >= 1500 - 1e-6 || c.Max(q => q.Y) <= 500 + 1e-6 || c.Min(q => q.Y) >= 1500 - 1e-6);
            });
        }

        [Fact]
        public void ClosedPolylinesGiveAnUpwardSupportPlaneAndTheirBoundary()
        {
            // The outline is clockwise and lifted to z 2000, yet the plane must still face up and
            // pass through z 2000.
            var clockwise = new Polyline(Roof.Reverse().Select(p => p + new Vector3d(0, 0, 2000)), true);
            Plane plane2d = EGSolarGeometryHelper.GetSupportPlanePolyline2D(clockwise);
            Assert.True(plane2d.Normal.IsParallelTo(Vector3d.ZAxis) && plane2d.Normal.Z > 0 && plane2d.GetSignedDistanceTo(new Point3d(0, 0, 2000)) == 0);
            // Four coordinates for four vertices: the closing point is not repeated.
            Assert.Equal(4, EGSolarGeometryHelper.GetCoordsFor2DPolyline(clockwise).Count());

            // The slope rises 5000 in z over 5000 in y, so its upward normal lies along 0, -1, 1.
            Point3d[] slope = { new Point3d(0, 0, 0), new Point3d(10000, 0, 0), new Point3d(10000, 5000, 5000), new Point3d(0, 5000, 5000) };
            var pl3d = new Polyline3d(Poly3dType.SimplePoly, new Point3dCollection(slope), true);
            // The 3D polyline is appended first, because its vertices are then read through a
            // transaction.
            Append(pl3d);
            using (Transaction tr = Application.DocumentManager.MdiActiveDocument.TransactionManager.StartTransaction())
            {
                IEnumerable<Point3d> pts = EGSolarGeometryHelper.GetCoordsFor3DPolyline(tr, pl3d);
                Plane plane3d = EGSolarGeometryHelper.GetSupportPlanePolyline3D(pl3d, pts);
                Assert.Equal(slope, pts);
                Assert.True(plane3d.Normal.IsParallelTo(new Vector3d(0, -1, 1)) && plane3d.Normal.Z > 0);
                Assert.True(EGSolarGeometryHelper.CheckIfCoplanar(tr, pl3d, plane3d));
                Assert.False(EGSolarGeometryHelper.CheckIfCoplanar(tr, pl3d, new Plane(Point3d.Origin, Vector3d.ZAxis)));
            }
        }

        [Fact]
        public void RegionFaceGivesItsSampledOutline()
        {
            ObjectId id = Append(new Region(Roof));
            var path = new FullSubentityPath(new[] { id }, new SubentityId(SubentityType.Face, 1));
            List<Point3d> outline = EGSolarGeometryHelper.GetSampledBoundary(EGSolarGeometryHelper.GetSurfaceFromEntity(path)).ToList();
            // The outline is sampled to 40 points, which include the four corners and all lie on
            // the rectangle's sides.
            Assert.Equal(40, outline.Count);
            Assert.All(Roof, corner => Assert.Contains(corner, outline));
            Assert.All(outline, p => Assert.True(p.X == 0 || p.X == 10000 || p.Y == 0 || p.Y == 5000));
        }

        [Fact]
        public void TiltedSupportPlaneTurnsThePlacementPlane()
        {
            PluginTests.NewProjectDrawing(true);
            var arr = new EGSPanelsArray();
            arr.SetTiltDeg(20);
            arr.SetAzimuthDeg(135);
            var flat = new Plane(Point3d.Origin, Vector3d.ZAxis);
            var roof = new Plane(Point3d.Origin, new Vector3d(0, -1, 1));
            var pgData = new EGJDCreatePanelArray { PanelArray = arr, SolarPlane = EGSolarGeometryHelper.GetSolarPlane(roof, arr), SupportPlane = roof };

            EGSolarGeometryHelper.SupportPlane = flat;
            // The same pgData gives a different placement X axis when only the static support
            // changes from flat to the 45-degree roof.
            Vector3d flatX = EGSolarGeometryHelper.GetPanelPlacementPlane(pgData).GetCoordinateSystem().Xaxis;
            EGSolarGeometryHelper.SupportPlane = roof;
            Vector3d roofX = EGSolarGeometryHelper.GetPanelPlacementPlane(pgData).GetCoordinateSystem().Xaxis;

            Assert.False(flatX.IsParallelTo(roofX));
            // On the roof support the placement X axis lies in the roof plane.
            Assert.Equal(0, roofX.DotProduct(roof.Normal), 9);

            // A support parallel to the panels leaves the placement plane as it is.
            pgData.SupportPlane = EGSolarGeometryHelper.SupportPlane = new Plane(Point3d.Origin, pgData.SolarPlane.Normal);
            // Both the static SupportPlane and pgData.SupportPlane now take the solar plane's
            // normal.
            Assert.True(EGSolarGeometryHelper.GetPanelPlacementPlane(pgData).Normal.IsParallelTo(pgData.SolarPlane.Normal));
        }
    }
}
