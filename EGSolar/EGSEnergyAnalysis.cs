/*
 * Holds the system settings sent with each PVWatts request and the monthly results per array, with
 * a snapshot pair for undo. The snapshot copies the settings and makes a new Results list, but the
 * EGSArrayEnergy objects in that list are the same ones the live list holds. Restoring therefore
 * brings back the earlier list of those same result objects. CalculateEnergyInteractive assigns a
 * fresh list rather than editing the old one.
 */
using System.Collections.Generic;
using System.Linq;

namespace EGSolar
{
    /// <summary>
    /// PVWatts system settings and the monthly results per array.
    /// </summary>
    public class EGSEnergyAnalysis
    {
        public EGSEnergyAnalysis()
        {
            // Defaults until the user changes them; ModuleType stays 0. All of these go unchanged
            // to EnergyDataFromPVWatts.
            ArrayType = 1;
            Losses = 14;
            DCtoACRatio = 1.2;
            InverterEfficiency = 96;
            Results = new List<EGSArrayEnergy>();
        }

        public int ArrayType { get; set; }
        public int ModuleType { get; set; }
        public double Losses { get; set; }
        public double DCtoACRatio { get; set; }
        public double InverterEfficiency { get; set; }
        public List<EGSArrayEnergy> Results { get; set; }

        public EGSEnergyAnalysisMemento SaveMemento()
        {
            return new EGSEnergyAnalysisMemento { ArrayType = ArrayType, ModuleType = ModuleType, Losses = Losses, DCtoACRatio = DCtoACRatio, InverterEfficiency = InverterEfficiency, Results = Results.ToList() };
        }

        public void RestoreMemento(EGSEnergyAnalysisMemento m)
        {
            ArrayType = m.ArrayType;
            ModuleType = m.ModuleType;
            Losses = m.Losses;
            DCtoACRatio = m.DCtoACRatio;
            InverterEfficiency = m.InverterEfficiency;
            Results = m.Results.ToList();
        }
    }

    public class EGSArrayEnergy
    {
        public string ArrayName { get; set; }
        public List<decimal> SolarRadiationMonthly { get; set; }
        public List<decimal> DCMonthly { get; set; }
        public List<decimal> ACMonthly { get; set; }
    }

    public class EGSEnergyAnalysisMemento
    {
        internal int ArrayType;
        internal int ModuleType;
        internal double Losses;
        internal double DCtoACRatio;
        internal double InverterEfficiency;
        internal List<EGSArrayEnergy> Results;
    }

    public class EGSEnergyAnalysisCaretaker
    {
        public EGSEnergyAnalysisMemento Memento { get; set; }
    }
}
