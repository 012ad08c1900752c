/*
 * Static helpers that read and change the active drawing's database: they look up, create, insert
 * and erase block definitions and references, read the invariant-name xdata, and build box solids.
 * Each public method opens its own transaction and commits when it writes; read-only lookups are
 * disposed without a commit. Callers shape a solid with CreateSolidBlock, add it to a block with
 * AppendSolidEntity, then place that block with one of the insert methods.
 */
using Bricscad.ApplicationServices;
using Teigha.DatabaseServices;
using Teigha.Geometry;

namespace ERXBase
{
    /// <summary>
    /// Block and entity work on the active drawing, each in its own transaction.
    /// </summary>
    public static class ERXBcadHelper
    {
        /// <summary>
        /// Resolved on each access, so every call works on whichever document is active at that
        /// moment.
        /// </summary>
        private static Database Db => Application.DocumentManager.MdiActiveDocument.Database;

        /// <summary>Sends Escape to the command line, ending any prompt still waiting for the user.</summary>
        public static void CancelLastBricsCADInteraction()
        {
            // Two Escape characters are sent, with the command not echoed to the command line.
            Application.DocumentManager.MdiActiveDocument.SendStringToExecute("\x1B\x1B", true, false, false);
        }

        public static string GetInvarientNameFromObjId(ObjectId id)
        {
            using (Transaction tr = Db.TransactionManager.StartTransaction())
            {
                // Returns null when the object carries no xdata under the invariant-name key.
                return ERXXDataHelper.GetXData(tr.GetObject(id, OpenMode.ForRead), ERXXDataHelper.EGInvariantName);
            }
        }

        /// <summary>The block definition with that name, or ObjectId.Null.</summary>
        public static ObjectId GetBlockByName(string name)
        {
            using (Transaction tr = Db.TransactionManager.StartTransaction())
            {
                var table = (BlockTable)tr.GetObject(Db.BlockTableId, OpenMode.ForRead);
                return table.Has(name) ? table[name] : ObjectId.Null;
            }
        }

        public static ObjectId CreateEmptyBlock(string name)
        {
            using (Transaction tr = Db.TransactionManager.StartTransaction())
            {
                var table = (BlockTable)tr.GetObject(Db.BlockTableId, OpenMode.ForWrite);
                var block = new BlockTableRecord { Name = name };
                ObjectId id = table.Add(block);
                // The new record must be registered with the transaction, and the commit makes it
                // permanent; disposing without the commit would undo the addition.
                tr.AddNewlyCreatedDBObject(block, true);
                tr.Commit();
                return id;
            }
        }

        public static ObjectId InsertBlockInModelSpace(ObjectId block, Matrix3d transform)
        {
            using (Transaction tr = Db.TransactionManager.StartTransaction())
            {
                var table = (BlockTable)tr.GetObject(Db.BlockTableId, OpenMode.ForRead);
                ObjectId id = InsertBlock(tr, table[BlockTableRecord.ModelSpace], block, transform);
                tr.Commit();
                return id;
            }
        }

        public static void InsertBlock(ObjectId parentBlock, ObjectId childBlock, Matrix3d transform)
        {
            using (Transaction tr = Db.TransactionManager.StartTransaction())
            {
                InsertBlock(tr, parentBlock, childBlock, transform);
                tr.Commit();
            }
        }

        private static ObjectId InsertBlock(Transaction tr, ObjectId parentBlock, ObjectId childBlock, Matrix3d transform)
        {
            var parent = (BlockTableRecord)tr.GetObject(parentBlock, OpenMode.ForWrite);
            // The reference starts at the origin with no rotation or scale, so the transform alone
            // places it; for example, Matrix3d.Displacement by (10, 0, 0) puts the insertion point
            // at (10, 0, 0).
            var reference = new BlockReference(Point3d.Origin, childBlock);
            reference.TransformBy(transform);
            ObjectId id = parent.AppendEntity(reference);
            tr.AddNewlyCreatedDBObject(reference, true);
            // Does not commit; the public overloads commit the shared transaction.
            return id;
        }

        /// <summary>Erases the object; a block definition's references in every block go first.</summary>
        public static void EraseEntity(ObjectId id)
        {
            using (Transaction tr = Db.TransactionManager.StartTransaction())
            {
                DBObject obj = tr.GetObject(id, OpenMode.ForWrite);
                if (obj is BlockTableRecord)
                {
                    // Every block record, including model space and paper space, is scanned for
                    // references to the definition; each reference is opened for read and upgraded
                    // only when it matches.
                    foreach (ObjectId blockId in (BlockTable)tr.GetObject(Db.BlockTableId, OpenMode.ForRead))
                    {
                        foreach (ObjectId entId in (BlockTableRecord)tr.GetObject(blockId, OpenMode.ForRead))
                        {
                            var reference = tr.GetObject(entId, OpenMode.ForRead) as BlockReference;
                            if (reference != null && reference.BlockTableRecord == id)
                            {
                                reference.UpgradeOpen();
                                reference.Erase();
                            }
                        }
                    }
                }
                obj.Erase();
                tr.Commit();
            }
        }

        /// <summary>Makes the solid a w by h by t box with its lowest corner at the origin.</summary>
        public static void CreateSolidBlock(double w, double h, double t, Solid3d solid)
        {
            solid.CreateBox(w, h, t);
            // CreateBox centres the box on the origin, and shifting it by half of each size moves
            // its lowest corner there; for example, a 2 by 1 by 0.04 box then spans 0 to 2, 0 to 1
            // and 0 to 0.04.
            solid.TransformBy(Matrix3d.Displacement(new Vector3d(w / 2, h / 2, t / 2)));
        }

        public static void AppendSolidEntity(Solid3d solid, ObjectId block)
        {
            using (Transaction tr = Db.TransactionManager.StartTransaction())
            {
                var record = (BlockTableRecord)tr.GetObject(block, OpenMode.ForWrite);
                // The solid must be new and not yet in the database, because it is registered here
                // as a newly created object.
                record.AppendEntity(solid);
                tr.AddNewlyCreatedDBObject(solid, true);
                tr.Commit();
            }
        }
    }
}
