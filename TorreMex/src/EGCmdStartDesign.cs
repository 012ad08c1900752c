/*
 * Runs the modal Start Design dialog for the current solar document and takes snapshots first, so
 * that edits can be rolled back. The constructor makes sure a document exists and stores a memento
 * of its energy analysis. Excute records the drawing's dimension unit, builds the user control and
 * then hands over to the base dialog run. The control's north-picking event lets the user take two
 * points in the drawing and stores a horizontal north direction. OK saves mementos and writes the
 * document into the active drawing, while Cancel and Close either roll back or close the document
 * depending on whether the drawing holds a valid solar document.
 */
using Bricscad.ApplicationServices;
using Bricscad.EditorInput;
using EGBase;
using EGSolar;
using EGSolarUI;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using MathNet.Spatial.Euclidean;
using Teigha.DatabaseServices;
using Teigha.Geometry;

namespace TorreMex
{
    class EGCmdStartDesign : EGCmdFormsDlgModal
    {
        /// <summary>
        /// Holds the energy-analysis memento captured at construction, which Cancel restores.
        /// </summary>
        public EGSEnergyAnalysisCaretaker EnergyAnalysisCareTaker;
        UCStartDesign UCSD;
        public EGCmdStartDesign() : base()
        {
            // Creates a document when none is open, so that the memento and EnergyAnalysis reads
            // below have a document to work on.
            if (EGSolarApp.Instance().TheDocument == null)
            {
                EGSolarApp.Instance().CreateNewDocument();
            }
            EnergyAnalysisCareTaker = new EGSEnergyAnalysisCaretaker();
            // The snapshot is taken before the dialog opens, so it reflects the state from before
            // any edits in this session.
            EnergyAnalysisCareTaker.Memento = EGSolarApp.Instance().TheDocument.EnergyAnalysis.SaveMemento();
            EnergyAnalysis = EGSolarApp.Instance().TheDocument.EnergyAnalysis;
        }
        public EGSEnergyAnalysis EnergyAnalysis { get; private set; }
        protected override void Excute()
        {
            //save dwg dimunit
            SetDwgUnit();
            SetupUI();
            base.Excute();
        }
        void SetupUI()
        {
            UCSD = new UCStartDesign();
            UCSD.SetDocument(EGSolarApp.Instance().TheDocument);
            UCSD.SelectSolarNorth += UC_SelectSolarNorth;
            // Assigned before base.Excute runs, so the dialog hosts this control.
            MainUserControl = UCSD;
        }
        void SetDwgUnit()
        {
            EGSolarApp.Instance().TheDocument.SetDwgUnit(EGBCadBridge.GetCurrentDwgDimensionUnit());
        }
        void UC_SelectSolarNorth(object sender, RoutedEventArgs e)
        {
            Document doc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;
            // StartUserInteraction lets the user pick in the drawing while the modal dialog is
            // hosted, and disposing the scope returns control to the dialog.
            using (ed.StartUserInteraction(FormsDlgHost))
            {
                GetSolarNorth();
            }
        }
        void GetSolarNorth()
        {
            Point3d pt1 = Point3d.Origin;
            Point3d pt2 = Point3d.Origin;

            Document doc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            PromptPointResult getPoint = doc.Editor.GetPoint("Select origin(First point)." + Environment.NewLine);
            if (getPoint.Status == PromptStatus.OK)
            {
                pt1 = getPoint.Value;
                PromptPointResult getPoint2 = doc.Editor.GetPoint("Select positive North direction point(Second point)." + Environment.NewLine);
                if (getPoint2.Status == PromptStatus.OK)
                {
                    pt2 = getPoint2.Value;
                    if (pt1.IsEqualTo(pt2))
                    {
                        EGLogger.Instance().UserLog.Error("Select two different Points to get direction.");
                        return;
                    }
                    double x = pt2.X - pt1.X;
                    double y = pt2.Y - pt1.Y;
                    double z = pt2.Z - pt1.Z;
                    Vector3d northDir = new Vector3d(x, y, z);
                    // A non-zero vector that is not parallel to Z has a horizontal part, which
                    // keeps normx below from being zero.
                    if (northDir.IsParallelTo(Vector3d.ZAxis))
                    {
                        EGLogger.Instance().UserLog.Error("Selected direction is Parallel To Z axis. So invalid direction.");
                        return;
                    }

                    // Only the XY part is kept, scaled to unit length and rounded to two decimals.
                    // For example, picks (0,0,0) and (3,4,7) give normx 5 and direction (0.6, 0.8,
                    // 0).
                    double normx = Math.Sqrt(Math.Pow(x, 2) + Math.Pow(y,2));
                    Vector3D dir = new Vector3D(Math.Round(x/normx,2), Math.Round(y/normx, 2), 0);
                    EGSolar.EGSolarApp.Instance().TheDocument.LocationDetails.SetGeograhicNorth(dir);
                }
            }
        }
        protected override void OKClicked(object sender, RoutedEventArgs e)
        {
            if (UCSD != null)
            {
                // Saves the location details and document state as the new baseline, then the
                // writer stores the document in the active drawing.
                EGSolarApp.Instance().TheDocument.LocationDetails.SaveMemento();               
                EGSolarApp.Instance().TheDocument.SaveMemento();
                EGSolarBCadDocWriter writer = new EGSolarBCadDocWriter(Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument);
                writer.Write();
            }
            Close();
        }
        protected override void CancelClicked(object sender, RoutedEventArgs e)
        {
            if (UCSD != null)
            {
                EGBcadClientDocHandler handler = new EGBcadClientDocHandler("dwg");
                // If the drawing holds a valid solar document or trial mode is on, the document is
                // kept and rolled back to the mementos held by the control's caretakers; otherwise
                // the document is closed.
                if (handler.IsValidEGSolarDocument() || EGSolarApp.Instance().TrialMode)
                {
                    EGSolarApp.Instance().TheDocument.LocationDetails.RestoreMemento(UCSD.pLDCareTaker.Memento);
                    EGSolarApp.Instance().TheDocument.RestoreMemento(UCSD.pLibDCareTaker.Memento);
                }
                else
                {
                    EGSolarApp.Instance().CloseDocument();
                }

                // The energy analysis is restored in both branches, from the snapshot taken in the
                // constructor.
                if (EnergyAnalysisCareTaker != null)
                {
                    EnergyAnalysis.RestoreMemento(EnergyAnalysisCareTaker.Memento);
                }
            }
        }
        protected override void CloseClicked(object sender, CancelEventArgs e)
        {
            if (UCSD != null)
            {
                EGBcadClientDocHandler handler = new EGBcadClientDocHandler("dwg");
                // Closing the window only closes the document when it is invalid outside trial
                // mode; unlike Cancel, no mementos are restored.
                if (!handler.IsValidEGSolarDocument() && !EGSolarApp.Instance().TrialMode)
                    EGSolarApp.Instance().CloseDocument();
            }
        }
        protected override string Title => "Start Design";
    }
}
