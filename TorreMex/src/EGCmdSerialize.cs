/*
 * Writes the current solar document out through EGSolarDocument.SerializeDoc.
 */
using System.Windows;
using System.Windows.Controls;
using EGSolar;
using EGSolarUI;

using System.Xml.Serialization;


namespace TorreMex
{
    public class EGCmdSerialize : EGCmdDocbased
    {
        protected override void Excute()
        {
            EGSolarDocument.SerializeDoc(EGSolarApp.Instance().TheDocument);
        }
    }
}
