/*
 * Tests the BOM's CSV export and its price rules on the EGSolarApp singleton's document. NewBOM
 * starts a new document with two items and a 10% discount, and each test changes that BOM in
 * place. The export is compared exactly under the invariant culture, then checked again under
 * German.
 */
using System;
using System.Globalization;
using System.Linq;
using EGSolar;
using TormeLin;
using Xunit;

public class CSVAssemblyTests
{
    static EGSBOMDetails NewBOM()
    {
        // BlankLineItemIsFoundAndDeleted expects only P1 and R2 at its end, so a new document must
        // start with no line items.
        EGSolarApp.Instance().CreateNewDocument();
        EGSBOMDetails bom = EGSolarApp.Instance().TheDocument.BOM;
        bom.LineItems.Add(new EGSBomLineItem { PartName = "P1", PartDescription = "Panel", Quantity = 10, UnitPrice = 250 });
        bom.LineItems.Add(new EGSBomLineItem { PartName = "R2", PartDescription = "Rail", Quantity = 4, UnitPrice = 12.5 });
        bom.Discount = 10;
        return bom;
    }

    [Fact]
    public void ExportWritesProjectLineItemsAndDiscountSection()
    {
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        EGSBOMDetails bom = NewBOM();
        EGSolarApp.Instance().TheDocument.LocationDetails.Name = "Roof A";
        EGSolarApp.Instance().TheDocument.Currency = "EUR";

        string csv = new CSVAssembly().EGSBOMExportToCSV().ToString();

        // Net prices are 10 × 250 = 2500 and 4 × 12.5 = 50, the total is 2550, and 10% off gives
        // 2295.
        Assert.Equal(string.Join(Environment.NewLine,
            "Project name:, Roof A", "", "BOM line items:",
            "Part Number,Description,Quantity,Unit Price(EUR),Net Price(EUR)",
            "P1,Panel,10,250,2500", "R2,Rail,4,12.5,50", "", "Discount details:",
            "Project total, 2550", "Discount percent, 10", "Selling price, 2295", ""), csv);

        // Rounding up to a factor of 100 turns 2295 into 2300 and adds a Roundup factor line at
        // the end.
        bom.IsRoundingupRequired = true;
        bom.RoundingupFactor = 100;
        Assert.EndsWith("Selling price, 2300" + Environment.NewLine + "Roundup factor, 100" + Environment.NewLine,
            new CSVAssembly().EGSBOMExportToCSV().ToString());

        // A comma in a description or in a price keeps each value under its own header.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        bom.LineItems[1].PartDescription = "Rail, 2 m";
        csv = new CSVAssembly().EGSBOMExportToCSV().ToString();
        // Under de-DE the unit price is still written as 12.5, so the exported numbers don't
        // follow the German decimal comma.
        Assert.Contains(Environment.NewLine + "R2,\"Rail, 2 m\",4,12.5,50" + Environment.NewLine, csv);
        Assert.Contains("Roundup factor, 100", csv);
        Assert.Contains("Selling price, 2300", csv);
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
    }

    [Fact]
    public void SellingPriceAlreadyAMultipleIsNotRoundedUp()
    {
        EGSBOMDetails bom = NewBOM();
        bom.LineItems.RemoveAt(1);
        bom.LineItems[0].Quantity = 1;
        bom.LineItems[0].UnitPrice = 2.1;
        bom.Discount = 0;
        bom.IsRoundingupRequired = true;
        // One item at 2.1 with no discount: a plain ceiling of 2.1 / 0.7 would give 4 steps and
        // 2.8, so the expected 2.1 shows that an exact multiple is kept.
        bom.RoundingupFactor = 0.7;

        // 2.1 / 0.7 is 3.0000000000000004 in doubles.
        Assert.Equal(2.1, bom.SellingPrice, 9);
    }

    [Fact]
    public void BlankLineItemIsFoundAndDeleted()
    {
        EGSBOMDetails bom = NewBOM();
        Assert.False(bom.CheckIfBlankBOMLineItemExists());
        // A part name of a single space counts as blank even though quantity and price are set.
        bom.LineItems.Add(new EGSBomLineItem { PartName = " ", Quantity = 1, UnitPrice = 5 });
        Assert.True(bom.CheckIfBlankBOMLineItemExists());

        bom.DeleteEmptyBOMLineItem();

        Assert.Equal(new[] { "P1", "R2" }, bom.GetBOMLineItems().Select(i => i.PartName));
    }
}
