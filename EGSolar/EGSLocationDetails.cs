/*
 * Holds the project's name, latitude, longitude and the drawing direction taken as north, with a
 * snapshot pair for undo. North starts as +Y of the drawing and can be replaced through
 * SetGeograhicNorth. East is derived from north on each call rather than stored, so it always
 * follows the current north.
 */
using MathNet.Spatial.Euclidean;

namespace EGSolar
{
    /// <summary>
    /// Project name, site and geographic north (a horizontal direction in the drawing).
    /// </summary>
    public class EGSLocationDetails
    {
        public EGSLocationDetails()
        {
            GeograhicNorth = new Vector3D(0, 1, 0);
        }

        public string Name { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public Vector3D GeograhicNorth { get; set; }

        /// <summary>
        /// North turned 90 degrees clockwise about Z.
        /// </summary>
        public Vector3D GetGeographicEast()
        {
            // North (0, 1, 0) gives east (1, 0, 0), and north (1, 0, 0) gives (0, -1, 0); any Z of
            // north is dropped.
            return new Vector3D(GeograhicNorth.Y, -GeograhicNorth.X, 0);
        }

        public void SetGeograhicNorth(Vector3D north)
        {
            GeograhicNorth = north;
        }

        public EGSLocationDetailsMemento SaveMemento()
        {
            return new EGSLocationDetailsMemento { Name = Name, Latitude = Latitude, Longitude = Longitude, North = GeograhicNorth };
        }

        public void RestoreMemento(EGSLocationDetailsMemento m)
        {
            Name = m.Name;
            Latitude = m.Latitude;
            Longitude = m.Longitude;
            GeograhicNorth = m.North;
        }
    }

    public class EGSLocationDetailsMemento
    {
        internal string Name;
        internal double Latitude;
        internal double Longitude;
        internal Vector3D North;
    }

    public class EGSLocationDetailsCaretaker
    {
        public EGSLocationDetailsMemento Memento { get; set; }
    }
}
