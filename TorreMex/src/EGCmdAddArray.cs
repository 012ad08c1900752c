/*
 * Runs the Add Array command: a modal dialog is bound to a new panel array, and from it the user
 * picks a roof face in the drawing. The face gives a support plane and bounding points, which
 * together with the array set up a jig that previews panel placement. If the jig ends with OK and
 * placed panels, they become array instances and the CAD model is drawn. OK then adds the array to
 * the solar document, and Cancel deletes its model. Closing the window asks whether to keep an
 * array that has panels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime;
using System.Windows;

using Teigha.DatabaseServices;
using Bricscad.ApplicationServices;
using EGBase;
using EGSolarUI;
using ERXBase;
using Teigha.Runtime;


using System.ComponentModel;

using EGSolar;

namespace TorreMex
{
    public partial class EGCmdAddArray : EGCmdFormsDlgModal
    {
        /// <summary>
        /// Set by SelectSubEntity to the picked roof face.
        /// </summary>
        FullSubentityPath SubentityPath = FullSubentityPath.Null;
        public EGCmdAddArray()
            :base()
        {
            // Each command run starts with an empty array; OK replaces it with a new one that
            // keeps the panel spec.
            CurrentArray = new EGSPanelsArray();
        }

        protected override string Title => "Add Array";

        public EGSPanelsArray CurrentArray { get; protected set; }
        /// <summary>
        /// Doc, Ed and Db are set in Excute and read later by the face-picking and face-test code,
        /// so that code must run after Excute.
        /// </summary>
        private Document Doc
        {
            get;
            set;
        }
        private Bricscad.EditorInput.Editor Ed
        {
            get;
            set;
        }
        private Database Db
        {
            get;
            set;
        }

        protected override void Excute()
        {
            Doc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            Ed = Doc.Editor;
            Db = Doc.Database;
            
            // The control is built before base.Excute, which shows it as MainUserControl.
            SetupUI();
            base.Excute();
        }

        protected void SetupUI()
        {
            // DataContext Array fields.
            UCAddArray uc = new UCAddArray();
            uc.DataContext = CurrentArray;
            // Raised by the control when the user asks to pick a face.
            uc.SelectFaceDynamic += Uc_SelectFaceDynamic;
            MainUserControl = uc;
        }

        private void Uc_SelectFaceDynamic(object sender, RoutedEventArgs e)
        {
            // StartUserInteraction gives control to the drawing editor while the modal dialog is
            // open; disposing its result returns control to the dialog.
            using (Ed.StartUserInteraction(FormsDlgHost))
            {
                CreatePanelsDynamic(Ed);
            }
        }

        private void CreatePanelsDynamic(Bricscad.EditorInput.Editor ed)
        {  
            using (Doc.LockDocument())
            {
                IEnumerable<Teigha.Geometry.Point3d> coordinates = Enumerable.Empty<Teigha.Geometry.Point3d>();
                // A null plane means no usable face was picked.
                Teigha.Geometry.Plane supportPlane = SelectSubEntity(out coordinates);
                if (supportPlane != null)
                {
                    EGJDCreatePanelArray pgData = new EGJDCreatePanelArray();
                    // The solar plane depends on the array's settings as well as on the picked
                    // face.
                    pgData.SolarPlane = EGSolarGeometryHelper.GetSolarPlane(supportPlane, CurrentArray);
                    pgData.PanelArray = CurrentArray;
                    pgData.BoundingPoints = coordinates;
                    pgData.SupportPlane = supportPlane;
                    // Computed last because it reads the pgData fields set just above.
                    pgData.PanelPlacementPlane = EGSolarGeometryHelper.GetPanelPlacementPlane(pgData);
                    ERXDrawJig jig = new ERXDrawJig(); 
                    EGJigStepCreateArray step = new EGJigStepCreateArray(pgData);
                    jig.AddStep(step);
                    jig.Initialize();
                    // CreateArrayModel runs only when the jig ends with OK.
                    if (jig.Run(ed) == Bricscad.EditorInput.PromptStatus.OK)
                    {
                        // A null list and an empty list are reported separately; an empty list
                        // means no panel fitted the face.
                        if (pgData.PanelInstCadData != null)
                        {
                            if (pgData.PanelInstCadData.Any())
                            {
                                CreateArrayModel(pgData);
                            }
                            else
                            {
                                EGLogger.Instance().UserLog.Error("Panel Dimensions are not suitable for selected surface.");
                            }
                        }
                        else
                        {
                            EGLogger.Instance().UserLog.Error("null pgData.PanelInstCadData");
                        }
                    }
                }
                else
                {
                    EGLogger.Instance().UserLog.Error("Invalid supportplane !");
                    // After an unusable face, the dialog is closed.
                    Close();
                }
            }
        }
       

        /// <summary>
        /// Adds a closed simple 3D polyline through the given points to model space and commits it.
        /// </summary>
        private static void CreatePolylineEntity(IEnumerable<Teigha.Geometry.Point3d> points)
        {
            Database acCurDB = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Database;
            using (Transaction acTrans = acCurDB.TransactionManager.StartTransaction())
            {
                Teigha.Geometry.Point3dCollection pts = 
                    new Teigha.Geometry.Point3dCollection(points.ToArray());
                Polyline3d polyLine = new Polyline3d(Poly3dType.SimplePoly,
                                                 pts,
                                                 true);
                BlockTable acBlkTbl = acTrans.GetObject(acCurDB.BlockTableId,
                                OpenMode.ForRead) as BlockTable;
                BlockTableRecord acBlkTblRec = acTrans.GetObject(acBlkTbl[BlockTableRecord.ModelSpace],
                                                OpenMode.ForWrite) as BlockTableRecord;
                acBlkTblRec.AppendEntity(polyLine);
                acTrans.AddNewlyCreatedDBObject(polyLine, true);
                acTrans.Commit();
            }
        }
        /// <summary>
        /// Returns a support plane only for a closed, planar polyline made of straight segments.
        /// Otherwise it logs the reason and returns null, leaving coordinates unchanged.
        /// </summary>
        private static Teigha.Geometry.Plane GetSupportPlaneAndCoordinatesPolyline(
            ref IEnumerable<Teigha.Geometry.Point3d> coordinates,
                Polyline pl)
        {
            Teigha.Geometry.Plane ret_val;
            if (pl.IsClosed())
            {
                if (pl.IsPlanar)
                {
                    if (pl.IsOnlyLines)
                    {
                        coordinates = EGSolarGeometryHelper.GetCoordsFor2DPolyline(pl);
                        ret_val = EGSolarGeometryHelper.GetSupportPlanePolyline2D(pl);
                    }
                    else
                    {
                        EGLogger.Instance().UserLog.Info("Polyline includes a curve !");
                        ret_val = null;
                    }
                }
                else
                {
                    EGLogger.Instance().UserLog.Info("Polyline is not planar !");
                    ret_val = null;
                }
            }
            else
            {
                EGLogger.Instance().UserLog.Info("Polyline is not a closed Polyline !");
                ret_val = null;
            }
            return ret_val;
        }

        /// <summary>
        /// True only for a region face whose normal has a positive Z. For example, normal (0,0,1)
        /// gives true, while a vertical face (1,0,0), a downward face, or a non-region subentity
        /// gives false.
        /// </summary>
        private bool IsSelectedFaceCoplanarToZAxis(FullSubentityPath subEntityPath)
        {
            bool ret_val = false;
            using (Transaction acTrans = Db.TransactionManager.StartTransaction())
            {
                ObjectId[] ids = subEntityPath.GetObjectIds();
                // The first id in the path is the entity that owns the face.
                Entity acEntity = acTrans.GetObject(ids[0], OpenMode.ForWrite) as Entity;

                using (Entity sub = acEntity.GetSubentity(subEntityPath))
                {
                    Region region = sub as Region;
                    if (region != null)
                    {
                        if (region.Normal.Z > 0.0d)
                        {
                            ret_val = true;
                        }
                    }
                }
            }
            return ret_val;
        }

        /// <summary>
        /// Turns each placed panel into an array instance with its spec id, location, and unit
        /// width and height directions; for example, a width direction of (3,4,0) becomes
        /// (0.6,0.8,0).
        /// </summary>
        private void CreateArrayModel(EGJDCreatePanelArray pgData)
        {
            var instances = from x in pgData.PanelInstCadData
                            select new EGSPanelInstance
                                (x.PanelSpec.Id,
                                new MathNet.Spatial.Euclidean.Point3D
                                    (x.PanelLoc.X,
                                    x.PanelLoc.Y,
                                    x.PanelLoc.Z),
                                new MathNet.Spatial.Euclidean.Vector3D
                                    (x.UnitWidthDir.X,
                                    x.UnitWidthDir.Y,
                                    x.UnitWidthDir.Z).Normalize(),
                                new MathNet.Spatial.Euclidean.Vector3D
                                    (x.UnitHeightDir.X,
                                    x.UnitHeightDir.Y,
                                    x.UnitHeightDir.Z).Normalize()
                                    );

            CurrentArray.SetPanelInstances(instances);

            // Draws or updates the CAD model from the instances just set.
            EGSolarBcadHelper.CreateUpdateArrayModel(CurrentArray);
        }

        /// <summary>
        /// Protected virtual, so a derived command can change how the array enters the document.
        /// </summary>
        protected virtual void InsertArrayIntoDocument()
        {
            EGSolarApp.Instance().TheDocument.AddPanelArray(CurrentArray);
        }

        protected override void OKClicked(object sender, RoutedEventArgs e)
        {
            // AddArray returns false after adding the array or when there is none, and true only
            // after logging an error. On false, the dialog closes with a fresh array of the same
            // panel spec; on true, it stays open.
            if (!AddArray())
            {
                // Create new Array, with same specs 
                var specId = CurrentArray.PanelSpecId;
                CurrentArray = new EGSPanelsArray();
                CurrentArray.SetPanelSpecID(specId);
                Close();
            }
            
        }
        protected override void CancelClicked(object sender, RoutedEventArgs e)
        {
            // Setting CurrentArray to null stops WindowClosing from asking to save the array just
            // deleted.
            EGSolarBcadHelper.DeleteArray(CurrentArray);
            CurrentArray = null;
        }

        protected override void WindowClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Only an existing array with panels triggers the prompt; Yes adds it, and No deletes
            // its model.
            if ((CurrentArray != null) && (CurrentArray.PanelCount > 0))
            {
                UserResponseResult res = EGSolarApp.Instance().UserResponse.GetYesNoConfirmation("Do you want to save Array?", "EGSolar");
                if (res == UserResponseResult.YES)
                {
                    AddArray();
                }
                else
                {
                    EGSolarBcadHelper.DeleteArray(CurrentArray);
                }
                CurrentArray = null;
            }
            // Runs on every close to end any editor interaction still pending.
            ERXBcadHelper.CancelLastBricsCADInteraction();
        }
        private bool AddArray()
        {
            bool ret_val = false;
            if (CurrentArray != null)
            {
                if (CurrentArray.AllInstances.Any())
                {
                    // An array without an Id is refused with an error, and the dialog stays open.
                    if (CurrentArray.Id != null)
                    {
                        // The old CAD model is deleted, the array is added to the document, and
                        // then its model is drawn again.
                        EGSolarBcadHelper.DeleteArray(CurrentArray);
                        InsertArrayIntoDocument();
                        EGSolarBcadHelper.CreateUpdateArrayModel(CurrentArray);
                    }
                    else
                    {
                        ret_val = true;
                        EGLogger.Instance().UserLog.Error("Select Face for Edit array.");
                    }
                }
                else
                {
                    ret_val = true;
                    EGLogger.Instance().UserLog.Error("Array Does not have Panel Instances. First Create array panels.");
                }
            }
            return ret_val;
        }
    }

    


    
}
