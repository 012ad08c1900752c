// Stand-in for the PVWatts web service: answers GET *.xml with a monthly reply computed from a clear-sky model.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace PVWatts
{
    public class PVWattsServer : IDisposable
    {
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        private static readonly int[] MonthDays = { 31, 28, 31, 30, 31, 30, 31, 31, 30, 31, 30, 31 };
        private readonly HttpListener m_Listener = new HttpListener();

        public PVWattsServer(int port)
        {
            m_Listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        }

        public void Start()
        {
            m_Listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            m_Listener.Close();
        }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext ctx;
                try
                {
                    ctx = m_Listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                int status = 404;
                string body = "";
                if (ctx.Request.HttpMethod == "GET" && ctx.Request.Url.AbsolutePath.EndsWith(".xml"))
                {
                    status = Answer(ctx.Request.QueryString, out XElement reply);
                    body = reply.ToString();
                }
                byte[] bytes = Encoding.UTF8.GetBytes(body);
                ctx.Response.StatusCode = status;
                ctx.Response.ContentType = "text/xml; charset=utf-8";
                ctx.Response.ContentLength64 = bytes.Length;
                ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                ctx.Response.Close();
            }
        }

        // name, lowest, highest, default (NaN: required); azimuth stays below 360 and dc_ac_ratio above 0.
        private static readonly (string Name, double Min, double Max, double Default)[] Params =
        {
            ("lat", -90, 90, double.NaN), ("lon", -180, 180, double.NaN),
            ("system_capacity", 0.05, 500000, double.NaN), ("azimuth", 0, 360, double.NaN),
            ("tilt", 0, 90, double.NaN), ("array_type", 0, 4, double.NaN), ("module_type", 0, 2, double.NaN),
            ("losses", -5, 99, double.NaN), ("dc_ac_ratio", 0, double.MaxValue, 1.2), ("inv_eff", 90, 99.5, 96),
        };

        /// <summary>
        /// Builds the reply for one query and returns its HTTP status.
        /// </summary>
        private static int Answer(NameValueCollection query, out XElement reply)
        {
            XElement inputs = new XElement("inputs", query.AllKeys.Where(k => k != null && k != "api_key").Select(k => new XElement(k, query[k])));
            reply = new XElement("response", inputs);
            if (string.IsNullOrEmpty(query["api_key"]))
            {
                reply.Add(Error("No api_key was supplied."));
                return 403;
            }
            var p = new Dictionary<string, double>();
            foreach (var d in Params)
            {
                string text = query[d.Name];
                double v = d.Default;
                if (string.IsNullOrEmpty(text) ? double.IsNaN(v) : !double.TryParse(text, NumberStyles.Float, Inv, out v))
                {
                    reply.Add(Error(d.Name + " must be a number."));
                    return 422;
                }
                if (v < d.Min || v > d.Max || (d.Name == "azimuth" && v == 360) || (d.Name == "dc_ac_ratio" && v == 0))
                {
                    reply.Add(Error(d.Name + "=" + text + " is out of range."));
                    return 422;
                }
                p[d.Name] = v;
            }
            // A query without timeframe gets 422 here, whereas PVWatts treats timeframe as
            // optional with monthly as its default, and it also offers hourly output, which this
            // server never returns.
            if (query["timeframe"] != "monthly")
            {
                reply.Add(Error("timeframe must be monthly."));
                return 422;
            }
            XElement dc = new XElement("dcmonthly"), ac = new XElement("acmonthly"), sol = new XElement("solradmonthly");
            for (int m = 0; m < 12; m++)
            {
                // Each month here comes from one clear-sky day at its middle, scaled by the
                // month's length, with no weather data, unlike PVWatts, which simulates each hour
                // of a typical meteorological year for the site.
                Month(m, p, out double rad, out double dcDay, out double acDay);
                sol.Add(new XElement("solradmonthly", rad.ToString("0.####", Inv)));
                dc.Add(new XElement("dcmonthly", (dcDay * MonthDays[m]).ToString("0.###", Inv)));
                ac.Add(new XElement("acmonthly", (acDay * MonthDays[m]).ToString("0.###", Inv)));
            }
            // station_info echoes the requested lat and lon, whereas PVWatts reports the location
            // of the weather data it used.
            reply.Add(new XElement("errors"), new XElement("warnings"), new XElement("version", "stand-in"),
                new XElement("station_info", new XElement("lat", p["lat"].ToString(Inv)), new XElement("lon", p["lon"].ToString(Inv))),
                new XElement("outputs", dc, ac, sol));
            return 200;
        }

        private static XElement[] Error(string message)
        {
            return new[] { new XElement("errors", new XElement("error", message)), new XElement("warnings"), new XElement("version", "stand-in") };
        }

        /// <summary>
        /// Clear-sky sums for the month's middle day: radiation on the plane (kWh/m²), DC and AC energy (kWh).
        /// </summary>
        private static void Month(int month, Dictionary<string, double> p, out double rad, out double dc, out double ac)
        {
            double rd = Math.PI / 180;
            int day = MonthDays.Take(month).Sum() + 15;
            double decl = 23.45 * rd * Math.Sin(2 * Math.PI * (284 + day) / 365.0);
            double lat = p["lat"] * rd, tilt = p["tilt"] * rd, az = p["azimuth"] * rd;
            // Plane normal in east, north, up; azimuth is the compass bearing it faces.
            double ne = Math.Sin(tilt) * Math.Sin(az), nn = Math.Sin(tilt) * Math.Cos(az), nu = Math.Cos(tilt);
            double derate = 1 - p["losses"] / 100, acLimit = p["system_capacity"] / p["dc_ac_ratio"];
            rad = dc = ac = 0;
            for (int h = 0; h < 24; h++)
            {
                double w = (h + 0.5 - 12) * 15 * rd;
                double se = -Math.Cos(decl) * Math.Sin(w);
                double sn = Math.Cos(lat) * Math.Sin(decl) - Math.Sin(lat) * Math.Cos(decl) * Math.Cos(w);
                double su = Math.Sin(lat) * Math.Sin(decl) + Math.Cos(lat) * Math.Cos(decl) * Math.Cos(w);
                if (su <= 0.01)
                {
                    continue;
                }
                double beam = 1367 * Math.Pow(0.7, Math.Pow(1 / su, 0.678));
                double diffuse = 0.1 * beam;
                double cosInc = Math.Max(0, se * ne + sn * nn + su * nu);
                double poa = beam * cosInc + diffuse * (1 + nu) / 2 + 0.2 * (beam * su + diffuse) * (1 - nu) / 2;
                double hourDC = p["system_capacity"] * poa / 1000 * derate;
                rad += poa / 1000;
                dc += hourDC;
                ac += Math.Min(hourDC * p["inv_eff"] / 100, acLimit);
            }
        }
    }
}
