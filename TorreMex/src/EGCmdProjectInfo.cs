/*
 * Edits project details in a modal dialog bound to the current solar document, with undo for the
 * BOM. The constructor stores a memento of the BOM, Cancel restores it, and OK with the BOM tab
 * active offers to drop a blank line item.
 */
using EGSolar;
using EGSolarUI;
using System.Windows;

namespace TorreMex
{

    public class EGCmdProjectInfo : EGCmdFormsDlgModal
    {
        UCProjectInfo uc;
        /// <summary>
        /// Holds the BOM state from when the dialog was built, which CancelClicked restores.
        /// </summary>
        public EGSBOMDetailsCareTaker BOMDetailsCareTaker;
        public EGSBOMDetails BOM { get; private set; } 

        public EGCmdProjectInfo()
        {
            // Without a document the control, caretaker and BOM stay null, and the OK handler
            // dereferences uc and BOM.
            if (EGSolarApp.Instance().TheDocument != null)
            {
                uc = new UCProjectInfo();
                uc.DataContext = EGSolarApp.Instance().TheDocument;
                MainUserControl = uc;
                BOMDetailsCareTaker = new EGSBOMDetailsCareTaker
                {
                    Memento = EGSolarApp.Instance().TheDocument.BOM.SaveMemento()
                };
                BOM = EGSolarApp.Instance().TheDocument.BOM;
            }
        }
        protected override string Title
        {
            get
            {
                return "Project Info";
            }
        }

        protected override void OKClicked(object sender, RoutedEventArgs e)
        {
            // The blank-line check runs only while the BOM tab is active; OK on another tab keeps
            // the BOM as edited.
            if (uc.BOMTabActive)
            {
                if (BOM.CheckIfBlankBOMLineItemExists())
                {
                    if (EGSolarApp.Instance().UserResponse.GetYesNoConfirmation("Blank BOM line item present, do you want to keep it?", "EGSolar") == EGBase.UserResponseResult.NO)
                    {
                        BOM.DeleteEmptyBOMLineItem();
                    }
                }
                EGSolarApp.Instance().TheDocument.BOM.SaveMemento(); 
            }
        }

        protected override void CancelClicked(object sender, RoutedEventArgs e)
        {
            // Restores whichever tab is active, so BOM edits made before switching tabs are undone
            // too.
            if (BOMDetailsCareTaker != null)
            {
                BOM.RestoreMemento(BOMDetailsCareTaker.Memento);
            }
        }
    }
}
