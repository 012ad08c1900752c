/*
 * Describes a picked item as a path of four entries (instance, run, bay and frame), each carrying
 * an id string, a transform and a drawing object id. The path combines transforms from the
 * instance down to the bay or frame, chooses between frame and bay for indexing, and builds
 * object-id paths for highlighting. An entry counts as empty when its id string is null or empty,
 * and Empty yields such an entry with an identity transform and a null object id.
 */
using EGSolar;
using System;
using System.Collections.Generic;
using System.Linq;
using Teigha.DatabaseServices;
using Teigha.Geometry;

namespace TorreMex
{
    public class EGSelectedEntityPath
    {
        public EGSelectedEntityPath(PESelectedEntityEntry instEntr, PESelectedEntityEntry runEntr, PESelectedEntityEntry bayEntr, PESelectedEntityEntry frEntr)
        {
            InstEntry = instEntr;
            RunEntry = runEntr;
            BayEntry = bayEntr;
            FrameEntry = frEntr;
        }
        public PESelectedEntityEntry InstEntry { get; private set; }
        public PESelectedEntityEntry RunEntry { get; private set; }
        public PESelectedEntityEntry BayEntry { get; private set; }
        public PESelectedEntityEntry FrameEntry { get; private set; }
        /// <summary>
        /// The final Transformation to current bay
        /// </summary>
        public Matrix3d BayTransform
        {
            // With a null bay entry, the result is the default all-zero matrix rather than
            // identity. An Empty bay entry is not null and contributes identity, so the result
            // then equals instance times run.
            get
            {
                Matrix3d transform = new Matrix3d();
                if (BayEntry != null)
                {
                    // Teigha matrices act on column vectors, so the bay transform is applied to a
                    // point first, then the run's, then the instance's.
                    transform = InstEntry.Transform * RunEntry.Transform * BayEntry.Transform;
                }
                return transform;
            }
        }
        /// <summary>
        /// The final Transformation to current Frame
        /// </summary>
        public Matrix3d FrameTransform
        {
            get
            {
                Matrix3d transform = new Matrix3d();
                if (FrameEntry != null)
                {
                    // Same composition as BayTransform, with the frame's transform applied
                    // innermost.
                    transform = InstEntry.Transform * RunEntry.Transform  * FrameEntry.Transform;
                }
                return transform;
            }
        }

        public bool GetIsMinusside()
        {
            Matrix3d transf = Matrix3d.Identity;
            if (!BayEntry.IsEmpty)
            {
                transf = BayTransform;
            }
            else if (!FrameEntry.IsEmpty)
            {
                transf = FrameTransform;
            }
            return false;
        }

        public int GetIndex()
        {
            int Index = -1;
            // The frame takes precedence over the bay, and the result is -1 when both are empty.
            if (!FrameEntry.IsEmpty)
            {
                Index = GetIndexFrom(FrameEntry.Transform);
            }
            else if (!BayEntry.IsEmpty)
            {
                Index = GetIndexFrom(BayEntry.Transform);
            }
            return Index;
        }
        private int GetIndexFrom(Matrix3d transform)
        {
            return -1;
        }
        public ObjectId[] GetHighlightPathBay()
        {
            var Path = new List<ObjectId>();
            // Ordered from run to bay, outer to inner; an Empty entry contributes ObjectId.Null.
            Path.Add(RunEntry.ObjId);
            Path.Add(BayEntry.ObjId);
            return Path.ToArray();
        }

        public ObjectId[] GetHighlightPathFrame()
        {
            var Path = new List<ObjectId>();
            // Ordered from run to frame, outer to inner, matching the bay path.
            Path.Add(RunEntry.ObjId);
            Path.Add(FrameEntry.ObjId);
            return Path.ToArray();
        }
    }
    public class PESelectedEntityEntry
    {
        public PESelectedEntityEntry(string peEntId, Matrix3d mat, ObjectId objid)
        {
            this.PEEntityId = peEntId;
            this.Transform = mat;
            this.ObjId = objid;
        }
        /// <summary>
        /// Returns a new instance on each read.
        /// </summary>
        public static PESelectedEntityEntry Empty
        {
            get { return new PESelectedEntityEntry("", Matrix3d.Identity, ObjectId.Null); }
        }
        public bool IsEmpty
        {
            get
            {
                // Only the id string decides emptiness; the transform and object id are ignored,
                // so a null id also counts as empty.
                return String.IsNullOrEmpty(PEEntityId);
            }
        }
        public string PEEntityId
        {
            get;
            private set;
        }
        public Matrix3d Transform
        {
            get;
            private set;
        }
        public ObjectId ObjId
        {
            get;
            private set;
        }
    }
}
