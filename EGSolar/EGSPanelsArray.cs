/*
 * Defines the value-compared identifier used across the project, an array's layout options and
 * placed panels, and the array itself. A new array gets a fresh GUID identity and a block name
 * built from it, has no panel type, faces azimuth 180, and is filled through its Set methods.
 * Clone gives the copy its own preference, spacing and instance objects, so it can be edited and
 * swapped in through EGSolarDocument.ReplacePanelArray while the original stays as it was.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using MathNet.Spatial.Euclidean;

namespace EGSolar
{
    /// <summary>
    /// Identifier compared by value; NullID (empty value) means "none".
    /// </summary>
    public class EGID
    {
        public static readonly EGID NullID = new EGID("");

        public EGID()
        {
            Value = "";
        }

        public EGID(string value)
        {
            Value = value;
        }

        [XmlText]
        public string Value { get; set; }

        public static EGID NewID()
        {
            return new EGID(Guid.NewGuid().ToString());
        }

        /// <summary>
        /// Two null references are equal and one null is not; otherwise the values are compared as
        /// strings, so two separate EGID("a") objects are equal.
        /// </summary>
        public static bool operator ==(EGID a, EGID b)
        {
            if (ReferenceEquals(a, b))
            {
                return true;
            }
            if (ReferenceEquals(a, null) || ReferenceEquals(b, null))
            {
                return false;
            }
            return a.Value == b.Value;
        }

        public static bool operator !=(EGID a, EGID b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            // An argument that is not an EGID becomes null through the cast and so compares
            // unequal to this.
            return this == (obj as EGID);
        }

        public override int GetHashCode()
        {
            // Hashes the same string that equality compares, so equal IDs hash equal; a null Value
            // hashes like an empty one.
            return (Value ?? "").GetHashCode();
        }

        public override string ToString()
        {
            return Value;
        }
    }

    public class EGSPlacementPreference
    {
        public bool IsPLStaggered { get; set; }
        public bool IsPPFlat { get; set; }
        public bool IsPPTiltFaceAzimuth { get; set; }
    }

    public class EGSPanelSpacing
    {
        public double RowSpacing { get; set; }
        public double ColumnSpacing { get; set; }
    }

    /// <summary>
    /// One placed panel, in world coordinates.
    /// </summary>
    public class EGSPanelInstance
    {
        public EGSPanelInstance()
        {
        }

        public EGSPanelInstance(EGID specId, Point3D loc, UnitVector3D widthDir, UnitVector3D heightDir)
        {
            PanelSpecId = specId;
            Location3D = loc;
            UnitWidthDir = widthDir;
            UnitHeightDir = heightDir;
        }

        public EGID PanelSpecId { get; set; }
        public Point3D Location3D { get; set; }
        public UnitVector3D UnitWidthDir { get; set; }
        public UnitVector3D UnitHeightDir { get; set; }
        /// <summary>
        /// Width along +X and height along +Y give a normal along +Z.
        /// </summary>
        public UnitVector3D UnitNormalDir => UnitWidthDir.CrossProduct(UnitHeightDir);
    }

    /// <summary>
    /// A panel array; its invariant name is also the name of its drawing block.
    /// </summary>
    public class EGSPanelsArray
    {
        public EGSPanelsArray()
        {
            Id = EGID.NewID();
            InvariantName = "EGArray_" + Id.Value;
            if (EGSolarApp.Instance().TrialMode)
            {
                InvariantName += EGSolarApp.Instance().m_strTrialMarker;
            }
            // There is no panel type until SetPanelSpecID is called; NullID equals any EGID whose
            // value is empty.
            PanelSpecId = EGID.NullID;
            AzimuthDeg = 180;
            PlacementPref = new EGSPlacementPreference();
            PanelSpacing = new EGSPanelSpacing();
            AllInstances = new List<EGSPanelInstance>();
        }

        public EGID Id { get; set; }
        public string InvariantName { get; set; }
        public EGID PanelSpecId { get; set; }
        public double TiltDeg { get; set; }
        public double AzimuthDeg { get; set; }
        public EGSPlacementPreference PlacementPref { get; set; }
        public EGSPanelSpacing PanelSpacing { get; set; }
        public Point3D Location3D { get; set; }
        public List<EGSPanelInstance> AllInstances { get; set; }

        [XmlIgnore]
        public int PanelCount => AllInstances.Count;

        public void SetPanelSpecID(EGID id)
        {
            PanelSpecId = id;
        }

        public void SetPanelInstances(IEnumerable<EGSPanelInstance> instances)
        {
            AllInstances = instances.ToList();
        }

        public void SetTiltDeg(double tilt)
        {
            TiltDeg = tilt;
        }

        public void SetAzimuthDeg(double azimuth)
        {
            AzimuthDeg = azimuth;
        }

        /// <summary>
        /// Deep copy that keeps Id and InvariantName, so it can replace this array. In trial mode the
        /// copy's name carries the trial marker, so a save erases its model.
        /// </summary>
        public object Clone()
        {
            // MemberwiseClone copies every field as it stands, so Id and PanelSpecId refer to the
            // same EGID objects as the original. The lines below replace the shared preference,
            // spacing and instance list; otherwise, edits through the copy would change the
            // original.
            EGSPanelsArray copy = (EGSPanelsArray)MemberwiseClone();
            // The Contains test keeps the marker from being appended a second time when an array
            // already named in trial mode is cloned.
            if (EGSolarApp.Instance().TrialMode && !InvariantName.Contains(EGSolarApp.Instance().m_strTrialMarker))
            {
                copy.InvariantName += EGSolarApp.Instance().m_strTrialMarker;
            }
            copy.PlacementPref = new EGSPlacementPreference { IsPLStaggered = PlacementPref.IsPLStaggered, IsPPFlat = PlacementPref.IsPPFlat, IsPPTiltFaceAzimuth = PlacementPref.IsPPTiltFaceAzimuth };
            copy.PanelSpacing = new EGSPanelSpacing { RowSpacing = PanelSpacing.RowSpacing, ColumnSpacing = PanelSpacing.ColumnSpacing };
            // Each instance is rebuilt from its fields, so the copy's instances can be edited
            // without touching the original's.
            copy.AllInstances = AllInstances.Select(p => new EGSPanelInstance(p.PanelSpecId, p.Location3D, p.UnitWidthDir, p.UnitHeightDir)).ToList();
            return copy;
        }
    }
}
