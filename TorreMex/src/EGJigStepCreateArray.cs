/*
 * Provides the interactive jig step that previews a panel array as the cursor moves. Start reads
 * the panel spec, planes, spacings and boundary from the jig data and builds a panel calculator
 * over the boundary flattened onto the placement plane, so Sampler relies on Start having run.
 * Each sample projects the cursor along the view direction onto the support plane and converts it
 * to placement-plane 2D coordinates. It then asks the calculator for panel positions and rebuilds
 * the list of panel boundaries in world coordinates. WorldDraw draws that list as polylines, and
 * Stop hands the last list back to the jig data.
 */
using Bricscad.ApplicationServices;
using Bricscad.EditorInput;
using ERXBase;
using System;
using System.Collections.Generic;
using System.Linq;
using Teigha.DatabaseServices;
using Teigha.Geometry;

namespace TorreMex
{
    using Polyline = Teigha.GraphicsInterface.Polyline;
    class EGJigStepCreateArray : ERXJigStepBase
    {
        public EGJigStepCreateArray(ERXJigData ejd) : base(ejd) { }
        /// <summary>
        /// Replaced in Start by the jig data's support plane; cursor points are projected onto it.
        /// </summary>
        Plane SupportPlane = new Plane();
        EGSolar.EGSPanelCalculator m_Calc;
        /// <summary>
        /// Shared state: Sampler replaces it, WorldDraw draws it and Stop publishes it.
        /// </summary>
        List<EGSPanelInstCadData> m_lstPanelInsts = new List<EGSPanelInstCadData>() ;
        public override SamplerStatus Sampler(JigPrompts prompts)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;
            JigPromptPointOptions ppo = new JigPromptPointOptions("\nVertex(Enter to finish)");
            ppo.UseBasePoint = true;
            // Enter is accepted as a null response so the user can finish, and 3D coordinates and
            // mouse-up are also accepted as points.
            ppo.UserInputControls = UserInputControls.NullResponseAccepted | UserInputControls.Accept3dCoordinates | UserInputControls.AcceptMouseUpAsPoint;
            var result = prompts.AcquirePoint(ppo);
            // Both an error and a cancel end the jig with Cancel.
            if (result.Status == PromptStatus.Error)
            {
                return SamplerStatus.Cancel;
            }
            else if (result.Status == PromptStatus.Cancel)
            {
                return SamplerStatus.Cancel;
            }
            Point3d viewpoint = result.Value;

            Vector3d vv = doc.Editor.GetCurrentView().ViewDirection;
            // A line through the cursor along the view direction finds the point under the cursor
            // on the support plane, whatever the view angle.
            Line3d ln = new Line3d(viewpoint, vv);
            Point3d[] arr = SupportPlane.IntersectWith(ln);
            if (arr != null)
            {
                // With no intersection, the previous preview is left as it is and sampling
                // continues.
                if (arr.Any() == false)
                {
                    ed.WriteMessage("\n nopoints in SupportPlane.IntersectWith");
                    return SamplerStatus.OK;
                }
                Point3d pt3 = arr[0];
                EGJDCreatePanelArray jigdata = JigData as EGJDCreatePanelArray;
                var panelspecId = jigdata.PanelArray.PanelSpecId;
                // A missing or unresolved panel spec cancels the jig, since the boundaries below
                // need the spec.
                if (panelspecId == EGSolar.EGID.NullID)
                {
                    ed.WriteMessage("\nPanel specification not selected");
                    return SamplerStatus.Cancel;
                }
                var spec = EGSolar.EGSolarApp.Instance().TheDocument.CurrentPanelLibrary.GetPanelSpec(panelspecId);
                if (spec == null)
                    return SamplerStatus.Cancel;
                var placementPl = jigdata.PanelPlacementPlane;
                var wcs2pl = Matrix3d.WorldToPlane(placementPl);
                // The cursor point is dropped onto the placement plane and expressed in that
                // plane's coordinates, where Z is zero, so that X and Y can feed the 2D
                // calculator.
                var closestPoint = placementPl.GetClosestPointTo(pt3).GetPoint().TransformBy(wcs2pl);

                // The calculator returns 2D positions in placement-plane coordinates; they are
                // lifted to Z = 0 before the helper maps them back to world coordinates using both
                // planes.
                var pts = m_Calc.CalculatePanelLocationsLL(new MathNet.Spatial.Euclidean.Point2D(closestPoint.X, closestPoint.Y)).Select(pp => new Point3d(pp.X, pp.Y, 0));

                // A fresh list is built on each sample, so the preview shows only the layout for
                // the current cursor position.
                m_lstPanelInsts = new List<EGSPanelInstCadData>();
                EGSolarGeometryHelper.CreatePanelBoundariesWCS(pts, spec, placementPl, SupportPlane, m_lstPanelInsts);
            }

            return SamplerStatus.OK;
        }
        public override void Start()
        {
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;
            try
            {
                EGJDCreatePanelArray jigdata = JigData as EGJDCreatePanelArray;
                var panelsArray = jigdata.PanelArray;
                bool isStag = panelsArray.PlacementPref.IsPLStaggered;

                var panelspecId = jigdata.PanelArray.PanelSpecId;
                if (panelspecId == EGSolar.EGID.NullID)
                {
                    return;
                }
                var spec = EGSolar.EGSolarApp.Instance().TheDocument.CurrentPanelLibrary.GetPanelSpec(panelspecId);
                if (spec == null)
                    return;
                double width = spec.Width;
                double ht = spec.Height;
                // Stored on the instance for the projection done in Sampler.
                this.SupportPlane = jigdata.SupportPlane;

                var boundPts = jigdata.BoundingPoints;

                var panelPlacementPlane = jigdata.PanelPlacementPlane;
                double RowSpacing = panelsArray.PanelSpacing.RowSpacing;
                double ColumnSpacing = panelsArray.PanelSpacing.ColumnSpacing;
                // Spacing along the placement plane is derived from panel height, row spacing,
                // width and column spacing; the first output serves as the row spacing passed to
                // CreatePanels.
                EGSolarGeometryHelper.GetProjectedDistanceOnSolarPlane(panelPlacementPlane, ht, RowSpacing, width, ColumnSpacing, out var panelDistAlongSolarPl1, out var panelDistAlongSolarPl2);
         
                CreatePanels(panelPlacementPlane, boundPts, this.SupportPlane, width, ht, panelDistAlongSolarPl1, ColumnSpacing, isStag);
            }
            catch (System.Exception ex)
            {
                // Exceptions are reported on the command line instead of being thrown out of the
                // jig.
                ed.WriteMessage("\nJig Strat Exception" + ex.ToString());
            }
        }

        public override void Stop()
        {
            EGJDCreatePanelArray jigdata = JigData as EGJDCreatePanelArray;
            // Whatever list the last sample produced becomes the jig result.
            jigdata.PanelInstCadData = m_lstPanelInsts;
        }
        public override bool WorldDraw(Teigha.GraphicsInterface.WorldDraw draw)
        {
            // Each panel boundary is drawn as a polyline on every redraw; returning true reports
            // the drawing as complete.
            foreach (var item in m_lstPanelInsts)
            {
                var pts = item.GetPanelBoundary();
                Polyline pl = new Polyline();
                pl.Points = pts;
                var wd = draw.Geometry;
                if (wd != null)
                    wd.Polyline(pl);
            }
            return true;
        }

      
        /// <summary>
        /// Builds the calculator from the boundary after flattening it into the intermediate
        /// plane's 2D coordinates.
        /// </summary>
        void CreatePanels(Plane InterMediatePlane, IEnumerable<Point3d> sampledBdryWCS, Plane supportPl, double panelWidth, double panelHt, double RowSpacingAlongSolarPlane, double ColumnSpacing, bool IsStaggered)
        {
            Matrix3d matW2P = Matrix3d.WorldToPlane(InterMediatePlane);

            // Each boundary point is moved to its nearest point on the plane and transformed into
            // plane coordinates. Its X and Y are kept, giving the polygon that the calculator
            // fills.
            MathNet.Spatial.Euclidean.Polygon2D arrayBndryObc = new MathNet.Spatial.Euclidean.Polygon2D(sampledBdryWCS.Select(pt => InterMediatePlane.GetClosestPointTo(pt)).Select(ps => ps.GetPoint()).Select(p => p.TransformBy(matW2P)).Select(pt => new MathNet.Spatial.Euclidean.Point2D(pt.X, pt.Y)));
            m_Calc = new EGSolar.EGSPanelCalculator(arrayBndryObc, panelWidth, panelHt, RowSpacingAlongSolarPlane, ColumnSpacing, IsStaggered);
        }
        /// <summary>
        /// not in use
        /// </summary>
        /// <param name="points"></param>
        static void CreatePolylineEntity(IEnumerable<Point3d> points)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database; 
            using (Transaction transaction = db.TransactionManager.StartTransaction())
            {
                Point3dCollection pts = new Point3dCollection(points.ToArray());
                Polyline3d pl = new Polyline3d(Poly3dType.SimplePoly, pts, true);
                BlockTable blockTable = transaction.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
                BlockTableRecord modelSpace = transaction.GetObject(blockTable[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;
                modelSpace.AppendEntity(pl);
                transaction.AddNewlyCreatedDBObject(pl, true);
                transaction.Commit();
            }
        }
    }
}
