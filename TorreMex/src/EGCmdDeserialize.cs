/*
 * Loads the solar document from the file EGSolar.data in the user's temp folder, through
 * EGSolarDocument.DeserializeDoc.
 */
using System.Windows;
using System.IO;
using System.Xml.Serialization;
using EGSolar;
using EGSolarUI;


namespace TorreMex
{
    public class EGCmdDeserialize : EGCmdDocbased
    {
        protected override void Excute()
        {
            string tempFolderPath = Path.GetTempPath();
            string tempFilePath = Path.Combine(tempFolderPath, @"EGSolar.data");
            EGSolarDocument.DeserializeDoc(tempFilePath);
        }
    }
}
