/*
 * Exercises the plug-in that the shared PluginFixture loads once. Each test opens a fresh drawing
 * holding a project through NewProjectDrawing, adds panel arrays with AddArray, then drives a host
 * command, a document switch or a plug-in command. It then checks the project stored in the
 * drawing's "EGProductData" xrecord, the current project, or the drawing's blocks. All tests share
 * the one instance from EGSolarApp.Instance(), so each test first makes its own drawing and
 * project current rather than relying on state left by another test.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Bricscad.ApplicationServices;
using EGSolar;
using ERXBase;
using log4net.Appender;
using MathNet.Spatial.Euclidean;
using Teigha.DatabaseServices;
using Teigha.Geometry;
using Xunit;

namespace TorreMex.Tests
{
    /// <summary>
    /// Ties the fixture to the "Plugin" collection, so xUnit builds it once for every test in the
    /// collection and does not run those tests in parallel against the shared app instance.
    /// </summary>
    [CollectionDefinition("Plugin")]
    public class PluginCollection : ICollectionFixture<PluginFixture>
    {
    }

    [Collection("Plugin")]
    public class PluginTests
    {
        private readonly PluginFixture m_Fixture;
        /// <summary>
        /// Shared by every test and by the "Other" drawing, so each added drawing gets a distinct
        /// name; for example, the third increment yields "TestDrawing3" or "Other3".
        /// </summary>
        private static int s_Drawings;

        public PluginTests(PluginFixture fixture)
        {
            m_Fixture = fixture;
        }

        private static EGSolarApp App => EGSolarApp.Instance();

        /// <summary>Opens a new drawing holding a project and makes that project current, as
        /// EGStartDesign's OK leaves it.</summary>
        internal static Document NewProjectDrawing(bool trialMode)
        {
            Document doc = Application.DocumentManager.Add("TestDrawing" + ++s_Drawings);
            // TrialMode is cleared while the project is created and written into the drawing, and
            // is set to the requested value only afterwards, so the trialMode argument governs
            // only the steps that follow in the test.
            App.TrialMode = false;
            App.CreateNewDocument();
            App.TheDocument.LocationDetails.Latitude = 40;
            new EGSolarBCadDocWriter(doc).Write();
            App.TrialMode = trialMode;
            return doc;
        }

        private static EGSPanelsArray AddArray(int panels)
        {
            var arr = new EGSPanelsArray();
            // Takes the first spec of the current panel library, so this throws if that library
            // has no specs.
            EGID spec = App.TheDocument.CurrentPanelLibrary.PanelSpecs[0].Id;
            arr.SetPanelSpecID(spec);
            // Panels are placed 1000 apart along X with the same orientation, so three panels sit
            // at x = 0, 1000 and 2000.
            arr.SetPanelInstances(Enumerable.Range(0, panels).Select(i => new EGSPanelInstance(spec,
                new Point3D(i * 1000, 0, 0), UnitVector3D.XAxis, UnitVector3D.YAxis)));
            App.TheDocument.AddPanelArray(arr);
            // Builds the array's block in the drawing after the array joins the project; later
            // checks find that block by InvariantName.
            EGSolarBcadHelper.CreateUpdateArrayModel(arr);
            return arr;
        }

        private static EGSolarDocument StoredProject(Document doc)
        {
            // Reads what the drawing holds, not the in-memory current project.
            return EGSolarDocument.DeserializeDoc(new ERXXrecordIO(doc, "EGProductData").ReadXrecord());
        }

        [Fact]
        public void LoadingRefusesTheLicenceRunsInTrialModeAndReadsTheDrawingsProject()
        {
            // The licence check fails here, so the Initialize output that the fixture captured
            // must report trial mode.
            Assert.False(EGCmdLicCheck.IsLicValid());
            Assert.Contains("trial mode", m_Fixture.LoadOutput);
            Assert.NotEmpty(App.LibManager.Libraries);
            Assert.Equal("test", App.PVWattsAPIKey);
            Assert.Equal("Loaded roof", m_Fixture.LoadedProject.LocationDetails.Name);
        }

        [Fact]
        public void SaveInTrialModeKeepsTheStoredProjectAndErasesTrialArrays()
        {
            Document doc = NewProjectDrawing(true);
            // Copies the xrecord bytes before the trial array exists, so they can be compared byte
            // for byte after the save.
            byte[] stored = new ERXXrecordIO(doc, "EGProductData").ReadXrecord().ToArray();
            EGSPanelsArray arr = AddArray(2);
            Assert.Contains(App.m_strTrialMarker, arr.InvariantName);

            doc.RunCommand("SAVE", doc.Database.Save);

            // A save in trial mode leaves the stored project unchanged and erases the trial
            // array's block.
            Assert.Equal(stored, new ERXXrecordIO(doc, "EGProductData").ReadXrecord().ToArray());
            Assert.True(ERXBcadHelper.GetBlockByName(arr.InvariantName).IsNull);
        }

        [Fact]
        public void SaveWritesTheProjectWithItsEnergyIntoTheDrawing()
        {
            Document doc = NewProjectDrawing(false);
            EGSPanelsArray arr = AddArray(3);

            doc.RunCommand("SAVE", doc.Database.Save);

            EGSolarDocument stored = StoredProject(doc);
            Assert.Equal(arr.InvariantName, stored.PanelArrays.Single().InvariantName);
            // Twelve monthly AC values show that the save ran an energy analysis against the local
            // PVWatts server the fixture started.
            Assert.Equal(12, stored.EnergyAnalysis.Results.Single().ACMonthly.Count);
            Assert.False(ERXBcadHelper.GetBlockByName(arr.InvariantName).IsNull);
        }

        [Fact]
        public void LeavingADrawingStoresItsProjectAndComingBackReadsIt()
        {
            Document doc = NewProjectDrawing(false);
            EGSPanelsArray arr = AddArray(1);

            Application.DocumentManager.Add("Other" + ++s_Drawings);
            // A drawing without a project leaves no current project, and switching back must
            // reload the array from doc.
            Assert.Null(App.TheDocument);
            Application.DocumentManager.MdiActiveDocument = doc;

            Assert.Equal(arr.InvariantName, App.TheDocument.PanelArrays.Single().InvariantName);
            Assert.Equal(arr.InvariantName, EGBCadBridge.AllObjIDNameCollection.Values.Single());
        }

        [Fact]
        public void ErasingAnArraysBlockRemovesTheArrayFromTheProject()
        {
            Document doc = NewProjectDrawing(true);
            EGSPanelsArray arr = AddArray(2);
            // Finds the block reference that the bridge maps to this array's name.
            ObjectId reference = EGBCadBridge.AllObjIDNameCollection.Single(p => p.Value == arr.InvariantName).Key;

            doc.RunCommand("ERASE", () => reference.Target.Erase());

            Assert.Null(App.TheDocument.GetArrayByInvariantName(arr.InvariantName));
        }

        [Fact]
        public void SerializeWithoutAProjectReportsIt()
        {
            NewProjectDrawing(true);
            // With the project closed and the data file deleted first, the file's absence
            // afterwards proves that nothing was written.
            App.CloseDocument();
            string data = Path.Combine(Path.GetTempPath(), "EGSolar.data");
            File.Delete(data);
            var log = new MemoryAppender();
            // The appender is attached only around the command, so the single event checked is the
            // one it logged.
            EGBase.EGLogger.Instance().AddAppender(log);

            Commands.EGSerializeApp();

            EGBase.EGLogger.Instance().RemoveAppender(log);
            Assert.False(File.Exists(data));
            Assert.Equal("No Current SolarDocument", log.GetEvents().Single().RenderedMessage);
        }

        [Fact]
        public void SerializeThenDeserializeGivesBackTheProject()
        {
            NewProjectDrawing(true);
            EGSPanelsArray arr = AddArray(2);
            Commands.EGSerializeApp();
            // A fresh project replaces the serialized one, so the array can only come back from
            // the file.
            App.CreateNewDocument();

            Commands.EGDeserializeApp();

            Assert.Equal(2, App.TheDocument.GetArrayByInvariantName(arr.InvariantName).PanelCount);
        }

        [Fact]
        public void ArrayModelHasOnePanelReferencePerPanel()
        {
            Document doc = NewProjectDrawing(true);
            EGSPanelsArray arr = AddArray(3);
            using (Transaction tr = doc.TransactionManager.StartTransaction())
            {
                var block = (BlockTableRecord)tr.GetObject(ERXBcadHelper.GetBlockByName(arr.InvariantName), OpenMode.ForRead);
                List<BlockReference> panels = block.Cast<ObjectId>().Select(id => tr.GetObject(id, OpenMode.ForRead)).OfType<BlockReference>().ToList();
                Assert.Equal(3, panels.Count);
                // The third panel's transform moves the origin to (2000, 0, 0), matching i * 1000
                // for i = 2 in AddArray.
                Assert.Equal(new Point3d(2000, 0, 0), Point3d.Origin.TransformBy(panels[2].BlockTransform));
            }
        }
    }
}
