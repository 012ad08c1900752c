/*
 * Holds a project's bill of materials, computes its prices and keeps undo snapshots of it.
 * TotalPrice sums quantity times unit price, and SellingPrice takes the discount off that sum and
 * may round it up. SaveMemento and RestoreMemento copy every line item in both directions, so
 * later edits to the list do not change a snapshot and one snapshot can be restored more than
 * once; the caretaker holds a single snapshot.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace EGSolar
{
    public class EGSBomLineItem
    {
        public string PartName { get; set; }
        public string PartDescription { get; set; }
        public int Quantity { get; set; }
        public double UnitPrice { get; set; }
    }

    /// <summary>
    /// Bill of materials: line items, discount percent and optional rounding up of the selling
    /// price.
    /// </summary>
    public class EGSBOMDetails
    {
        public EGSBOMDetails()
        {
            LineItems = new List<EGSBomLineItem>();
        }

        public List<EGSBomLineItem> LineItems { get; set; }
        public double Discount { get; set; }
        public bool IsRoundingupRequired { get; set; }
        public double RoundingupFactor { get; set; }

        /// <summary>
        /// An empty list gives 0; quantity 3 at 12.5 plus 1 at 5 gives 42.5.
        /// </summary>
        public double TotalPrice => LineItems.Sum(i => i.Quantity * i.UnitPrice);

        /// <summary>
        /// Total less the discount, rounded up to a multiple of RoundingupFactor when rounding is
        /// on.
        /// </summary>
        public double SellingPrice
        {
            get
            {
                // Discount is a percent: a total of 200 with Discount 15 gives 200 - 30 = 170.
                double price = TotalPrice - TotalPrice * Discount / 100;
                // A zero or negative factor skips rounding; with factor 25, 170 / 25 = 6.8 goes up
                // to 7, giving 175.
                if (IsRoundingupRequired && RoundingupFactor > 0)
                {
                    // Rounding the quotient first keeps 2.1 / 0.7 = 3.0000000000000004 from going up a step.
                    price = Math.Ceiling(Math.Round(price / RoundingupFactor, 6)) * RoundingupFactor;
                }
                return price;
            }
        }

        public IEnumerable<EGSBomLineItem> GetBOMLineItems()
        {
            return LineItems;
        }

        public bool CheckIfBlankBOMLineItemExists()
        {
            // A line whose PartName is null, empty or only whitespace counts as blank.
            return LineItems.Any(i => string.IsNullOrWhiteSpace(i.PartName));
        }

        public void DeleteEmptyBOMLineItem()
        {
            // Removes every line that CheckIfBlankBOMLineItemExists would count as blank.
            LineItems.RemoveAll(i => string.IsNullOrWhiteSpace(i.PartName));
        }

        public EGSBOMDetailsMemento SaveMemento()
        {
            return new EGSBOMDetailsMemento
            {
                LineItems = CopyItems(LineItems),
                Discount = Discount,
                IsRoundingupRequired = IsRoundingupRequired,
                RoundingupFactor = RoundingupFactor
            };
        }

        public void RestoreMemento(EGSBOMDetailsMemento m)
        {
            // The list itself is kept, since the dialog is bound to it.
            LineItems.Clear();
            LineItems.AddRange(CopyItems(m.LineItems));
            Discount = m.Discount;
            IsRoundingupRequired = m.IsRoundingupRequired;
            RoundingupFactor = m.RoundingupFactor;
        }

        private static List<EGSBomLineItem> CopyItems(IEnumerable<EGSBomLineItem> items)
        {
            return items.Select(i => new EGSBomLineItem { PartName = i.PartName, PartDescription = i.PartDescription, Quantity = i.Quantity, UnitPrice = i.UnitPrice }).ToList();
        }
    }

    public class EGSBOMDetailsMemento
    {
        internal List<EGSBomLineItem> LineItems;
        internal double Discount;
        internal bool IsRoundingupRequired;
        internal double RoundingupFactor;
    }

    public class EGSBOMDetailsCareTaker
    {
        public EGSBOMDetailsMemento Memento { get; set; }
    }
}
