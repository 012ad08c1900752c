/*
 * Holds one drawing's solar project and moves it to and from XML. The path read makes its result
 * the application's current document, while the stream pair saves the current document and reads
 * back an independent copy of it. CalculateEnergyInteractive builds one PVWatts request per array
 * and gathers the monthly outputs into EnergyAnalysis.Results.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using EGBase;
using EGEnergySimulation;

namespace EGSolar
{
    /// <summary>
    /// The solar project of one drawing; saved as XML.
    /// </summary>
    public class EGSolarDocument
    {
        public EGSolarDocument()
        {
            PanelArrays = new List<EGSPanelsArray>();
            LocationDetails = new EGSLocationDetails();
            EnergyAnalysis = new EGSEnergyAnalysis();
            BOM = new EGSBOMDetails();
            Currency = "USD";
        }

        public List<EGSPanelsArray> PanelArrays { get; set; }
        public EGSPanelLibrary CurrentPanelLibrary { get; set; }
        public EGSLocationDetails LocationDetails { get; set; }
        public EGSEnergyAnalysis EnergyAnalysis { get; set; }
        public EGSBOMDetails BOM { get; set; }
        public string Currency { get; set; }
        public string DwgUnit { get; set; }

        public void SetDwgUnit(string unit)
        {
            DwgUnit = unit;
        }

        public EGSDocumentMemento SaveMemento()
        {
            // Keeps only the library reference and the drawing unit; arrays, location, energy
            // settings and the BOM have their own memento classes.
            return new EGSDocumentMemento { Library = CurrentPanelLibrary, DwgUnit = DwgUnit };
        }

        public void RestoreMemento(EGSDocumentMemento m)
        {
            CurrentPanelLibrary = m.Library;
            DwgUnit = m.DwgUnit;
        }

        public void AddPanelArray(EGSPanelsArray arr)
        {
            PanelArrays.Add(arr);
        }

        public void ReplacePanelArray(EGSPanelsArray oldArr, EGSPanelsArray newArr)
        {
            // Finds oldArr by reference and puts newArr in the same slot, so the order of arrays
            // is kept. An oldArr that is not in the list gives index -1, and the indexer throws.
            PanelArrays[PanelArrays.IndexOf(oldArr)] = newArr;
        }

        public void RemovePanelArray(EGSPanelsArray arr)
        {
            // Does nothing when arr is not in the list.
            PanelArrays.Remove(arr);
        }

        public EGSPanelsArray GetArrayByInvariantName(string name)
        {
            // Returns the first array with that name, or null.
            return PanelArrays.FirstOrDefault(a => a.InvariantName == name);
        }

        /// <summary>
        /// Arrays are the only named objects of the project.
        /// </summary>
        public object GetObjectFromInvariantName(string name)
        {
            return GetArrayByInvariantName(name);
        }

        /// <summary>
        /// Writes the document to EGSolar.data in the temp folder.
        /// </summary>
        public static void SerializeDoc(EGSolarDocument doc)
        {
            // File.Create overwrites any earlier EGSolar.data.
            using (FileStream fs = File.Create(Path.Combine(Path.GetTempPath(), "EGSolar.data")))
            {
                new XmlSerializer(typeof(EGSolarDocument)).Serialize(fs, doc);
            }
        }

        /// <summary>
        /// Reads a document file and makes it the application's current document.
        /// </summary>
        public static EGSolarDocument DeserializeDoc(string path)
        {
            EGSolarDocument doc;
            using (FileStream fs = File.OpenRead(path))
            {
                doc = (EGSolarDocument)new XmlSerializer(typeof(EGSolarDocument)).Deserialize(fs);
            }
            EGSolarApp.Instance().InitializeDocument(doc);
            return doc;
        }

        /// <summary>
        /// Writes the application's current document to the stream.
        /// </summary>
        public static void SerializeDoc(MemoryStream stm)
        {
            new XmlSerializer(typeof(EGSolarDocument)).Serialize(stm, EGSolarApp.Instance().TheDocument);
        }

        public static EGSolarDocument DeserializeDoc(MemoryStream stm)
        {
            // The stream is rewound first, so a stream just filled by SerializeDoc can be read
            // without the caller seeking; the result does not become the current document.
            stm.Position = 0;
            return (EGSolarDocument)new XmlSerializer(typeof(EGSolarDocument)).Deserialize(stm);
        }

        /// <summary>
        /// Asks PVWatts for each array's monthly energy and replaces the results; an array whose
        /// reply holds errors is reported to the user and gets no result.
        /// </summary>
        public void CalculateEnergyInteractive()
        {
            // Results are gathered locally and assigned only after the loop, so an exception
            // partway through leaves the earlier results in place.
            List<EGSArrayEnergy> results = new List<EGSArrayEnergy>();
            foreach (EGSPanelsArray arr in PanelArrays)
            {
                // Capacity in kW: 20 panels of 400 W give 20 * 400 / 1000 = 8. Each array's
                // PanelSpecId must name a spec in CurrentPanelLibrary.
                double capacityKW = arr.PanelCount * CurrentPanelLibrary.GetPanelSpec(arr.PanelSpecId).PowerW / 1000;
                EnergyDataFromPVWatts data = new EnergyDataFromPVWatts(EGSolarApp.Instance().PVWattsAPIKey, LocationDetails.Latitude, LocationDetails.Longitude, capacityKW, arr.AzimuthDeg, arr.TiltDeg,
                    EnergyAnalysis.ArrayType, EnergyAnalysis.ModuleType, EnergyAnalysis.Losses, EnergyAnalysis.DCtoACRatio, EnergyAnalysis.InverterEfficiency);
                if (!string.IsNullOrEmpty(data.Errors))
                {
                    // The error goes to the user logger, so it reaches whatever appenders are
                    // attached to UserLog, and the array is left out of the results.
                    EGLogger.Instance().UserLog.Error(arr.InvariantName + ": " + data.Errors);
                    continue;
                }
                // Each result is keyed by the array's InvariantName, the same name that
                // GetArrayByInvariantName looks up.
                results.Add(new EGSArrayEnergy
                {
                    ArrayName = arr.InvariantName,
                    SolarRadiationMonthly = data.SolarRadiationMonthly.ToList(),
                    DCMonthly = data.SolarDCMonthly.ToList(),
                    ACMonthly = data.SolarACMonthly.ToList()
                });
            }
            EnergyAnalysis.Results = results;
        }
    }

    public class EGSDocumentMemento
    {
        internal EGSPanelLibrary Library;
        internal string DwgUnit;
    }

    public class EGSDocumentCaretaker
    {
        public EGSDocumentMemento Memento { get; set; }
    }
}
