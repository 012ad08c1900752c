// Stand-in for the CAD host's drawing database (Teigha.DatabaseServices): object ids, the in-memory
// database with its events, transactions, xdata, the named-object dictionary with xrecords and the
// block table. Changes apply at once; a transaction never rolls back.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Teigha.DatabaseServices
{
    /// <summary>Refers to an object added to a database; ToString gives the number a user types.</summary>
    public struct ObjectId
    {
        internal ObjectId(DBObject target)
        {
            Target = target;
        }

        internal DBObject Target { get; }

        public static ObjectId Null => new ObjectId();
        public bool IsNull => Target == null;

        public static bool operator ==(ObjectId a, ObjectId b) => a.Target == b.Target;
        public static bool operator !=(ObjectId a, ObjectId b) => a.Target != b.Target;
        public override bool Equals(object obj) => obj is ObjectId id && id == this;
        public override int GetHashCode() => Target == null ? 0 : Target.Number.GetHashCode();
        public override string ToString() => Target == null ? "0" : Target.Number.ToString();
    }

    public enum OpenMode
    {
        ForRead,
        ForWrite,
    }

    public enum UnitsValue
    {
        Undefined = 0,
        Inches = 1,
        Feet = 2,
        Miles = 3,
        Millimeters = 4,
        Centimeters = 5,
        Meters = 6,
        Kilometers = 7,
    }

    public enum DxfCode
    {
        BinaryChunk = 310,
        ExtendedDataAsciiString = 1000,
        ExtendedDataRegAppName = 1001,
    }

    public class ObjectEventArgs : EventArgs
    {
        public ObjectEventArgs(DBObject obj)
        {
            DBObject = obj;
        }

        public DBObject DBObject { get; }
    }

    public class ObjectErasedEventArgs : EventArgs
    {
        public ObjectErasedEventArgs(DBObject obj)
        {
            DBObject = obj;
        }

        public DBObject DBObject { get; }
    }

    public class IdMappingEventArgs : EventArgs
    {
    }

    public class DatabaseIOEventArgs : EventArgs
    {
    }

    public delegate void ObjectEventHandler(object sender, ObjectEventArgs e);
    public delegate void ObjectErasedEventHandler(object sender, ObjectErasedEventArgs e);
    public delegate void IdMappingEventHandler(object sender, IdMappingEventArgs e);
    public delegate void DatabaseIOEventHandler(object sender, DatabaseIOEventArgs e);

    public class Database
    {
        private static long s_lastNumber;
        private readonly Dictionary<long, DBObject> m_objects = new Dictionary<long, DBObject>();

        public Database()
        {
            TransactionManager = new TransactionManager();
            var table = new BlockTable();
            // Only the block table with model space and the named-object dictionary are created
            // here, while a drawing in the host also has paper-space blocks and the symbol tables.
            BlockTableId = Add(table);
            table.Add(new BlockTableRecord { Name = BlockTableRecord.ModelSpace });
            NamedObjectsDictionaryId = Add(new DBDictionary());
        }

        public ObjectId BlockTableId { get; }
        public ObjectId NamedObjectsDictionaryId { get; }
        public TransactionManager TransactionManager { get; }
        /// <summary>
        /// Fixed at millimetres and read-only in this stub; in the host the value comes from the
        /// drawing and can be set.
        /// </summary>
        public UnitsValue Insunits { get; } = UnitsValue.Millimeters;

        public event IdMappingEventHandler BeginDeepClone;
        public event ObjectEventHandler ObjectAppended;
        public event ObjectErasedEventHandler ObjectErased;
        public event DatabaseIOEventHandler BeginSave;

        /// <summary>The live object with the number a user typed, or null.</summary>
        internal DBObject Find(long number)
        {
            return m_objects.TryGetValue(number, out DBObject obj) && !obj.IsErased ? obj : null;
        }

        internal ObjectId Add(DBObject obj)
        {
            if (obj.Database == null)
            {
                obj.Database = this;
                obj.Number = ++s_lastNumber;
                m_objects.Add(obj.Number, obj);
                ObjectAppended?.Invoke(this, new ObjectEventArgs(obj));
                obj.AddOwned(this);
            }
            return obj.ObjectId;
        }

        internal void OnErased(DBObject obj)
        {
            ObjectErased?.Invoke(this, new ObjectErasedEventArgs(obj));
        }

        internal void Save()
        {
            BeginSave?.Invoke(this, new DatabaseIOEventArgs());
        }
    }

    public class TransactionManager
    {
        public Transaction StartTransaction() => new Transaction();
    }

    public class Transaction : IDisposable
    {
        /// <summary>
        /// The mode is ignored here, so an object opened ForRead can still be changed. In the host,
        /// changing an object that was opened for read throws.
        /// </summary>
        public DBObject GetObject(ObjectId id, OpenMode mode)
        {
            if (id.IsNull)
            {
                throw new Runtime.Exception("eNullObjectId");
            }
            if (id.Target.IsErased)
            {
                throw new Runtime.Exception("eWasErased");
            }
            return id.Target;
        }

        /// <summary>
        /// Does nothing in this stub, because objects join the database through SetAt or
        /// AppendEntity. In the host this call hands the new object to the transaction.
        /// </summary>
        public void AddNewlyCreatedDBObject(DBObject obj, bool add)
        {
        }

        public void Commit()
        {
        }

        public void Dispose()
        {
        }
    }

    public class DBObject : IDisposable
    {
        private readonly Dictionary<string, List<TypedValue>> m_xdata = new Dictionary<string, List<TypedValue>>();

        internal Database Database { get; set; }
        internal long Number { get; set; }

        public ObjectId ObjectId => Database == null ? ObjectId.Null : new ObjectId(this);
        public ObjectId Id => ObjectId;
        public bool IsErased { get; private set; }

        /// <summary>All applications' xdata; setting it replaces only the applications it names.</summary>
        public ResultBuffer XData
        {
            get
            {
                return m_xdata.Count == 0 ? null : new ResultBuffer(m_xdata.Values.SelectMany(v => v).ToArray());
            }
            set
            {
                List<TypedValue> group = null;
                foreach (TypedValue tv in value)
                {
                    if (tv.TypeCode == (int)DxfCode.ExtendedDataRegAppName)
                    {
                        group = m_xdata[(string)tv.Value] = new List<TypedValue>();
                    }
                    group.Add(tv);
                }
            }
        }

        public void Erase()
        {
            if (!IsErased)
            {
                IsErased = true;
                Database?.OnErased(this);
            }
        }

        /// <summary>
        /// No effect in this stub, which keeps no open modes; in the host it reopens a read-opened
        /// object for write.
        /// </summary>
        public void UpgradeOpen()
        {
        }

        public void Dispose()
        {
        }

        /// <summary>Adds the objects this one owns once it joins a database.</summary>
        internal virtual void AddOwned(Database db)
        {
        }
    }

    public struct TypedValue
    {
        public TypedValue(int typeCode, object value)
        {
            TypeCode = (short)typeCode;
            Value = value;
        }

        public short TypeCode { get; }
        public object Value { get; }
    }

    public class ResultBuffer : IEnumerable<TypedValue>
    {
        private readonly List<TypedValue> m_values;

        public ResultBuffer(params TypedValue[] values)
        {
            m_values = values.ToList();
        }

        public void Add(TypedValue value) => m_values.Add(value);
        public IEnumerator<TypedValue> GetEnumerator() => m_values.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Xrecord : DBObject
    {
        public ResultBuffer Data { get; set; }
    }

    /// <summary>Named entries, each an object of the same database; names ignore case.</summary>
    public class DBDictionary : DBObject
    {
        private readonly Dictionary<string, DBObject> m_entries = new Dictionary<string, DBObject>(StringComparer.OrdinalIgnoreCase);

        public bool Contains(string name) => m_entries.TryGetValue(name, out DBObject obj) && !obj.IsErased;

        public ObjectId GetAt(string name)
        {
            if (!Contains(name))
            {
                throw new Runtime.Exception("eKeyNotFound");
            }
            return m_entries[name].ObjectId;
        }

        /// <summary>Adds the object under the name; an object already there is erased.</summary>
        public ObjectId SetAt(string name, DBObject obj)
        {
            if (Contains(name) && m_entries[name] != obj)
            {
                m_entries[name].Erase();
            }
            m_entries[name] = obj;
            return Database.Add(obj);
        }
    }

    /// <summary>The block definitions; enumeration and lookup skip erased ones, names ignore case.</summary>
    public class BlockTable : DBObject, IEnumerable<ObjectId>
    {
        private readonly List<BlockTableRecord> m_records = new List<BlockTableRecord>();

        public ObjectId this[string name]
        {
            get
            {
                BlockTableRecord rec = Get(name);
                if (rec == null)
                {
                    throw new Runtime.Exception("eKeyNotFound");
                }
                return rec.ObjectId;
            }
        }

        public bool Has(string name) => Get(name) != null;

        public ObjectId Add(BlockTableRecord record)
        {
            if (Has(record.Name))
            {
                throw new Runtime.Exception("eDuplicateRecordName");
            }
            m_records.Add(record);
            return Database.Add(record);
        }

        private BlockTableRecord Get(string name) =>
            m_records.FirstOrDefault(r => !r.IsErased && string.Equals(r.Name, name, StringComparison.OrdinalIgnoreCase));

        public IEnumerator<ObjectId> GetEnumerator() =>
            m_records.Where(r => !r.IsErased).Select(r => r.ObjectId).ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>A block definition (or model space) holding entities; enumeration skips erased ones.</summary>
    public class BlockTableRecord : DBObject, IEnumerable<ObjectId>
    {
        public const string ModelSpace = "*Model_Space";
        private readonly List<Entity> m_entities = new List<Entity>();

        public string Name { get; set; }

        public ObjectId AppendEntity(Entity entity)
        {
            m_entities.Add(entity);
            entity.Owner = this;
            return Database.Add(entity);
        }

        public IEnumerator<ObjectId> GetEnumerator() =>
            m_entities.Where(e => !e.IsErased).Select(e => e.ObjectId).ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
