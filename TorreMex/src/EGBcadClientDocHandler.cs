using ERXBase;
using Bricscad.ApplicationServices;
 

namespace TorreMex
{
    /// <summary>
    /// Treats a drawing as an EGSolar project when it holds a valid EGProductData xrecord. The file
    /// extension argument is not used.
    /// </summary>
    class EGBcadClientDocHandler
    {
        public EGBcadClientDocHandler(string fileExt)
        {
        }

        /// <summary>
        /// This is the Publlic function to get the BricsCAD Document and check whether it is valid EGSolar Document or not.
        /// </summary>
        /// <returns></returns>
        public bool IsValidEGSolarDocument()
        {
            // Returns false when no document is active.
            bool ret_val = false;
            Document acDoc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;

            if (acDoc != null)
            {
                ret_val = IsValidEGSolarDocument(acDoc);
            }

            return ret_val;
        }

        /// <summary>
        /// This function checks whether the passed BricsCAD Document is valid EGSolar Document or not.
        /// </summary>
        /// <param name="acDoc"></param>
        /// <returns></returns>
        private bool IsValidEGSolarDocument(Document acDoc)
        {
            return ERXXrecordIO.HasValidXrecord(acDoc, "EGProductData");
        }
    }
}
