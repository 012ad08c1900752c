/*
 * Poly turns flat x, y pairs into a polygon. Each test builds a calculator for a roof and checks
 * the lower-left corners it returns from a start point.
 */
using System.Linq;
using EGSolar;
using MathNet.Spatial.Euclidean;
using Xunit;

public class EGSPanelCalculatorTests
{
    static Polygon2D Poly(params double[] xy)
    {
        return new Polygon2D(Enumerable.Range(0, xy.Length / 2).Select(i => new Point2D(xy[2 * i], xy[2 * i + 1])));
    }

    static readonly Polygon2D Roof = Poly(0, 0, 10, 0, 10, 5, 0, 5);

    [Fact]
    public void LayoutKeepsPanelsWhollyInsideTheBoundary()
    {
        EGSPanelCalculator calc = new EGSPanelCalculator(Roof, 2, 1, 1, 0, false);

        var pts = calc.CalculatePanelLocationsLL(new Point2D(0.5, 0)).ToList();

        // Starting at 0.5, the columns repeat every 2 and stop at 6.5, one step short of 8.5, and
        // the rows repeat every 2 up to 4: 4 × 3 = 12.
        Assert.Equal(12, pts.Count);
        Assert.Equal(new[] { 0.5, 2.5, 4.5, 6.5 }, pts.Select(p => p.X).Distinct().OrderBy(x => x));
        Assert.Equal(new[] { 0.0, 2.0, 4.0 }, pts.Select(p => p.Y).Distinct().OrderBy(y => y));
    }

    [Fact]
    public void LayoutWithObstructionDropsPanelsOverlappingIt()
    {
        Point2D[] chimney = { new Point2D(4.5, 1.5), new Point2D(5.5, 1.5), new Point2D(5.5, 2.5), new Point2D(4.5, 2.5) };
        EGSPanelCalculator calc = new EGSPanelCalculator(Roof, 2, 1, 1, 0, false, chimney);

        var pts = calc.CalculatePanelLocationsLLTest(new Point2D(0, 0)).ToList();

        // From 0, 0 the clear roof holds 5 × 3 = 15 panels, and the chimney at 4.5..5.5 by
        // 1.5..2.5 meets only the one at 4, 2.
        Assert.Equal(14, pts.Count);
        Assert.DoesNotContain(new Point2D(4, 2), pts);
        Assert.Equal(15, new EGSPanelCalculator(Roof, 2, 1, 1, 0, false, new Point2D[0]).CalculatePanelLocationsLLTest(new Point2D(0, 0)).Count());
    }

    [Fact]
    public void PanelCrossingANotchIsDroppedThoughItsCornersAreInside()
    {
        // U-shaped roof: a notch x 6..7 reaches down to y 1.
        Polygon2D roof = Poly(0, 0, 9, 0, 9, 3, 7, 3, 7, 1, 6, 1, 6, 3, 0, 3);
        EGSPanelCalculator calc = new EGSPanelCalculator(roof, 8, 0.5, 1, 0, false);

        var pts = calc.CalculatePanelLocationsLL(new Point2D(0.5, 0)).ToList();

        // Only the first row stays, below the notch's bottom at y 1. A higher row from 0.5 to 8.5
        // would have its corners inside the roof yet cross x 6..7.
        Assert.Equal(new[] { new Point2D(0.5, 0) }, pts);
    }

    [Fact]
    public void StaggeredOddRowsShiftByHalfAColumnStep()
    {
        EGSPanelCalculator calc = new EGSPanelCalculator(Poly(0, 0, 10, 0, 10, 3, 0, 3), 2, 1, 0, 0, true);

        var pts = calc.CalculatePanelLocationsLL(new Point2D(0, 1)).ToList();

        // Rows spread both ways from the start row at y 1, which holds x 0..8. The rows at y 0 and
        // y 2 shift by 1 and fit four panels, since one at 9 would pass x 10.
        Assert.Equal(new[] { 1.0, 3, 5, 7 }, pts.Where(p => p.Y == 0).Select(p => p.X).OrderBy(x => x));
        Assert.Equal(new[] { 0.0, 2, 4, 6, 8 }, pts.Where(p => p.Y == 1).Select(p => p.X).OrderBy(x => x));
        Assert.Equal(4, pts.Count(p => p.Y == 2));
    }
}
