/*
 * Previews a panel array interactively while the user moves the cursor. Start reads the panel
 * spec, support plane, boundary point lists and spacing from the jig data, and builds a panel
 * calculator from the outer boundary and obstructions after projecting them into the panel
 * placement plane. Each Sampler call casts the cursor along the view direction onto the support
 * plane, uses the hit as the array's base point, asks the calculator for panel positions and
 * rebuilds the panel instance list. WorldDraw draws that list as outlines and Stop hands it back
 * to the jig data, so Start must run before any sampling.
 */
using Bricscad.ApplicationServices;
using Bricscad.EditorInput;
using ERXBase;
using EGSolar;
using System;
using System.Collections.Generic;
using System.Linq;
using Teigha.Geometry;
using Teigha.GraphicsInterface;

namespace TorreMex
{
    internal class EGJigStepCreateArrayTest : ERXJigStepBase
    {
        /// <summary>
        /// Built by CreatePanels during Start and queried on every successful sample; it is null
        /// until Start has built it.
        /// </summary>
        private EGSPanelCalculator m_Calc;
        /// <summary>
        /// Holds a default plane until Start replaces it with the jig data's support plane; Sampler
        /// intersects cursor rays with it.
        /// </summary>
        private Plane SupportPlane = new Plane();
        /// <summary>
        /// Replaced by a fresh list on each sample that reaches the calculator; WorldDraw draws it
        /// and Stop passes it to the jig data.
        /// </summary>
        private List<EGSPanelInstCadData> m_lstPanelInsts = new List<EGSPanelInstCadData>();
        public EGJigStepCreateArrayTest(ERXJigData ejd)
            : base(ejd)
        {

        }

        /// <summary>
        /// Returns Cancel on a cancelled or failed pick, a missing spec id or an unknown spec.
        /// Every other path returns OK, including the paths that leave the previous preview list
        /// untouched.
        /// </summary>
        public override SamplerStatus Sampler(JigPrompts prompts)
        {
            SamplerStatus sampStatus = SamplerStatus.OK;
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Bricscad.EditorInput.Editor ed = doc.Editor;
            JigPromptPointOptions jigOpts = new JigPromptPointOptions("\nVertex(Enter to finish)");
            jigOpts.UseBasePoint = true;
            jigOpts.UserInputControls = UserInputControls.NullResponseAccepted | UserInputControls.Accept3dCoordinates
                                            | UserInputControls.AcceptMouseUpAsPoint;
            PromptPointResult ppr = prompts.AcquirePoint(jigOpts);
            if (ppr.Status == PromptStatus.Cancel || ppr.Status == PromptStatus.Error)
                return SamplerStatus.Cancel;
            Point3d currPnt = ppr.Value;
            // A line through the picked point along the view direction, intersected with the
            // support plane, maps the pick onto the support plane as seen from the current view.
            Vector3d viewVec = Application.DocumentManager.MdiActiveDocument.Editor.GetCurrentView().ViewDirection;
            Line3d lineCurrPnt = new Line3d(currPnt, viewVec);
            Point3d[] pIsects = SupportPlane.IntersectWith(lineCurrPnt);
            // When the intersection gives null or no points, the method returns OK without
            // touching m_lstPanelInsts, so the last preview stays on screen.
            if (pIsects == null)
            {
                return sampStatus;
            }
            if (!(pIsects.Any()))
            {
                ed.WriteMessage("\n nopoints in SupportPlane.IntersectWith");
                return sampStatus;
            }
            Point3d pntIntersect = pIsects[0];
            EGJDCreatePanelArray jd = (EGJDCreatePanelArray)JigData;
            EGID panelSpecId = jd.PanelArray.PanelSpecId;
            if (panelSpecId == EGID.NullID)
            {
                ed.WriteMessage("\nPanel specification not selected");
                return SamplerStatus.Cancel;
            }
            EGSPanelSpec pSpec = EGSolarApp.Instance().TheDocument.CurrentPanelLibrary.GetPanelSpec(panelSpecId);
            if (pSpec == null)
                return SamplerStatus.Cancel;

            Plane panelPlane = jd.PanelPlacementPlane;

            // This matrix maps world coordinates into the panel plane's own system, so X and Y of
            // a transformed point are in-plane coordinates.
            Matrix3d WCS2PlaneMatrix = Matrix3d.WorldToPlane(panelPlane);
            // Project the picked point onto the Panel plane - this is the base point of the array
            Point3d basePntPanelPlane = panelPlane.GetClosestPointTo(pntIntersect).GetPoint().TransformBy(WCS2PlaneMatrix);
            // Z is dropped because the projected point lies in the panel plane, so only its
            // in-plane X and Y matter.
            MathNet.Spatial.Euclidean.Point2D basePnt2D = new MathNet.Spatial.Euclidean.Point2D(basePntPanelPlane.X, basePntPanelPlane.Y);
            // Calculator results are lifted back to Point3d with Z set to 0, still in panel-plane
            // coordinates; the helper receives both planes along with them.
            IEnumerable<Point3d> boundingRectGenerated =  m_Calc.CalculatePanelLocationsLLTest(basePnt2D).Select(pp => new Point3d(pp.X, pp.Y, 0));
            // A new list is made each time, so panels from the previous cursor position are not
            // kept.
            m_lstPanelInsts = new List<EGSPanelInstCadData>();
            EGSolarGeometryHelper.CreatePanelBoundariesWCS(boundingRectGenerated, pSpec, panelPlane, SupportPlane, m_lstPanelInsts);
            return sampStatus;
        }

        /// <summary>
        /// Any exception, including one raised while building the calculator, is written to the
        /// command line and swallowed, which leaves m_Calc as it was.
        /// </summary>
        public override void Start()
        {
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;
            try
            {
                EGJDCreatePanelArray jd = (EGJDCreatePanelArray)JigData;
                EGSPanelsArray arr = jd.PanelArray;
                bool isStaggered = arr.PlacementPref.IsPLStaggered;
                EGID panelSpecId = jd.PanelArray.PanelSpecId;
                if (panelSpecId != EGID.NullID)
                {
                    EGSPanelSpec pSpec = EGSolarApp.Instance().TheDocument.CurrentPanelLibrary.GetPanelSpec(panelSpecId);

                    if (pSpec != null)
                    {
                        double width = pSpec.Width;
                        double height = pSpec.Height;
                        // Stored in the field because Sampler intersects cursor rays with it
                        // later.
                        SupportPlane = jd.SupportPlane;
                        // CreatePanels reads the first list as the outer boundary and every later
                        // list as an obstruction.
                        IEnumerable<IEnumerable<Point3d>> lstbdryRooftopWCS = jd.BoundingPointsLst;
                        Plane panelPlacementPlane = jd.PanelPlacementPlane;
                        double rowSpacing = arr.PanelSpacing.RowSpacing;
                        double columnSpacing = arr.PanelSpacing.ColumnSpacing;
                        double RowSpacingAlongSolarPlane = .0, ColSpacingAlongSolarPlane;
                        // Converts the spacing values into distances along the placement plane;
                        // the row result is passed to CreatePanels.
                        EGSolarGeometryHelper.GetProjectedDistanceOnSolarPlane(panelPlacementPlane, height, rowSpacing,  width, columnSpacing, out RowSpacingAlongSolarPlane, out ColSpacingAlongSolarPlane);
                        CreatePanels(panelPlacementPlane, lstbdryRooftopWCS, SupportPlane, width, height,  RowSpacingAlongSolarPlane, columnSpacing, isStaggered);
                    }
                }
            }
            catch (Exception e)
            {
                ed.WriteMessage("\nJig Strat Exception" + e.ToString());
            }
        }

        /// <summary>
        /// Publishes the panel list from the most recent successful Sampler call, or the initial
        /// empty list if no sample got that far.
        /// </summary>
        public override void Stop()
        {
            EGJDCreatePanelArray jd = (EGJDCreatePanelArray)JigData;
            jd.PanelInstCadData = m_lstPanelInsts;
        }

        /// <summary>
        /// Draws each panel boundary as a transient polyline; returning true tells the jig that no
        /// viewport draw pass is needed.
        /// </summary>
        public override bool WorldDraw(WorldDraw draw)
        {
            foreach (EGSPanelInstCadData prtModel in m_lstPanelInsts)
            {
                Point3dCollection pnt3dCol = prtModel.GetPanelBoundary();
                Polyline pl = new Polyline();
                pl.Points = pnt3dCol;
                var geom = draw.Geometry;
                if (geom != null)
                {
                    geom.Polyline(pl);
                }
            }
            return true;
        }

        /// <summary>
        /// Projects each boundary point onto the placement plane, converts it into that plane's 2D
        /// coordinates, and builds m_Calc from the outer polygon, panel size, spacing, stagger flag
        /// and obstruction outlines. It needs at least one boundary: with none, FirstOrDefault
        /// gives null and Select throws, and Start logs that exception.
        /// </summary>
        private void CreatePanels(Plane InterMediatePlane, IEnumerable<IEnumerable<Point3d>> sampledBdryWCS, Plane supportPl, double panelWidth, double panelHt,
                                 double RowSpacingAlongSolarPlane, double ColumnSpacing, bool IsStaggered)
        {
            Matrix3d matW2P = Matrix3d.WorldToPlane(InterMediatePlane);
            MathNet.Spatial.Euclidean.Polygon2D refPoly =
                new MathNet.Spatial.Euclidean.Polygon2D(
                    sampledBdryWCS.FirstOrDefault()
                        .Select(pt => InterMediatePlane.GetClosestPointTo(pt))
                        .Select(ps => ps.GetPoint()).Select(p => p.TransformBy(matW2P))
                        .Select(pt => new MathNet.Spatial.Euclidean.Point2D(pt.X, pt.Y)));

            List<IEnumerable<Point3d>> obstructionsWCS = sampledBdryWCS.Skip(1).ToList();
            if (obstructionsWCS.Any())
            {
                // Obstructions are used only when the first one has points; if it is empty the
                // calculator gets none, even when later lists have points.
                if (obstructionsWCS.First().Count() != 0)
                {
                    var obstructions = new List<IEnumerable<MathNet.Spatial.Euclidean.Point2D>>();
                    foreach (var pntCollection in sampledBdryWCS.Skip(1))
                    {
                        // This is a deferred query, so the projection runs when the calculator
                        // enumerates it, not here.
                        IEnumerable<MathNet.Spatial.Euclidean.Point2D> obst = pntCollection
                                                                              .Select(pt => InterMediatePlane.GetClosestPointTo(pt))
                                                                              .Select(ps => ps.GetPoint()).Select(p => p.TransformBy(matW2P))
                                                                              .Select(pt => new MathNet.Spatial.Euclidean.Point2D(pt.X, pt.Y));
                        MathNet.Spatial.Euclidean.Polygon2D s = new MathNet.Spatial.Euclidean.Polygon2D(obst);
                        obstructions.Add(obst);
                    }
                    m_Calc = new EGSPanelCalculator(refPoly, panelWidth, panelHt, RowSpacingAlongSolarPlane, ColumnSpacing, IsStaggered, obstructions);
                }
                else
                {
                    // An empty point sequence is passed as the obstruction argument.
                    var slst = Enumerable.Empty<MathNet.Spatial.Euclidean.Point2D>();
                    m_Calc = new EGSPanelCalculator(refPoly, panelWidth, panelHt, RowSpacingAlongSolarPlane, ColumnSpacing, IsStaggered, slst);
                    return;
                }
            }
            else
            {
                var slst = Enumerable.Empty<MathNet.Spatial.Euclidean.Point2D>();
                m_Calc = new EGSPanelCalculator(refPoly, panelWidth, panelHt, RowSpacingAlongSolarPlane, ColumnSpacing, IsStaggered, slst);
            }
        }


        /// <summary>
        /// Adds a closed simple 3D polyline through the given points to model space inside its own
        /// transaction, which is committed at the end.
        /// </summary>
        static void CreatePolylineEntity(IEnumerable<Point3d> points)
        {
            Teigha.DatabaseServices.Database db = Application.DocumentManager.MdiActiveDocument.Database;
            using (var myT = db.TransactionManager.StartTransaction())
            {
                Point3dCollection pnt3dCol = new Point3dCollection(points.ToArray());
                var pl = new Teigha.DatabaseServices.Polyline3d(Teigha.DatabaseServices.Poly3dType.SimplePoly, pnt3dCol, true/*close*/);

                // The block table is opened read-only only to look up the model space record,
                // which is opened for write so the entity can be appended.
                var bt = myT.GetObject(db.BlockTableId, Teigha.DatabaseServices.OpenMode.ForRead) as Teigha.DatabaseServices.BlockTable;
                var msBtr = myT.GetObject(bt[Teigha.DatabaseServices.BlockTableRecord.ModelSpace], Teigha.DatabaseServices.OpenMode.ForWrite) as Teigha.DatabaseServices.BlockTableRecord;
                msBtr.AppendEntity(pl);
                // Registers the new entity with the transaction so that it is kept on commit.
                myT.AddNewlyCreatedDBObject(pl, true);

                myT.Commit();
            }
        }
    }
}
