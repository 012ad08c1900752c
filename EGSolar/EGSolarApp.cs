/*
 * Keeps the single application object, created on first use, which owns the library manager, the
 * current document, trial mode, the user-question callback and the PVWatts key. Libraries and
 * settings are read from files in the Resources folder. A document exists only after
 * CreateNewDocument or InitializeDocument, and CloseDocument removes it again.
 */
using System.IO;
using System.Linq;
using EGBase;
using EGEnergySimulation;

namespace EGSolar
{
    /// <summary>
    /// The application: current document, loaded panel libraries, trial mode and settings.
    /// </summary>
    public class EGSolarApp
    {
        private static EGSolarApp m_Instance;

        /// <summary>
        /// Carried by the names of arrays made in trial mode; saving erases their blocks.
        /// </summary>
        public string m_strTrialMarker = "_EGTrial";

        private EGSolarApp()
        {
            LibManager = new EGSLibraryManager();
        }

        public static EGSolarApp Instance()
        {
            if (m_Instance == null)
            {
                m_Instance = new EGSolarApp();
            }
            return m_Instance;
        }

        public EGSolarDocument TheDocument { get; private set; }
        public bool TrialMode { get; set; }
        public IEGUserResponse UserResponse { get; set; }
        public EGSLibraryManager LibManager { get; private set; }
        public string PVWattsAPIKey { get; private set; }

        public void InitializeLibraryManager()
        {
            // The list is cleared first, so a missing or unreadable file throws and leaves no
            // libraries loaded.
            LibManager.Libraries.Clear();
            LibManager.Libraries.AddRange(EGSLibraryManager.LoadLibraries(Path.Combine(EGEnvironment.ResourcesPath, "EGSolarPanelLibrary.xml")));
        }

        /// <summary>
        /// Reads PVWattsAPIKey and, when given, PVWattsURL from the key=value lines of EGSolar.ini.
        /// </summary>
        public void SetPVWattsAPIKeyFromINIFile()
        {
            foreach (string line in File.ReadAllLines(Path.Combine(EGEnvironment.ResourcesPath, "EGSolar.ini")))
            {
                // Splits on the first '=' only, so a value may itself contain '='. Lines without
                // '=' are skipped, keys are matched case-sensitively after trimming, and a later
                // line for the same key wins.
                string[] pair = line.Split(new[] { '=' }, 2);
                if (pair.Length < 2)
                {
                    continue;
                }
                string value = pair[1].Trim();
                if (pair[0].Trim() == "PVWattsAPIKey")
                {
                    PVWattsAPIKey = value;
                }
                else if (pair[0].Trim() == "PVWattsURL" && value != "")
                {
                    // An empty URL value leaves the current ServiceURL in place, while an empty
                    // key value still replaces the API key.
                    EnergyDataFromPVWatts.ServiceURL = value;
                }
            }
        }

        public void CreateNewDocument()
        {
            // Uses the first loaded library, or null when none is loaded.
            TheDocument = new EGSolarDocument { CurrentPanelLibrary = LibManager.Libraries.FirstOrDefault() };
        }

        public void CloseDocument()
        {
            TheDocument = null;
        }

        public void InitializeDocument(EGSolarDocument doc)
        {
            TheDocument = doc;
        }
    }
}
