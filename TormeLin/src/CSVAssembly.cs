/*
 * Builds a comma-separated text export of the current document's bill of materials. The export has
 * a project name row, a header row with one row per BOM line item, and a block of total, discount
 * and selling price rows. EGSBOMExportToCSV is the entry point: it appends each section in a fixed
 * order to one StringBuilder and returns it to the caller.
 */
using EGSolar;
using System.Globalization;
using System.Text;

namespace TormeLin
{
    public class CSVAssembly
    {
        /// <summary>
        /// Evaluated again on every access, so each use reads the BOM of whatever document is open
        /// at that moment.
        /// </summary>
        EGSBOMDetails CurrentBOM => EGSolarApp.Instance().TheDocument.BOM;



        void GetBOMData(StringBuilder sb)
        {
            string currency = EGSolarApp.Instance().TheDocument.Currency;
            string unitprice = "Unit Price(" + currency + ")";
            string netprice = "Net Price(" + currency + ")";
            string s = string.Format("{0},{1},{2},{3},{4}", "Part Number", "Description", "Quantity", unitprice, netprice);
            sb.AppendLine(s);
            foreach (EGSBomLineItem item in CurrentBOM.GetBOMLineItems())
            {
                // Invariant culture keeps '.' as the decimal separator, so prices are not written
                // with a comma that would split them across columns. The net price is worked out
                // here, for example quantity 3 at unit price 4 gives 12.
                string newLineItem = string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3},{4}",
                    CSVField(item.PartName),
                    CSVField(item.PartDescription),
                    item.Quantity,
                    item.UnitPrice,
                    item.Quantity * item.UnitPrice
                    );
                sb.AppendLine(newLineItem);
            }

        }

        public StringBuilder EGSBOMExportToCSV()
        {
            StringBuilder sb = new StringBuilder();
            AddProjectname(sb);
            sb.AppendLine("");
            sb.AppendLine("BOM line items:");
            GetBOMData(sb);

            sb.AppendLine("");
            sb.AppendLine("Discount details:");
            GetDiscountData(sb);
            return sb;
        }

        void AddProjectname(StringBuilder sb)
        {
            string prjName = EGSolarApp.Instance().TheDocument.LocationDetails.Name;
            // The label and the project name share one row, separated by a comma and a space.
            string prjNameLine = string.Format("{0}, {1}", "Project name:", prjName);
            sb.AppendLine(prjNameLine);
        }

        private void GetDiscountData(StringBuilder sb)
        {
            var total = string.Format(CultureInfo.InvariantCulture, "{0}, {1}", "Project total", CurrentBOM.TotalPrice);
            sb.AppendLine(total);
            var discount = string.Format(CultureInfo.InvariantCulture, "{0}, {1}", "Discount percent", CurrentBOM.Discount);
            sb.AppendLine(discount);
            var Sprice = string.Format(CultureInfo.InvariantCulture, "{0}, {1}", "Selling price", CurrentBOM.SellingPrice);
            sb.AppendLine(Sprice);
            // The roundup row is written only when rounding is enabled, so this block has three or
            // four rows.
            if (CurrentBOM.IsRoundingupRequired) {
                var roundup = string.Format(CultureInfo.InvariantCulture, "{0}, {1}", "Roundup factor", CurrentBOM.RoundingupFactor);
                sb.AppendLine(roundup);
            }
        }

        /// <summary>
        /// Quotes a text field that holds a comma, quote or line break, doubling its quotes, so it
        /// stays one column.
        /// </summary>
        static string CSVField(string text)
        {
            // A null text is returned unchanged. For example, a"b,c comes back as "a""b,c".
            if (text != null && text.IndexOfAny(new[] { ',', '"', '\r', '\n' }) >= 0)
            {
                return "\"" + text.Replace("\"", "\"\"") + "\"";
            }
            return text;
        }
    }
}
