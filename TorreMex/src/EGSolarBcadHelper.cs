/*
 * Static helpers that turn panel arrays into CAD blocks and back. Each array becomes a named block
 * holding one inserted block per panel instance, and each panel spec size gets a shared block
 * containing a solid. The array block is then inserted into model space and tagged through xdata
 * with the array's invariant name, which SelectSingleArray uses to find the array again from a
 * picked entity. The helpers also erase array blocks, clear blocks whose names carry the trial
 * marker, and write points, vectors and planes to the log.
 */
using ERXBase;
using EGSolar;
using Bricscad.ApplicationServices;
using Bricscad.EditorInput;
using Teigha.DatabaseServices;
using Teigha.Geometry;
using System.Collections.Generic;
using EGBase;
using System;

namespace TorreMex
{
    public static class EGSolarBcadHelper
    {
        /// <summary>
        /// Returns null when the pick is not OK, the pick lies in no container, the container
        /// carries no invariant name, or the named object is not a panel array.
        /// </summary>
        public static EGSPanelsArray SelectSingleArray()
        {
            EGSPanelsArray arr = null;
            PromptNestedEntityResult res = Application.DocumentManager.MdiActiveDocument.Editor.GetNestedEntity("Select Array");
            if (res.Status == PromptStatus.OK)
            {
                var ids = res.GetContainers();
                if (ids.Length > 0)
                {
                    // The name is read from the xdata of the last container id.
                    string invName = ERXBcadHelper.GetInvarientNameFromObjId(ids[ids.Length - 1]);
                    if (!string.IsNullOrEmpty(invName))
                    {
                         arr = EGSolarApp.Instance().TheDocument.GetObjectFromInvariantName(invName) as EGSPanelsArray;
                    }
                }
            }
            return arr;
        }

        /// <summary>
        /// Rebuilds the array model. Any block definition with the array's name is erased before
        /// GetArrayBlock, which reuses a block only when the name still resolves. The block is then
        /// inserted at the array's 3D location, tagged with the name and registered in the bridge's
        /// id-to-name collection.
        /// </summary>
        public static void CreateUpdateArrayModel(EGSPanelsArray arr)
        {
                var id = ERXBcadHelper.GetBlockByName(arr.InvariantName);
                if (!id.IsNull)
                {
                    ERXBcadHelper.EraseEntity(id);
                }

                id = GetArrayBlock(arr);
                // A pure translation that keeps the panels' orientation; for example, location
                // (5,2,0) shifts every panel by 5 in X and 2 in Y.
                Matrix3d mat = Matrix3d.Displacement(arr.Location3D.ToBcadPoint3d().GetAsVector());
                var tid = ERXBcadHelper.InsertBlockInModelSpace(id, mat);
                ERXXDataHelper.SetXData(tid, ERXXDataHelper.EGInvariantName, arr.InvariantName);
                EGBCadBridge.AllObjIDNameCollection.Add(tid, arr.InvariantName);
        }

       

        /// <summary>
        /// Reuses an existing block of that name instead of building a new one.
        /// </summary>
        private static ObjectId GetArrayBlock(EGSPanelsArray arr)
        {
            ObjectId id = ERXBcadHelper.GetBlockByName(arr.InvariantName);
            if (id.IsNull)
            {
                id= CreateArrayBlockActual(arr);
            }
            return id;
        }

        private static ObjectId CreateArrayBlockActual(EGSPanelsArray arr)
        {
            ObjectId id = ERXBcadHelper.CreateEmptyBlock(arr.InvariantName);

            foreach (EGSPanelInstance pInst in arr.AllInstances)
            {
                EGSPanelSpec pSpec = EGSolarApp.Instance().TheDocument.CurrentPanelLibrary.GetPanelSpec(pInst.PanelSpecId);
                ObjectId panelId = GetPanelSpecBlock(pSpec);
                // Maps the origin onto the instance location and world X, Y and Z onto the width,
                // height and normal directions, so the spec block's X runs along the panel width
                // and its Z along the panel normal.
                Matrix3d mat = Matrix3d.AlignCoordinateSystem(
                                                    Point3d.Origin, Vector3d.XAxis, Vector3d.YAxis,Vector3d.ZAxis,
                                                    pInst.Location3D.ToBcadPoint3d(), 
                                                    pInst.UnitWidthDir.ToBcadVector3d(),
                                                    pInst.UnitHeightDir.ToBcadVector3d(),
                                                    pInst.UnitNormalDir.ToBcadVector3d()
                                                    );
                ERXBcadHelper.InsertBlock(id, panelId, mat);
            }
            ERXXDataHelper.SetXData(id, ERXXDataHelper.EGInvariantName, arr.InvariantName);
            return id;
        }

        /// <summary>
        /// Spec blocks are shared: all instances whose spec yields the same block name reuse one
        /// definition, which is created the first time it is needed.
        /// </summary>
        private static ObjectId GetPanelSpecBlock(EGSPanelSpec pSpec)
        {
            ObjectId id = ERXBcadHelper.GetBlockByName(GetPanelSpecCADBlockName(pSpec));
            if (id.IsNull)
            {
                id = CreateSpecBlockActual(pSpec);
            }
            return id;
        }

        private static string GetPanelSpecCADBlockName(EGSPanelSpec pSpec)
        {
            // Combines the invariant name with width, height and thickness; for example, name A
            // with 1.7, 1 and 0.04 gives A_1.7_1_0.04. Different sizes therefore get separate
            // blocks, and the numbers follow the current culture's format.
            return (pSpec.InvariantName + "_" + pSpec.Width.ToString() + "_" + pSpec.Height.ToString()+ "_" + pSpec.Thickness.ToString());
        }

        private static ObjectId CreateSpecBlockActual(EGSPanelSpec pSpec)
        {
            ObjectId id = ERXBcadHelper.CreateEmptyBlock(GetPanelSpecCADBlockName(pSpec));
            Solid3d brxSolid = new Solid3d();
            // The solid is filled from the spec's dimensions and then appended to the new block,
            // which is tagged with the spec's invariant name.
            ERXBcadHelper.CreateSolidBlock(pSpec.Width, pSpec.Height, pSpec.Thickness, brxSolid);
            ERXBcadHelper.AppendSolidEntity(brxSolid,id);
            ERXXDataHelper.SetXData(id, ERXXDataHelper.EGInvariantName, pSpec.InvariantName);
            return id;
        }

        /// <summary>
        /// Erases the array's block definition by name and does nothing when no block has that
        /// name.
        /// </summary>
        public static void DeleteArray(EGSPanelsArray arr)
        {
            var id = ERXBcadHelper.GetBlockByName(arr.InvariantName);
            if (!id.IsNull)
            {
                ERXBcadHelper.EraseEntity(id);
            }
        }
        /// <summary>
        /// Under a document lock and a single transaction, walks every block table record and
        /// erases the ones that are tagged as product entities and whose name contains the trial
        /// marker. The transaction is committed after the walk.
        /// </summary>
        public static void EraseAllUnwantedTrialNameBlock()
        {
            string trialMarker = EGSolarApp.Instance().m_strTrialMarker;
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            using (Bricscad.ApplicationServices.DocumentLock docLock = doc.LockDocument())
            {
                using (Transaction trans = doc.TransactionManager.StartTransaction())
                {
                    foreach (ObjectId objId in trans.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable)
                    {
                        if (ObjectId.Null != objId)
                        {
                            BlockTableRecord block = trans.GetObject(objId, OpenMode.ForWrite) as BlockTableRecord;
                            if (ERXXDataHelper.IsValidEGEntity(objId))
                            {
                                block.UpgradeOpen();
                                if (block.Name.Contains(trialMarker))
                                {
                                    ERXBcadHelper.EraseEntity(objId);
                                }
                            }
                        }
                    }
                    trans.Commit();
                }
            }
        }

        /// <summary>
        /// Brackets the point dump with Start and End lines that carry msg, so groups can be told
        /// apart in the log.
        /// </summary>
        public static void LogPoints(IEnumerable<Point3d> points, string msg)
        {
            EGLogger.Instance().Log.Info("Start " + msg);
            foreach (var pnt in points)
            {
                EGLogger.Instance().Log.Info(string.Format("Point3d: {0},{1},{2}" , pnt.X, pnt.Y, pnt.Z));
            }
            EGLogger.Instance().Log.Info("End " + msg);
        }
        public static void LogPoints(IEnumerable<Point2d> points, string msg)
        {
            EGLogger.Instance().Log.Info("Start " + msg);
            foreach (var pnt in points)
            {
                EGLogger.Instance().Log.Info(string.Format("Point2d: {0},{1}", pnt.X, pnt.Y));
            }
            EGLogger.Instance().Log.Info("End " + msg);
        }
        public static void LogVector(Vector3d vec, string msg)
        {
            EGLogger.Instance().Log.Info(string.Format("{0}: Vector3d: {1},{2},{3}", msg, vec.X, vec.Y, vec.Z));
        }

        /// <summary>
        /// Only the plane's normal is logged, not its origin.
        /// </summary>
        public static void LogPlane(Plane pl, string msg)
        {
            EGLogger.Instance().Log.Info(string.Format("{0}: Plane: {1}", msg, pl.Normal.ToString()));
        }
    }

}
