using System;
using EGBase;
using EGSolar;
using EGSolarUI;
using ERXBase;
using MathNet.Spatial.Euclidean;

namespace TorreMex
{
    /// <summary>
    /// Edits a clone of the selected array so the original stays untouched until OK replaces it in
    /// the document.
    /// </summary>
    public class EGCmdEditArray : EGCmdAddArray
    {
        private EGSPanelsArray m_SelectedArray;
        protected override string Title
        {
            get
            {
                return "Edit Array";
            }
        }

        protected override void Excute()
        {
            m_SelectedArray = EGSolarBcadHelper.SelectSingleArray();
            if (m_SelectedArray != null)
            {
                CurrentArray = m_SelectedArray.Clone() as EGSPanelsArray;
                base.Excute();
            }
            else
                EGLogger.Instance().Log.Error("Selected Entity is not a Solar Array");
        }

        protected override void InsertArrayIntoDocument()
        {
            EGSolarApp.Instance().TheDocument.ReplacePanelArray(m_SelectedArray, CurrentArray);
        }

        /// <summary>
        /// Closing always discards the clone's model without asking; only OK keeps the changes.
        /// Unless OK replaced it, the picked array is drawn again, as outside trial mode the clone
        /// shares its block name.
        /// </summary>
        protected override void WindowClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {

            if(CurrentArray != null)
            {
                EGSolarBcadHelper.DeleteArray(CurrentArray);
                CurrentArray = null;
            }
            if (EGSolarApp.Instance().TheDocument.PanelArrays.Contains(m_SelectedArray))
            {
                EGSolarBcadHelper.CreateUpdateArrayModel(m_SelectedArray);
            }

            ERXBcadHelper.CancelLastBricsCADInteraction();
        }
    }
}
