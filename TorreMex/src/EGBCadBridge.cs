/*
 * Connects BricsCAD drawing events to the solar model. When a solar drawing is read, a static map
 * from ObjectId to instance name is built from the XData on model-space block references; it is
 * cleared when the drawing is left. When ERASE starts, an erase handler is created and kept until
 * the command ends or is cancelled. Each erased object's instance name is looked up in the map and
 * passed to that handler. The start of a database save triggers the project save.
 */
using System;
using System.Collections.Generic;
using Teigha.DatabaseServices;
using EGBase;
using EGSolar;
using ERXBase;
using Bricscad.ApplicationServices;
using Bricscad.EditorInput;
using TD = Teigha.DatabaseServices;

namespace TorreMex
{
    public class EGBCadBridge 
    {
        /// <summary>
        /// Handler for the command in progress. It is null when the running command has none and is
        /// reset after every end or cancel.
        /// </summary>
        private EGCmdHandler m_CmdHandler;

        /// <summary>
        /// Static, so all bridge instances share this map; it holds only block references whose
        /// XData instance name is non-empty.
        /// </summary>
        public static Dictionary<ObjectId, string> AllObjIDNameCollection = new Dictionary<ObjectId, string>();
        public void Initialize()
        {
            CheckCurrentDwgIsSolar_ReadData();
        }
        private void CheckCurrentDwgIsSolar_ReadData()
        {
            Document acDoc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            // With no drawing open there is nothing to read; BecameCurrent reads the first one.
            if (acDoc == null)
                return;
            // The lock is held while the solar document is created, read from the drawing, and the
            // map is filled.
            using (acDoc.LockDocument())
            {
                EGBcadClientDocHandler ehBcadDocHandler = new EGBcadClientDocHandler("dwg");
                if (ehBcadDocHandler.IsValidEGSolarDocument())
                {
                    EGSolarApp.Instance().CreateNewDocument();
                     
                    EGSolarBCadDocReader reader = new EGSolarBCadDocReader(acDoc);
                    reader.Read();

                    GetExitingObjIDInstIDDic();
                }
            }
        }
        /// <summary>
        /// Hooks nothing when acDoc is null; callers pair each attach with a detach for the same
        /// drawing.
        /// </summary>
        public void AttachDocHandlers(Document acDoc)
        {
            if (acDoc != null)
            {
                acDoc.CommandWillStart += new CommandEventHandler(AcDoc_CommandWillStart);
                acDoc.CommandCancelled += new CommandEventHandler(acDoc_CommandCancelled);
                acDoc.CommandEnded += new CommandEventHandler(acDoc_CommandEnded);
            }
        }
        public void DetachDocHandlers(Document acDoc)
        {
            if (acDoc != null)
            {
                acDoc.CommandWillStart -= new CommandEventHandler(AcDoc_CommandWillStart);
                acDoc.CommandCancelled -= new CommandEventHandler(acDoc_CommandCancelled);
                acDoc.CommandEnded -= new CommandEventHandler(acDoc_CommandEnded);
            }
        }
        private void AcDoc_CommandWillStart(object sender, CommandEventArgs e)
        {
            // Create Command Handler object and store it as member
            try
            {
                // For example, "erase" and "ERASE" both produce an erase handler, while any other
                // command name produces null.
                m_CmdHandler = GetCmdHandler(e.GlobalCommandName, EGSolarApp.Instance().TheDocument);

                if (m_CmdHandler != null)
                {
                    m_CmdHandler.CommandWillStart();
                }
            }
            catch (System.Exception exp)
            {
                // Any exception is logged at Info level and the command goes on.
                EGLogger.Instance().Log.Info(exp);
            }
        }

        public void acDoc_CommandCancelled(object sender, CommandEventArgs e)
        {
            if (m_CmdHandler != null)
            {
                m_CmdHandler.CommandCancelled();
            }
            // Cleared so that an erase event after this command is not sent to a handler from an
            // earlier command.
            m_CmdHandler = null;
        }
        public void acDoc_CommandEnded(object sender, CommandEventArgs e)
        {
            if(m_CmdHandler != null)
            {
                m_CmdHandler.CommandEnded();
            }
            m_CmdHandler = null;
        }
        private EGCmdHandler GetCmdHandler(string p, EGSolarDocument doc)
        {
            EGCmdHandler ret_val;
            // Case-insensitive comparison; ERASE is the only command that gets a handler.
            if( string.Compare(p, "ERASE", true) == 0)
            {
                ret_val= new EGCmdHandler_Erase(doc);
            }
            else
            {
                ret_val = null;
            }
            return ret_val;
        }

        /// <summary>
        /// Hooks four database events; of these, only ObjectErased and BeginSave have bodies.
        /// </summary>
        public void AttachDBHandlers(Document acDoc)
        {
            if (acDoc != null)
            {
                acDoc.Database.BeginDeepClone += new IdMappingEventHandler(Database_BeginDeepClone);
                acDoc.Database.ObjectAppended += new ObjectEventHandler(Database_ObjectAppended);
                acDoc.Database.ObjectErased += new ObjectErasedEventHandler(Database_ObjectErased);
                acDoc.Database.BeginSave += new DatabaseIOEventHandler(Database_BeginSave);
            }
        }
        public void DetachDBHandlers(Document acDoc)
        {
            if (acDoc != null)
            {
                acDoc.Database.BeginDeepClone -= new IdMappingEventHandler(Database_BeginDeepClone);
                acDoc.Database.ObjectAppended -= new ObjectEventHandler(Database_ObjectAppended);
                acDoc.Database.ObjectErased -= new ObjectErasedEventHandler(Database_ObjectErased);
                acDoc.Database.BeginSave -= new DatabaseIOEventHandler(Database_BeginSave);
            }
        }
        public void Database_BeginDeepClone(object sender, IdMappingEventArgs e)
        {
        }

        public void Database_ObjectAppended(object sender, ObjectEventArgs e)
        {
        }
        public void Database_ObjectErased(object sender, ObjectErasedEventArgs e)
        {
            string instname = ""; 
            // If the object is not in the map, TryGetValue sets instname to null, so the handler
            // receives null rather than the empty string.
            AllObjIDNameCollection.TryGetValue(e.DBObject.ObjectId, out instname);

            if (m_CmdHandler != null)
            {
                m_CmdHandler.Database_ObjectErased(instname, e);
            }
        }

        
        private void Database_BeginSave(object sender, DatabaseIOEventArgs e)
        {
            // Each save of the drawing first writes the project data into it.
            TorreMex.Commands.EGSaveProjectApp();
        }
        /// <summary>
        /// Walks model space in a read-only transaction and records each block reference whose
        /// XData instance name is non-empty; all other entities are skipped.
        /// </summary>
        public void GetExitingObjIDInstIDDic()
        {
            try
            {
                Database acCurDb = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Database;
                using (Transaction acTrans = acCurDb.TransactionManager.StartTransaction())
                {
                    TD.BlockTable blkTbl = acTrans.GetObject(acCurDb.BlockTableId,
                        TD.OpenMode.ForRead) as TD.BlockTable;
                    TD.BlockTableRecord blkTblRec = acTrans.GetObject(blkTbl[TD.BlockTableRecord.ModelSpace],
                        TD.OpenMode.ForRead) as TD.BlockTableRecord;

                    foreach (ObjectId objId in blkTblRec)
                    {
                        BlockReference obj = acTrans.GetObject(objId, TD.OpenMode.ForRead) as TD.BlockReference;
                        if (null != obj)
                        {
                            string InstID = ERXXDataHelper.GetXData(obj, ERXXDataHelper.EGInvariantName);
                            if (!String.IsNullOrEmpty(InstID))
                            {
                                // Add throws if the key is already present, so the map must be
                                // cleared before it is refilled for the same drawing. That
                                // exception is not the Teigha type caught below.
                                AllObjIDNameCollection.Add(obj.Id, InstID);
                            }
                        }
                    }
                }
            }
            catch (Teigha.Runtime.Exception ee)
            {
                EGLogger.Instance().Log.Info("GetExitingObjIDInstIDDic Error:" + ee.ToString());
            }
        }

        public void ClearExitingObjIDInstIDDic()
        {
            AllObjIDNameCollection.Clear();
        }

        /// <summary>
        /// Returns the drawing's INSUNITS value as its enum name, or null after logging when it
        /// cannot be read, for example when no drawing is open.
        /// </summary>
        public static string GetCurrentDwgDimensionUnit()
        {
            string ret = null;
            try
            {
                ret = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Database.Insunits.ToString();
            }
            catch (System.Exception ex )
            {
                EGLogger.Instance().Log.Info("GetCurrentDwgDimensionUnit Error:" + ex.ToString());
            }
            return ret;
        }
    }
}
