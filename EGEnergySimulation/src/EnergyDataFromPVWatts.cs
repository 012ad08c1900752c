/*
 * Turns a solar array description into monthly radiation, DC and AC energy figures by calling the
 * remote service at ServiceURL, or accepts a reply already saved as XML. Either constructor first
 * stores the raw XML in PVWattOutputXMLData and then deserializes it once into the response object
 * held in PVWattOutput. The public properties read only that object. A parse failure becomes a
 * response carrying just an error message, while missing XML leaves PVWattOutput null, so the
 * monthly lists come back empty.
 */
using EGBase;
using EGXSD;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml;
using System.Xml.Serialization;

namespace EGEnergySimulation
{
	public class EnergyDataFromPVWatts
	{
		/// <summary>
		/// Null only when no XML text was available; otherwise it holds either the parsed reply or
		/// a reply carrying only an error message.
		/// </summary>
		private response PVWattOutput;
		/// <summary>
		/// Raw reply text, which can be passed to the single-string constructor to rebuild this
		/// object without sending a new request.
		/// </summary>
		public string PVWattOutputXMLData;
		public static string ServiceURL = "https://developer.nrel.gov/api/pvwatts/v6.xml";

		public EnergyDataFromPVWatts(string PVWattsAPIKey, double Lat, double Long, double DCCapacity, double azimuth, double tilt, int arrayType, int moduleType, double losses, double DCtoACRatio, double InverterEfficiency)
		{
			// Order matters: the request must fill PVWattOutputXMLData before GetPVWattsOutPutData
			// reads it.
			PVWattOutputXMLData = GetPVWattsOutPutXMLData(PVWattsAPIKey, Lat, Long, DCCapacity, azimuth, tilt, arrayType, moduleType, losses, DCtoACRatio, InverterEfficiency);
			PVWattOutput = GetPVWattsOutPutData();
		}

		public EnergyDataFromPVWatts(string PVWattsOutPutDataXml)
		{
			PVWattOutputXMLData = PVWattsOutPutDataXml;
			PVWattOutput = GetPVWattsOutPutData();
		}

		/// <summary>
		/// Each read builds a new list from PVWattOutput, in the order the reply lists its monthly
		/// values.
		/// </summary>
		public IEnumerable<decimal> SolarRadiationMonthly
		{
			get
			{
				return GetSolarRadiationMonthlyData();
			}
		}

		public IEnumerable<decimal> SolarDCMonthly
		{
			get
			{
				return GetSolarDCMonthlyData();
			}
		}

		public IEnumerable<decimal> SolarACMonthly
		{
			get
			{
				return GetSolarACMonthlyData();
			}
		}

		public string Errors
		{
			get
			{
				return GetErrors();
			}
		}

		/// <summary>
		/// Returns null when nothing was parsed; otherwise returns whatever text the reply's errors
		/// element holds.
		/// </summary>
		private string GetErrors()
		{
			string result = null;
			if (PVWattOutput != null)
			{
				result = PVWattOutput.errors.error;
			}
			return result;
		}

		private IEnumerable<decimal> GetSolarDCMonthlyData()
		{
			List<decimal> dcList = new List<decimal>();
			if (PVWattOutput != null)
			{
				IEnumerable<responseOutputsDcmonthlyDcmonthly> responseOutputsDcmonthlyDcmonthly = PVWattOutput.outputs.dcmonthly.dcmonthly;
				// An empty monthly collection yields an empty list, as a null PVWattOutput does,
				// but without writing a log line.
				if (responseOutputsDcmonthlyDcmonthly.Any())
				{
					foreach (responseOutputsDcmonthlyDcmonthly item in responseOutputsDcmonthlyDcmonthly)
					{
						dcList.Add(item.Value);
					}
				}
			}
			else
			{
				EGLogger.Instance().UserLog.Info("PVWattOutput not Calculated");
			}
			return dcList;
		}

		private IEnumerable<decimal> GetSolarACMonthlyData()
		{
			List<decimal> acList = new List<decimal>();
			if (PVWattOutput != null)
			{
				IEnumerable<responseOutputsAcmonthlyAcmonthly> responseOutputsAcmonthlyAcmonthly = PVWattOutput.outputs.acmonthly.acmonthly;
				if (responseOutputsAcmonthlyAcmonthly.Any())
				{
					foreach (responseOutputsAcmonthlyAcmonthly item in responseOutputsAcmonthlyAcmonthly)
					{
						acList.Add(item.Value);
					}
				}
			}
			else
			{
				EGLogger.Instance().UserLog.Info("PVWattOutput not Calculated");
			}
			return acList;
		}

		private IEnumerable<decimal> GetSolarRadiationMonthlyData()
		{
			List<decimal> solRadList = new List<decimal>();
			if (PVWattOutput != null)
			{
				IEnumerable<responseOutputsSolradmonthlySolradmonthly> responseOutputsSolradmonthlySolradmonthly = PVWattOutput.outputs.solradmonthly.solradmonthly;
				if (responseOutputsSolradmonthlySolradmonthly.Any())
				{
					foreach (responseOutputsSolradmonthlySolradmonthly item in responseOutputsSolradmonthlySolradmonthly)
					{
						solRadList.Add(item.Value);
					}
				}
			}
			else
			{
				EGLogger.Instance().UserLog.Info("PVWattOutput not Calculated");
			}
			return solRadList;
		}

		private response GetPVWattsOutPutData()
		{
			response PVWattsOutputObj = null;
			// Null or empty text skips parsing entirely and leaves the result null.
			if (!string.IsNullOrEmpty(PVWattOutputXMLData))
			{
				try
				{
					XmlDocument xdoc = new XmlDocument();
					// With no resolver, external resources the text refers to are not fetched
					// while loading.
					xdoc.XmlResolver = null;
					xdoc.LoadXml(PVWattOutputXMLData);
					// Takes the first element named response wherever it sits, so a reply wrapped
					// in other elements still deserializes. If there is no such element, indexing
					// gives null and the resulting exception is handled below.
					string outPutXmlData = xdoc.GetElementsByTagName("response")[0].OuterXml;
					XmlRootAttribute xroot = new XmlRootAttribute("response");
					// The explicit root lets the serializer accept an element named response as
					// the root of the response type.
					XmlSerializer xserializer = new XmlSerializer(typeof(response), xroot);
					XmlTextReader xmlReader = new XmlTextReader(new StringReader(outPutXmlData));
					xmlReader.XmlResolver = null;
					PVWattsOutputObj = (xserializer.Deserialize(xmlReader) as response);
				}
				catch (Exception ex)
				{
					EGLogger.Instance().Log.Info("GetPVWattsOutPutData() Exception:" + ex.ToString());
					// A reply that cannot be read is reported through Errors, not taken for an empty one.
					PVWattsOutputObj = new response { errors = new responseErrors { error = ex.Message } };
				}
			}
			return PVWattsOutputObj;
		}

		private string GetPVWattsOutPutXMLData(string PVWattsAPIKey, double Lat, double Long, double DCCapacity, double azimuth, double tilt, int arrayType, int moduleType, double losses, double DCtoACRatio, double InverterEfficiency)
		{
			string XmlData = null;
			try
			{
				// The query is built by plain concatenation, with numbers in their default
				// ToString form. Timeframe is fixed to monthly, which is what the monthly output
				// lists rely on.
				Uri pvWattApiString = new Uri(ServiceURL + "?api_key=" + PVWattsAPIKey + "&lat=" + Lat + "&lon=" + Long + "&system_capacity=" + DCCapacity + "&azimuth=" + azimuth + "&tilt=" + tilt + "&array_type=" + arrayType + "&module_type=" + moduleType + "&losses=" + losses + "&timeframe=monthly&dc_ac_ratio=" + DCtoACRatio + "&inv_eff=" + InverterEfficiency);
				// ServicePointManager settings apply to the whole process, so later connections
				// elsewhere also use TLS 1.2.
				ServicePointManager.Expect100Continue = true;
				ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
				HttpWebRequest request = WebRequest.Create(pvWattApiString) as HttpWebRequest;
				request.Method = "GET";
				request.ContentType = "text/xml";
				using (HttpWebResponse response = request.GetResponse() as HttpWebResponse)
				{
					XmlData = new StreamReader(response.GetResponseStream()).ReadToEnd();
				}
			}
			catch (WebException ex)
			{
				// An HTTP error status still carries the service's reply body. That body is
				// returned as data and parsed, so Errors can show the service's own message.
				if (ex.Response != null)
				{
					using (Stream stream = ex.Response.GetResponseStream())
					{
						using (StreamReader reader = new StreamReader(stream))
						{
							XmlData = reader.ReadToEnd();
						}
					}
				}
			}
			// Null means no reply body was received; exceptions other than WebException are not
			// caught and propagate out of the constructor.
			return XmlData;
		}
	}
}
