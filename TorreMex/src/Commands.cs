/*
 * Loads the solar design plug-in into BricsCAD and exposes its commands. Initialize activates and
 * checks the license, adds the loggers, and hooks document-manager events. Through EGBCadBridge it
 * also hooks the active drawing's command and database events, then reads solar data from the
 * current drawing; Terminate undoes these hooks. When a drawing is about to be deactivated, its
 * solar data is written back and its hooks are removed. When a drawing becomes current, its data
 * is read into a new solar document and its hooks are re-attached. Each command method builds a
 * fresh command object and runs it.
 */
using System;
using System.IO;
using Bricscad.ApplicationServices;
using EGBase;
using EGSolar;
using EGSolarUI;
using ERXBase;


namespace TorreMex
{
    /// <summary>
    /// Implements IExtensionApplication, so BricsCAD calls Initialize when the assembly loads and
    /// Terminate when it unloads.
    /// </summary>
    public class Commands : Teigha.Runtime.IExtensionApplication
    {
        // EGBcad Document handler to command handler bridge handler.
        private EGBcadClientDocHandler m_BcadDocHandler = new EGBcadClientDocHandler("dwg");

        /// <summary>
        /// One shared bridge that owns the command and database hooks; the same instance is
        /// attached to each drawing as it becomes current and detached as it is deactivated.
        /// </summary>
        public EGBCadBridge BBridge = new EGBCadBridge();
        /// <summary>
        /// Both appenders are kept as fields so Terminate removes the very instances that
        /// Initialize added.
        /// </summary>
        private ERXBcadLogger m_BcadLogger =  new ERXBase.ERXBcadLogger("BcadLogger");
        private EGMessageBoxAppender m_MessageLogger = new EGMessageBoxAppender();

        public Commands()
        {
            
        }
        public void Initialize()
        {
            (new EGCmdLicActivate()).Run();
            EGCmdLicCheck.IsLicValid();
             
            EGLogger.Instance().AddUserAppender(m_MessageLogger);
            EGLogger.Instance().AddAppender(m_BcadLogger);

            // Document-manager events are hooked here, so later drawing switches are followed even
            // when no drawing is open now.
            AttachBcadDocMgrHandlers();
            // Attach Bcad Document and Database event Handlers
            Document acDoc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            // Both attach methods hook nothing when no drawing is open, that is when acDoc is
            // null.
            BBridge.AttachDocHandlers(acDoc);
            BBridge.AttachDBHandlers(acDoc);

            
            // UserResponse is assigned early because the array commands ask their Yes/No questions
            // through it.
            EGSolarApp.Instance().UserResponse = new EGMessageboxResponse();
            EGSolarApp.Instance().InitializeLibraryManager();
            // If the active drawing holds solar data, this reads it into a new solar document and
            // fills the static ObjectId-to-instance-name map.
            BBridge.Initialize();
            EGSolarApp.Instance().SetPVWattsAPIKeyFromINIFile();
        }

        /// <summary>
        /// Removes hooks in the reverse order of Initialize. Detaching uses new delegate objects,
        /// which C# matches by target and method, so they remove the handlers added earlier.
        /// </summary>
        public void Terminate()
        {
            EGLogger.Instance().RemoveUserAppender(m_MessageLogger);
            EGLogger.Instance().RemoveAppender(m_BcadLogger);
            Document acDoc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;

            BBridge.DetachDBHandlers(acDoc);
            BBridge.DetachDocHandlers(acDoc);
            DetachBcadDocMgrHandlers();
        }

        /// <summary>
        /// This function attaches all handlers to the DocumentManager
        /// </summary>
        private void AttachBcadDocMgrHandlers()
        {
            // Subscribed once per load; DetachBcadDocMgrHandlers must remove the same six handlers
            // with the same delegate types.
            Application.DocumentManager.DocumentActivated += new DocumentCollectionEventHandler(DocumentManager_DocumentActivated);
            Application.DocumentManager.DocumentBecameCurrent += new DocumentCollectionEventHandler(DocumentManager_DocumentBecameCurrent);
            Application.DocumentManager.DocumentCreated += new DocumentCollectionEventHandler(DocumentManager_DocumentCreated);
            Application.DocumentManager.DocumentDestroyed += new DocumentDestroyedEventHandler(DocumentManager_DocumentDestroyed);
            Application.DocumentManager.DocumentToBeDeactivated += new DocumentCollectionEventHandler(DocumentManager_DocumentToBeDeActivated);
            Application.DocumentManager.DocumentToBeDestroyed += new DocumentCollectionEventHandler(DocumentManager_DocumentToBeDestroyed);
        }


        /// <summary>
        /// This function detaches document manager handlers
        /// </summary>
        private void DetachBcadDocMgrHandlers()
        {
            Application.DocumentManager.DocumentActivated -= new DocumentCollectionEventHandler(DocumentManager_DocumentActivated);
            Application.DocumentManager.DocumentBecameCurrent -= new DocumentCollectionEventHandler(DocumentManager_DocumentBecameCurrent);
            Application.DocumentManager.DocumentCreated -= new DocumentCollectionEventHandler(DocumentManager_DocumentCreated);
            Application.DocumentManager.DocumentDestroyed -= new DocumentDestroyedEventHandler(DocumentManager_DocumentDestroyed);
            Application.DocumentManager.DocumentToBeDeactivated -= new DocumentCollectionEventHandler(DocumentManager_DocumentToBeDeActivated);
            Application.DocumentManager.DocumentToBeDestroyed -= new DocumentCollectionEventHandler(DocumentManager_DocumentToBeDestroyed);
        }


        #region DocMgr Event Handlers

        /// <summary>
        /// Writes the project into the drawing before it is destroyed, using the same path as the
        /// EGSaveProject command.
        /// </summary>
        private void DocumentManager_DocumentToBeDestroyed(object sender, DocumentCollectionEventArgs e)
        {
            Commands.EGSaveProjectApp();
        }

        private void DocumentManager_DocumentDestroyed(object sender, DocumentDestroyedEventArgs e)
        {
        }

        private void DocumentManager_DocumentActivated(object sender, DocumentCollectionEventArgs e)
        {
        }


        private void DocumentManager_DocumentCreated(object sender, Bricscad.ApplicationServices.DocumentCollectionEventArgs e)
        {
        }

        /// <summary>
        /// Counterpart of DocumentManager_DocumentBecameCurrent. It saves the project into the
        /// drawing being left and empties the ObjectId map so the next drawing starts fresh. It
        /// also removes that drawing's hooks before the solar document is closed.
        /// </summary>
        private void DocumentManager_DocumentToBeDeActivated(object sender, DocumentCollectionEventArgs e)
        {
            try
            {
                Document acDoc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
                if (acDoc != null)
                {
                    // Only drawings that carry the product-data Xrecord are written; other
                    // drawings get no solar data.
                    if (m_BcadDocHandler.IsValidEGSolarDocument())
                    {
                        EGSolarBCadDocWriter writer = new EGSolarBCadDocWriter(acDoc);
                        writer.Write();
                        BBridge.ClearExitingObjIDInstIDDic();
                    }
                    // In trial mode, the trial-name blocks are erased whether or not the drawing
                    // holds solar data.
                    if (EGSolarApp.Instance().TrialMode)
                    {
                        EGSolarBcadHelper.EraseAllUnwantedTrialNameBlock();
                    }
                    // Detach Bcad Document and Database event Handlers
                    BBridge.DetachDBHandlers(acDoc);
                    BBridge.DetachDocHandlers(acDoc);
                }

                // CloseDocument runs even when no drawing is active.
                EGSolarApp.Instance().CloseDocument();
            }
            catch (Teigha.Runtime.Exception ee)
            {
                // Only Teigha exceptions are caught and logged at Info level; other exception
                // types propagate out of the handler.
                EGLogger.Instance().Log.Info(ee.ToString());
            }
        }

        /// <summary>
        /// Loads the solar data of the drawing that became current. Under a document lock, it
        /// creates a new solar document, fills it with the reader and rebuilds the ObjectId map.
        /// </summary>
        private void DocumentManager_DocumentBecameCurrent(object sender, DocumentCollectionEventArgs e)
        {
            try
            {
                Document acDoc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;

                if (e.Document != null)
                {

                    using (acDoc.LockDocument())
                    {
                        if (m_BcadDocHandler.IsValidEGSolarDocument())
                        {
                            EGSolarApp.Instance().CreateNewDocument();

                            EGSolarBCadDocReader reader = new EGSolarBCadDocReader(acDoc);
                            reader.Read();
                            BBridge.GetExitingObjIDInstIDDic();
                        }
                    }
                    // Detaching first keeps each handler subscribed only once. Removing an absent
                    // handler does nothing, so re-attaching never doubles the events when the same
                    // drawing becomes current again.
                    BBridge.DetachDBHandlers(acDoc);
                    BBridge.DetachDocHandlers(acDoc);
                    BBridge.AttachDocHandlers(acDoc);
                    BBridge.AttachDBHandlers(acDoc);
                }
            }
            catch (Teigha.Runtime.Exception ee)
            {
                EGLogger.Instance().Log.Info(ee.ToString());
            }
        }

        #endregion




        // Solar Array Commands

        [Teigha.Runtime.CommandMethod("EGStartDesign")]
        public static void EGStartDesignApp()
        {
            (new EGCmdStartDesign()).Run();
            
        }

        /// <summary>
        /// CommandMethod registers the string as a BricsCAD command name. Each run creates a new
        /// command object, so no state carries over between runs.
        /// </summary>
        [Teigha.Runtime.CommandMethod("EGAddArray")]
        public static void EGAddArrayApp()
        {
            (new EGCmdAddArray()).Run();
        }

        [Teigha.Runtime.CommandMethod("EGAddArrayWithPolyline")]
        public static void EGAddArrayWithPolylineApp()
        {
            (new EGCmdAddArrayOneShot()).Run();
        }

        [Teigha.Runtime.CommandMethod("EGEditArray")]
        public static void EGEditArrayApp()
        {
            (new EGCmdEditArray()).Run();
        }

        [Teigha.Runtime.CommandMethod("EGArrayInfo")]
        public static void EGArrayInfoApp()
        {
            (new EGArrayInfo()).Run();
        }

        [Teigha.Runtime.CommandMethod("EGAllPanels")]
        public static void EGAllPanelsApp()
        {
            (new EGCmdAllPanels()).Run();
        }

        [Teigha.Runtime.CommandMethod("EGAllArrays")]
        public static void EGAllArraysApp()
        {
            (new EGCmdAllArrays()).Run();
        }
        [Teigha.Runtime.CommandMethod("EGProjectInfo")]
        public static void EGProjectInfoApp()
        {
            (new EGCmdProjectInfo()).Run();
        }


        [Teigha.Runtime.CommandMethod("EGLibraryManager")]
        public static void EGLibraryManager()
        {
            (new EGCmdLibraryManager()).Run();
        }


        // Application Serialization

        [Teigha.Runtime.CommandMethod("EGSerialize")]
        public static void EGSerializeApp()
        {
            (new EGCmdSerialize()).Run();
        }
        [Teigha.Runtime.CommandMethod("EGDeserialize")]
        public static void EGDeserializeApp()
        {
            (new EGCmdDeserialize()).Run();
        }

        /// <summary>
        /// For a solar drawing, recalculates energy and then writes the project into the active
        /// drawing. Besides the command, this runs when a drawing is about to be destroyed and,
        /// through the bridge, when the database begins saving.
        /// </summary>
        [Teigha.Runtime.CommandMethod("EGSaveProject")]
        public static void EGSaveProjectApp()
        {
            // A local handler is created because this method is static and cannot reach
            // m_BcadDocHandler.
            EGBcadClientDocHandler ehBcadDocHandler =
                new EGBcadClientDocHandler("dwg");
            if (ehBcadDocHandler.IsValidEGSolarDocument())
            {
                EGSolarApp.Instance().TheDocument.CalculateEnergyInteractive();
                EGSolarBCadDocWriter writer = new EGSolarBCadDocWriter(Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument);
                writer.Write();
            }

            // Runs whether or not the drawing holds solar data.
            if (EGSolarApp.Instance().TrialMode)
            {
                EGSolarBcadHelper.EraseAllUnwantedTrialNameBlock();
            }
        }

        [Teigha.Runtime.CommandMethod("EGSHelp")]
        public static void EGSHelpApp()
        {
            // The help page is taken from the resources folder; UseShellExecute lets the system
            // open the .html file with its associated program.
            string helpfile = Path.Combine(EGEnvironment.ResourcesPath, "EGSolarHelp.html");
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo()
            {
                FileName = helpfile,
                UseShellExecute = true
            });
        }
        [Teigha.Runtime.CommandMethod("EGAbout")]
        public static void EGAboutApp()
        {
            // Show
            UCEGSolarAbout uc = new UCEGSolarAbout();
            // Shows the about control in a dialog that has a single OK button.
            EGUIHelper.ShowDialogPopup(
                new EGDlgHost("About Solar Engineer", uc, DlgButtonStyle.OK));
            
           
        }


    }

}
