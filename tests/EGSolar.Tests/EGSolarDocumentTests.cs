/*
 * Checks that the BOM, location, energy analysis and document mementos, taken right after
 * NewProject, undo later edits to each part when they are restored.
 */
using System.Linq;
using EGSolar;
using MathNet.Spatial.Euclidean;
using Xunit;

public class EGSolarDocumentTests
{
    static EGSolarDocument NewProject()
    {
        EGSolarApp.Instance().InitializeLibraryManager();
        EGSolarApp.Instance().CreateNewDocument();
        EGSolarDocument doc = EGSolarApp.Instance().TheDocument;
        doc.LocationDetails.Name = "Roof A";
        doc.LocationDetails.Latitude = 39.74;
        doc.SetDwgUnit("Millimeters");
        doc.BOM.LineItems.Add(new EGSBomLineItem { PartName = "P1", PartDescription = "Panel", Quantity = 10, UnitPrice = 250 });
        return doc;
    }

    [Fact]
    public void MementosRestoreTheSavedState()
    {
        EGSolarDocument doc = NewProject();
        EGSBOMDetailsMemento bom = doc.BOM.SaveMemento();
        EGSLocationDetailsMemento loc = doc.LocationDetails.SaveMemento();
        EGSEnergyAnalysisMemento energy = doc.EnergyAnalysis.SaveMemento();
        EGSDocumentMemento docM = doc.SaveMemento();
        // The library is kept by reference, and the later Assert.Same shows that a restore brings
        // back this very object, not a copy.
        EGSPanelLibrary lib = doc.CurrentPanelLibrary;

        doc.BOM.LineItems[0].Quantity = 99;
        doc.BOM.Discount = 5;
        doc.LocationDetails.Name = "Other";
        doc.LocationDetails.SetGeograhicNorth(new Vector3D(1, 0, 0));
        doc.EnergyAnalysis.Losses = 20;
        doc.EnergyAnalysis.Results.Add(new EGSArrayEnergy { ArrayName = "x" });
        doc.CurrentPanelLibrary = new EGSPanelLibrary();
        doc.SetDwgUnit("Inches");

        // Together the four restores must bring back every edited value, including the panel
        // library and the drawing unit.
        doc.BOM.RestoreMemento(bom);
        doc.LocationDetails.RestoreMemento(loc);
        doc.EnergyAnalysis.RestoreMemento(energy);
        doc.RestoreMemento(docM);

        Assert.Equal(10, doc.BOM.LineItems.Single().Quantity);
        // The discount was 0 when the memento was taken, since NewProject sets none.
        Assert.Equal(0, doc.BOM.Discount);
        Assert.Equal("Roof A", doc.LocationDetails.Name);
        // North is expected back at 0, 1, 0, its value when the memento was saved.
        Assert.Equal(new Vector3D(0, 1, 0), doc.LocationDetails.GeograhicNorth);
        Assert.Equal(14, doc.EnergyAnalysis.Losses);
        Assert.Empty(doc.EnergyAnalysis.Results);
        Assert.Same(lib, doc.CurrentPanelLibrary);
        Assert.Equal("Millimeters", doc.DwgUnit);
    }
}
