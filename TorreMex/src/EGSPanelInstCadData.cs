/*
 * Holds where one panel sits in the drawing: its spec, corner point, and width and normal
 * directions scaled to length one, with the height direction derived from those two.
 * GetPanelBoundary uses the spec's width and height along these directions to build the panel's
 * outline.
 */
using Teigha.DatabaseServices;
using Teigha.Geometry;
using EGSolar;

namespace TorreMex
{

    public class EGSPanelInstCadData
    {
        public EGSPanelInstCadData(EGSPanelSpec pSpec, Point3d loc, Vector3d wdir, Vector3d nor)
        {
            PanelSpec = pSpec;
            PanelLoc = loc;
            UnitWidthDir = wdir / wdir.Length;
            UnitNormal = nor / nor.Length;
            // For example, width along X and normal along Z give Z × X = +Y, so the outline runs
            // counterclockwise when seen from the normal side.
            UnitHeightDir = UnitNormal.CrossProduct(UnitWidthDir);
        }

        public Point3d PanelLoc { get; private set; }
        public Vector3d UnitWidthDir { get; private set; }
        public Vector3d UnitNormal { get; private set; }
        public Vector3d UnitHeightDir { get; private set; }
        public EGSPanelSpec PanelSpec { get; private set; }

        public Point3dCollection GetPanelBoundary()
        {
            Point3dCollection ptColl = new Point3dCollection();

            Vector3d vpw = UnitWidthDir * PanelSpec.Width;
            Vector3d vph = UnitHeightDir * PanelSpec.Height;
            Point3d ptw = PanelLoc + vpw;
            Point3d pth = ptw + vph;
            Point3d pthh = pth - vpw;

            ptColl.Add(PanelLoc);
            ptColl.Add(ptw);
            ptColl.Add(pth);
            ptColl.Add(pthh);
            // Repeating the start point closes the outline: five points for four edges.
            ptColl.Add(PanelLoc);
            return ptColl;
        }
    }
}
