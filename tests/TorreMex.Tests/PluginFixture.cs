using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Bricscad.ApplicationServices;
using EGBase;
using EGSolar;
using ERXBase;
using PVWatts;

namespace TorreMex.Tests
{
    /// <summary>
    /// Loads the plug-in once, as the host does, into a drawing that already holds a project, with
    /// the settings file pointing at the PVWatts stand-in on a free loopback port.
    /// </summary>
    public class PluginFixture : IDisposable
    {
        public readonly Commands Plugin = new Commands();
        public readonly string LoadOutput;
        public readonly EGSolarDocument LoadedProject;
        private readonly PVWattsServer m_PVWatts;

        public PluginFixture()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            m_PVWatts = new PVWattsServer(port);
            m_PVWatts.Start();
            File.WriteAllText(Path.Combine(EGEnvironment.ResourcesPath, "EGSolar.ini"),
                "PVWattsAPIKey=test\nPVWattsURL=http://127.0.0.1:" + port + "/api/pvwatts/v6.xml\n");

            var saved = new EGSolarDocument();
            saved.LocationDetails.Name = "Loaded roof";
            WriteProject(Application.DocumentManager.MdiActiveDocument, saved);

            TextWriter console = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            Plugin.Initialize();
            Console.SetOut(console);
            LoadOutput = output.ToString();
            LoadedProject = EGSolarApp.Instance().TheDocument;
        }

        /// <summary>Stores a project in the drawing's xrecord, as an earlier save would have.</summary>
        public static void WriteProject(Document doc, EGSolarDocument project)
        {
            EGSolarDocument current = EGSolarApp.Instance().TheDocument;
            EGSolarApp.Instance().InitializeDocument(project);
            var stm = new MemoryStream();
            EGSolarDocument.SerializeDoc(stm);
            stm.Position = 0;
            new ERXXrecordIO(doc, "EGProductData").WriteXrecord(stm);
            EGSolarApp.Instance().InitializeDocument(current);
        }

        public void Dispose()
        {
            Plugin.Terminate();
            m_PVWatts.Dispose();
        }
    }
}
