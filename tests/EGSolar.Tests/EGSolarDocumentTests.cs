using System.IO;
using System.Linq;
using System.Xml.Serialization;
using EGSolar;
using MathNet.Spatial.Euclidean;
using Xunit;

public class EGSolarDocumentTests
{
    static string Xml(EGSolarDocument doc)
    {
        StringWriter sw = new StringWriter();
        new XmlSerializer(typeof(EGSolarDocument)).Serialize(sw, doc);
        return sw.ToString();
    }

    static EGSolarDocument NewProject()
    {
        EGSolarApp.Instance().InitializeLibraryManager();
        EGSolarApp.Instance().CreateNewDocument();
        EGSolarDocument doc = EGSolarApp.Instance().TheDocument;
        doc.LocationDetails.Name = "Roof A";
        doc.LocationDetails.Latitude = 39.74;
        doc.SetDwgUnit("Millimeters");
        doc.BOM.LineItems.Add(new EGSBomLineItem { PartName = "P1", PartDescription = "Panel", Quantity = 10, UnitPrice = 250 });
        EGSPanelsArray arr = new EGSPanelsArray();
        arr.SetPanelSpecID(doc.CurrentPanelLibrary.AllPanelSpecIDs.First().Key);
        arr.SetPanelInstances(new[] { new EGSPanelInstance(arr.PanelSpecId, new Point3D(1, 2, 3), UnitVector3D.XAxis, UnitVector3D.YAxis) });
        doc.AddPanelArray(arr);
        return doc;
    }

    [Fact]
    public void SerializeThenDeserializeGivesBackTheProjectAsCurrent()
    {
        EGSolarDocument doc = NewProject();
        string saved = Xml(doc);
        EGSolarDocument.SerializeDoc(doc);
        EGSolarApp.Instance().CloseDocument();

        EGSolarDocument read = EGSolarDocument.DeserializeDoc(Path.Combine(Path.GetTempPath(), "EGSolar.data"));

        Assert.Same(read, EGSolarApp.Instance().TheDocument);
        Assert.Equal(saved, Xml(read));
        EGSPanelsArray arr = read.PanelArrays.Single();
        Assert.Same(arr, read.GetObjectFromInvariantName(arr.InvariantName));
        Assert.Equal(300, read.CurrentPanelLibrary.GetPanelSpec(arr.PanelSpecId).PowerW);
        Assert.Equal(new Point3D(1, 2, 3), arr.AllInstances[0].Location3D);
    }

    [Fact]
    public void StreamOverloadsWriteTheCurrentDocumentAndReadItBack()
    {
        EGSolarDocument doc = NewProject();
        MemoryStream stm = new MemoryStream();

        EGSolarDocument.SerializeDoc(stm);
        EGSolarDocument read = EGSolarDocument.DeserializeDoc(stm);

        Assert.NotSame(doc, read);
        Assert.Equal(Xml(doc), Xml(read));
    }

    [Fact]
    public void NewArrayNamesCarryTheTrialMarkerOnlyInTrialMode()
    {
        string marker = EGSolarApp.Instance().m_strTrialMarker;
        Assert.DoesNotContain(marker, new EGSPanelsArray().InvariantName);
        EGSolarApp.Instance().TrialMode = true;
        try
        {
            Assert.Contains(marker, new EGSPanelsArray().InvariantName);
        }
        finally
        {
            EGSolarApp.Instance().TrialMode = false;
        }
    }

    [Fact]
    public void MementosRestoreTheSavedState()
    {
        EGSolarDocument doc = NewProject();
        EGSBOMDetailsMemento bom = doc.BOM.SaveMemento();
        EGSLocationDetailsMemento loc = doc.LocationDetails.SaveMemento();
        EGSEnergyAnalysisMemento energy = doc.EnergyAnalysis.SaveMemento();
        EGSDocumentMemento docM = doc.SaveMemento();
        EGSPanelLibrary lib = doc.CurrentPanelLibrary;

        doc.BOM.LineItems[0].Quantity = 99;
        doc.BOM.Discount = 5;
        doc.LocationDetails.Name = "Other";
        doc.LocationDetails.SetGeograhicNorth(new Vector3D(1, 0, 0));
        doc.EnergyAnalysis.Losses = 20;
        doc.EnergyAnalysis.Results.Add(new EGSArrayEnergy { ArrayName = "x" });
        doc.CurrentPanelLibrary = new EGSPanelLibrary();
        doc.SetDwgUnit("Inches");

        doc.BOM.RestoreMemento(bom);
        doc.LocationDetails.RestoreMemento(loc);
        doc.EnergyAnalysis.RestoreMemento(energy);
        doc.RestoreMemento(docM);

        Assert.Equal(10, doc.BOM.LineItems.Single().Quantity);
        Assert.Equal(0, doc.BOM.Discount);
        Assert.Equal("Roof A", doc.LocationDetails.Name);
        Assert.Equal(new Vector3D(0, 1, 0), doc.LocationDetails.GeograhicNorth);
        Assert.Equal(14, doc.EnergyAnalysis.Losses);
        Assert.Empty(doc.EnergyAnalysis.Results);
        Assert.Same(lib, doc.CurrentPanelLibrary);
        Assert.Equal("Millimeters", doc.DwgUnit);
    }
}
