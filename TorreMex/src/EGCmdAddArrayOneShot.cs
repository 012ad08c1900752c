/*
 * Adds a solar panel array in one pass: the user picks a face, a jig places panels on it, and a
 * modal dialog then lets the user keep or drop the result. Excute and CreatePanelsDynamic share
 * one pipeline. SelectSubEntity yields a support plane and boundary points, these fill an
 * EGJDCreatePanelArray, the jig fills its PanelInstCadData, and CreateArrayModel copies those into
 * CurrentArray and draws it. CurrentArray is the state every handler shares: OK registers it with
 * the solar document, Cancel deletes its drawing, and closing the window asks which of the two to
 * do. The dialog's face button reruns the pipeline on the same CurrentArray.
 */
using Bricscad.EditorInput;
using EGBase;
using EGSolar;
using EGSolarUI;
using Bricscad.ApplicationServices;
using ERXBase;
using Teigha.DatabaseServices;
using Teigha.Geometry;
using System.Windows.Controls;
using System.Windows.Forms;
using Application = Bricscad.ApplicationServices.Application;
using System.Collections.Generic;
using System.Linq;
using System;
using MathNet.Spatial.Euclidean;
using Database = Teigha.DatabaseServices.Database;
using Environment = System.Environment;

namespace TorreMex
{
    public partial class EGCmdAddArrayOneShot : EGCmdFormsDlgModal
    {
        private FullSubentityPath SubentityPath = FullSubentityPath.Null;

        public EGCmdAddArrayOneShot()
        {
            // Created up front so CurrentArray is non-null by the time Excute sets its spec ID or
            // the dialog binds to it.
            CurrentArray = new EGSPanelsArray();
        }
        protected override string Title
        {
            get
            {
                return "Add Array";
            }
        }

        public EGSPanelsArray CurrentArray { get; protected set; }
        private Document Doc { get; set; }
        private Editor Ed { get; set; }
        private Database Db { get; set; }

        /// <summary>
        /// Selects a face, builds the placement data, runs the jig and on OK turns the placed
        /// panels into the array model and shows the dialog. On no usable face nothing is shown.
        /// CurrentArray starts with the first spec ID of the current panel library; if that library
        /// has no specs, FirstOrDefault yields a default pair and its Key is passed on as is.
        /// </summary>
        protected override void Excute()
        {
            CurrentArray.SetPanelSpecID(EGSolarApp.Instance().TheDocument.CurrentPanelLibrary.AllPanelSpecIDs.FirstOrDefault().Key);
            Doc = Application.DocumentManager.MdiActiveDocument;
            Ed = Doc.Editor;
            Db = Doc.Database;
            IEnumerable<IEnumerable<Point3d>> points = Enumerable.Empty<IEnumerable<Point3d>>();


            // SelectSubEntity returns the support plane and hands back the boundary point lists
            // through points; a null plane is treated as an invalid pick.
            var supportPlane = SelectSubEntity(out points);

            if (supportPlane != null)
            {
                EGJDCreatePanelArray pgData = new EGJDCreatePanelArray();
                pgData.SolarPlane = EGSolarGeometryHelper.GetSolarPlane(supportPlane, CurrentArray);
                pgData.PanelArray = CurrentArray;
                pgData.BoundingPointsLst = points;
                pgData.SupportPlane = supportPlane;
                // Set last, once the other fields are in place, because GetPanelPlacementPlane
                // takes the filled pgData.
                pgData.PanelPlacementPlane = EGSolarGeometryHelper.GetPanelPlacementPlane(pgData);

                ERXDrawJig jigCreateArray = new ERXDrawJig();


                // The step works on pgData itself; after Run the placed panels are read back from
                // pgData.PanelInstCadData.
                EGJigStepCreateArrayTest jigStepCreateArray = new EGJigStepCreateArrayTest(pgData);


                jigCreateArray.AddStep(jigStepCreateArray);
                // Initialize follows AddStep so the jig starts with its step in place.
                jigCreateArray.Initialize();

                // On any status but OK, such as a cancelled jig, nothing is drawn and the dialog
                // is never opened.
                PromptStatus jigRV = jigCreateArray.Run(Ed);
                if (jigRV == PromptStatus.OK)
                {
                    if (pgData.PanelInstCadData != null)
                    {
                        // An empty result means the jig ran but no panel fitted the face; the
                        // dialog still opens, with nothing placed.
                        if (pgData.PanelInstCadData.Any())
                            CreateArrayModel(pgData);
                        else
                            EGLogger.Instance().UserLog.Error("Panel Dimensions are not suitable for selected surface.");
                    }
                    else
                        EGLogger.Instance().UserLog.Error("null pgData.PanelInstCadData");
                    // The dialog lets the user adjust, save or discard the placed array.
                    SetupUI();
                    // SetupUI must run first, because the base builds the dialog host from
                    // MainUserControl and then blocks in ShowDialog until it closes.
                    base.Excute();
                }
            }
            else
            {
                EGLogger.Instance().UserLog.Error("Invalid supportplane !");
                Close();
            }
        }

        /// <summary>
        /// Binds the dialog's control to the CurrentArray object present at this moment and wires
        /// its face-pick button to Uc_SelectFaceDynamic.
        /// </summary>
        protected void SetupUI()
        {
            UCAddArray uc = new UCAddArray();
            uc.DataContext = CurrentArray;
            uc.SelectFaceDynamic += Uc_SelectFaceDynamic;
            MainUserControl = uc;
        }

        /// <summary>
        /// StartUserInteraction hands focus from the modal dialog to the drawing so the user can
        /// pick a face; disposing it returns to the dialog.
        /// </summary>
        private void Uc_SelectFaceDynamic(object sender, System.Windows.RoutedEventArgs e)
        {
            using (Ed.StartUserInteraction(this.FormsDlgHost))
            {
                CreatePanelsDynamic(Ed);
            }
        }

        /// <summary>
        /// Reruns the Excute pipeline from inside the open dialog, holding a document lock over the
        /// pick, the jig and the model update. It writes into the same CurrentArray, so a newly
        /// accepted placement is set on the array the dialog already shows; the dialog is neither
        /// rebuilt nor reopened.
        /// </summary>
        private void CreatePanelsDynamic(Editor ed)
        {
            using (Doc.LockDocument())
            {
                IEnumerable<IEnumerable<Point3d>> points = Enumerable.Empty<IEnumerable<Point3d>>();


                var supportPlane = SelectSubEntity(out points);

                if (supportPlane != null)
                {
                    EGJDCreatePanelArray pgData = new EGJDCreatePanelArray();
                    pgData.SolarPlane = EGSolarGeometryHelper.GetSolarPlane(supportPlane, CurrentArray);
                    pgData.PanelArray = CurrentArray;
                    pgData.BoundingPointsLst = points;
                    pgData.SupportPlane = supportPlane;
                    pgData.PanelPlacementPlane = EGSolarGeometryHelper.GetPanelPlacementPlane(pgData);

                    ERXDrawJig jigCreateArray = new ERXDrawJig();


                    EGJigStepCreateArrayTest jigStepCreateArray = new EGJigStepCreateArrayTest(pgData);


                    jigCreateArray.AddStep(jigStepCreateArray);
                    jigCreateArray.Initialize();

                    PromptStatus jigRV = jigCreateArray.Run(ed);
                    if (jigRV == PromptStatus.OK)
                    {
                        if (pgData.PanelInstCadData != null)
                        {
                            if (pgData.PanelInstCadData.Any())
                                CreateArrayModel(pgData);
                            else
                                EGLogger.Instance().UserLog.Error("Panel Dimensions are not suitable for selected surface.");
                        }
                        else
                            EGLogger.Instance().UserLog.Error("null pgData.PanelInstCadData");
                    }
                }
                else
                {
                    EGLogger.Instance().UserLog.Error("Invalid supportplane !");
                    // Unlike in Excute, the dialog is open here, so an unusable pick closes it.
                    Close();
                }
            }
        }

        /// <summary>
        /// Joins all point lists, in order, into one closed 3D polyline in model space. Two rings
        /// of 4 points give one polyline of 8 vertices, whose closing segment runs from the last
        /// point of the second ring back to the first point of the first.
        /// </summary>
        private static void CreatePolylineEntity(IEnumerable<IEnumerable<Point3d>> points)
        {
            var linepoints = new List<Point3d>();
            foreach (var p in points)
            {
                linepoints.AddRange(p);
            }

            var db = Application.DocumentManager.MdiActiveDocument.Database;
            using (var trx = db.TransactionManager.StartTransaction())
            {
                Point3dCollection points1 = new Point3dCollection(linepoints.ToArray());
                Polyline3d pline = new Polyline3d(Poly3dType.SimplePoly, points1, true);

                BlockTable bt = trx.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
                var btr = trx.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;
                btr.AppendEntity(pline);
                trx.AddNewlyCreatedDBObject(pline, true);
                // Commit is needed; disposing the transaction without it would undo the appended
                // polyline.
                trx.Commit();
            }
        }

        /// <summary>
        /// Same as the overload above for a single point list; the closed flag adds the segment
        /// from the last point back to the first.
        /// </summary>
        private static void CreatePolylineEntity(IEnumerable<Point3d> points)
        {
            var db = Application.DocumentManager.MdiActiveDocument.Database;
            using (var trx = db.TransactionManager.StartTransaction())
            {
                Point3dCollection points1 = new Point3dCollection(points.ToArray());
                Polyline3d pline = new Polyline3d(Poly3dType.SimplePoly, points1, true);

                BlockTable bt = trx.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
                var btr = trx.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;
                btr.AppendEntity(pline);
                trx.AddNewlyCreatedDBObject(pline, true);
                trx.Commit();
            }
        }

        /// <summary>
        /// Accepts only closed, planar polylines made of straight segments, and for those fills
        /// coordinates and returns their support plane. Otherwise it logs the first failed check,
        /// tested in the order closed, planar, straight, and returns null with coordinates left as
        /// passed in.
        /// </summary>
        private static Teigha.Geometry.Plane GetSupportPlaneAndCoordinatesPolyline(ref IEnumerable<IEnumerable<Point3d>> coordinates, Polyline pl)
        {
            if (pl.IsClosed())
            {
                if (pl.IsPlanar)
                {
                    if (pl.IsOnlyLines)
                    {
                        coordinates = EGSolarGeometryHelper.GetCoordsFor2DPolylineTest(pl);
                        return EGSolarGeometryHelper.GetSupportPlanePolyline2D(pl);
                    }
                    EGLogger.Instance().UserLog.Info("Polyline includes a curve !");
                    return null;
                }
                EGLogger.Instance().UserLog.Info("Polyline is not planar !");
                return null;
            }
            EGLogger.Instance().UserLog.Info("Polyline is not a closed Polyline !");
            return null;
        }

        /// <summary>
        /// True only when the picked subentity is a Region whose normal has a positive Z, for
        /// example (0, 0, 1) or (0.6, 0, 0.8). A wall with (1, 0, 0), a downward face or any
        /// non-Region subentity gives false. The owning entity is the first id in the path, and the
        /// transaction is never committed, so nothing opened here changes the drawing.
        /// </summary>
        private bool IsSelectedFaceCoplanarToZAxis(FullSubentityPath subEntityPath)
        {
            bool isCoplanarToZ = false;
            using (var trx = Db.TransactionManager.StartTransaction())
            {
                ObjectId[] ids = subEntityPath.GetObjectIds();

                Teigha.DatabaseServices.Entity de =
                    trx.GetObject(ids[0], OpenMode.ForWrite) as
                    Teigha.DatabaseServices.Entity;

                // GetSubentity builds a separate entity, which the using block disposes.
                using (Teigha.DatabaseServices.Entity ent = de.GetSubentity(subEntityPath))
                {
                    if (ent is Region reg)
                    {
                        if (reg.Normal.Z > 0)
                        {
                            isCoplanarToZ = true;
                        }
                    }
                }
            }

            return isCoplanarToZ;
        }

        private void CreateArrayModel(EGJDCreatePanelArray pgData)
        {
            // Each CAD placement becomes an EGSPanelInstance in MathNet types, with the width and
            // height directions normalized, so (2, 0, 0) becomes (1, 0, 0).
            var allInsts = pgData.PanelInstCadData.Select(x => new EGSPanelInstance(x.PanelSpec.Id, new Point3D(x.PanelLoc.X, x.PanelLoc.Y, x.PanelLoc.Z), new Vector3D(x.UnitWidthDir.X, x.UnitWidthDir.Y, x.UnitWidthDir.Z).Normalize(), new Vector3D(x.UnitHeightDir.X, x.UnitHeightDir.Y, x.UnitHeightDir.Z).Normalize()));
            CurrentArray.SetPanelInstances(allInsts);

            // Draws the array from the instances just set on it.
            EGSolarBcadHelper.CreateUpdateArrayModel(CurrentArray);
        }

        /// <summary>
        /// Registers CurrentArray with the solar document as a new array; EGCmdEditArray overrides
        /// this to replace the picked array instead.
        /// </summary>
        protected virtual void InsertArrayIntoDocument()
        {
            EGSolarApp.Instance().TheDocument.AddPanelArray(CurrentArray);
        }

        /// <summary>
        /// AddArray returns true on error, so the dialog stays open when the array could not be
        /// added. On success the inserted array is swapped for a fresh one with the same spec ID,
        /// so any later WindowClosing sees only the fresh array and not the one just saved.
        /// </summary>
        protected override void OKClicked(object sender, System.Windows.RoutedEventArgs e)
        {
            if (AddArray() == false)
            {
                EGID specId = CurrentArray.PanelSpecId;
                CurrentArray = new EGSPanelsArray();
                CurrentArray.SetPanelSpecID(specId);

                Close();
            }
        }

        protected override void CancelClicked(object sender, System.Windows.RoutedEventArgs e)
        {
            // Nulling the array lets WindowClosing skip its save prompt.
            EGSolarBcadHelper.DeleteArray(CurrentArray);
            CurrentArray = null;
        }

        /// <summary>
        /// With panels placed, asks whether to keep them: Yes goes through AddArray, No removes the
        /// drawing. In both cases CurrentArray is then dropped, and the pending CAD interaction is
        /// cancelled whether or not there were panels.
        /// </summary>
        protected override void WindowClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (CurrentArray != null && CurrentArray.PanelCount > 0)
            {
                if (EGSolarApp.Instance().UserResponse.GetYesNoConfirmation("Do you want to save Array?", "EGSolar") == UserResponseResult.YES)
                {
                    AddArray();
                }
                else
                {
                    EGSolarBcadHelper.DeleteArray(CurrentArray);
                }
                CurrentArray = null;
            }
            ERXBcadHelper.CancelLastBricsCADInteraction();
        }

        /// <summary>
        /// Returns true when an error was logged and false otherwise, including when CurrentArray
        /// is null. An array with instances and an Id has its drawing removed, is registered
        /// through InsertArrayIntoDocument, and is then drawn again.
        /// </summary>
        private bool AddArray()
        {

            bool retVal = false;
            if (CurrentArray != null)
            {
                if (CurrentArray.AllInstances.Any())
                {
                    if (CurrentArray.Id != null)
                    {
                        EGSolarBcadHelper.DeleteArray(CurrentArray);
                        InsertArrayIntoDocument();
                        EGSolarBcadHelper.CreateUpdateArrayModel(CurrentArray);
                    }
                    else
                    {
                        retVal = true;
                        EGLogger.Instance().UserLog.Error("Select Face for Edit array.");
                    }
                }
                else
                {
                    retVal = true;
                    EGLogger.Instance().UserLog.Error("Array Does not have Panel Instances. First Create array panels.");
                }
            }

            return retVal;
        }
    }
}
