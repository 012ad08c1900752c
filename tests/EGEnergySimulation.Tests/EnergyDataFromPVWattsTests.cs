/*
 * Checks EnergyDataFromPVWatts against a PVWattsServer on a free loopback port and against saved
 * XML. The static constructor starts the server once for the class and points the static
 * EnergyDataFromPVWatts.ServiceURL at it, so every instance built here queries that server. Ask
 * varies only the key and the tilt, while the third test parses a reply string without calling the
 * server.
 */
using System.Linq;
using System.Net;
using System.Net.Sockets;
using EGEnergySimulation;
using PVWatts;
using Xunit;

namespace EGEnergySimulation.Tests
{
    public class EnergyDataFromPVWattsTests
    {
        private static readonly PVWattsServer Server;

        // A static constructor, so the stand-in runs before any test asks it.
        static EnergyDataFromPVWattsTests()
        {
            // Port 0 lets the OS pick a free port; the probe is stopped so that the server can
            // bind that port.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Server = new PVWattsServer(port);
            Server.Start();
            EnergyDataFromPVWatts.ServiceURL = "http://127.0.0.1:" + port + "/api/pvwatts/v6.xml";
        }

        private static EnergyDataFromPVWatts Ask(string key, double tilt)
        {
            return new EnergyDataFromPVWatts(key, 39.74, -105.18, 4, 180, tilt, 1, 0, 14, 1.2, 96);
        }

        [Fact]
        public void MonthlyValuesComeFromTheServiceAndChangeWithTilt()
        {
            EnergyDataFromPVWatts flat = Ask("key", 0);
            EnergyDataFromPVWatts steep = Ask("key", 60);
            Assert.True(string.IsNullOrEmpty(flat.Errors));
            Assert.Equal(12, flat.SolarRadiationMonthly.Count());
            Assert.Equal(12, flat.SolarDCMonthly.Count());
            Assert.Equal(12, flat.SolarACMonthly.Count());
            // In December a steep south face gets more sun than a flat roof.
            Assert.True(steep.SolarRadiationMonthly.Last() > flat.SolarRadiationMonthly.Last());
            // The first month differs with tilt too, and in DC energy, not only in radiation.
            Assert.NotEqual(flat.SolarDCMonthly.First(), steep.SolarDCMonthly.First());
        }

        [Fact]
        public void MissingKeyGivesErrorsAndNoMonths()
        {
            // An empty key makes the server answer 403 with an api_key error and no outputs, so
            // every monthly list comes back empty.
            EnergyDataFromPVWatts data = Ask("", 30);
            Assert.Contains("api_key", data.Errors);
            Assert.Empty(data.SolarDCMonthly);
            Assert.Empty(data.SolarRadiationMonthly);
        }

        [Fact]
        public void SavedReplyInsideAWrapperIsRead()
        {
            string xml = "<saved><response><errors/><outputs>" +
                "<dcmonthly><dcmonthly>10.5</dcmonthly><dcmonthly>11</dcmonthly></dcmonthly>" +
                "<acmonthly><acmonthly>9.5</acmonthly></acmonthly>" +
                "<solradmonthly><solradmonthly>4.25</solradmonthly></solradmonthly>" +
                "</outputs></response></saved>";
            // The reply sits one level under a wrapper element, and the three lists hold 2, 1 and
            // 1 values, so each is read on its own and not assumed to hold twelve.
            EnergyDataFromPVWatts data = new EnergyDataFromPVWatts(xml);
            Assert.Equal(new[] { 10.5m, 11m }, data.SolarDCMonthly);
            Assert.Equal(new[] { 9.5m }, data.SolarACMonthly);
            Assert.Equal(new[] { 4.25m }, data.SolarRadiationMonthly);
        }
    }
}
