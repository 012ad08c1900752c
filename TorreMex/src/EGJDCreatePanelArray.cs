/*
 * Carries data for the panel-array jig: the array, planes and boundary points are set beforehand,
 * and the jig step writes the generated panel boundaries back into PanelInstCadData.
 */
using EGSolar;
using ERXBase;
using System.Collections.Generic;
using Teigha.Geometry;

namespace TorreMex
{
    class EGJDCreatePanelArray : ERXJigData
    {
        public Plane SolarPlane { get; internal set; }
        public EGSPanelsArray PanelArray { get; internal set; }
        public List<EGSPanelInstCadData> PanelInstCadData { get; internal set; }
        public IEnumerable<Point3d> BoundingPoints { get; internal set; }
        public Plane SupportPlane { get; internal set; }
        public Plane PanelPlacementPlane { get; internal set; }
        public IEnumerable<IEnumerable<Point3d>> BoundingPointsLst { get; internal set; }
    }
}
