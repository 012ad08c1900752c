using System.Collections.Generic;
using System.Xml.Serialization;

namespace EGXSD
{
    /// <summary>
    /// The PVWatts XML reply as EnergyDataFromPVWatts reads it. A reply without outputs, such as an
    /// error reply, reads as empty monthly lists.
    /// </summary>
    public class response
    {
        public responseErrors errors;
        public responseOutputs outputs = new responseOutputs();
    }

    public class responseErrors
    {
        public string error;
    }

    public class responseOutputs
    {
        public responseOutputsDcmonthly dcmonthly = new responseOutputsDcmonthly();
        public responseOutputsAcmonthly acmonthly = new responseOutputsAcmonthly();
        public responseOutputsSolradmonthly solradmonthly = new responseOutputsSolradmonthly();
    }

    public class responseOutputsDcmonthly
    {
        [XmlElement("dcmonthly")]
        public List<responseOutputsDcmonthlyDcmonthly> dcmonthly = new List<responseOutputsDcmonthlyDcmonthly>();
    }

    public class responseOutputsAcmonthly
    {
        [XmlElement("acmonthly")]
        public List<responseOutputsAcmonthlyAcmonthly> acmonthly = new List<responseOutputsAcmonthlyAcmonthly>();
    }

    public class responseOutputsSolradmonthly
    {
        [XmlElement("solradmonthly")]
        public List<responseOutputsSolradmonthlySolradmonthly> solradmonthly = new List<responseOutputsSolradmonthlySolradmonthly>();
    }

    /// <summary>Monthly DC energy, kWh.</summary>
    public class responseOutputsDcmonthlyDcmonthly
    {
        [XmlText]
        public decimal Value;
    }

    /// <summary>Monthly AC energy, kWh.</summary>
    public class responseOutputsAcmonthlyAcmonthly
    {
        [XmlText]
        public decimal Value;
    }

    /// <summary>Monthly solar radiation on the array, kWh/m²/day.</summary>
    public class responseOutputsSolradmonthlySolradmonthly
    {
        [XmlText]
        public decimal Value;
    }
}
