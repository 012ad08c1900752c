using System;
using System.IO;
using System.Linq;
using Bricscad.ApplicationServices;
using Teigha.DatabaseServices;

namespace ERXBase
{
    /// <summary>
    /// Stores a byte stream in the drawing as an xrecord of binary chunks, kept under a name in the
    /// named-object dictionary.
    /// </summary>
    public class ERXXrecordIO
    {
        private const int ChunkSize = 127;
        private readonly Document m_doc;
        private readonly string m_name;

        public ERXXrecordIO(Document doc, string name)
        {
            m_doc = doc;
            m_name = name;
        }

        /// <summary>The stored bytes, from the start; an empty stream when there are none.</summary>
        public MemoryStream ReadXrecord()
        {
            var stm = new MemoryStream();
            using (Transaction tr = m_doc.TransactionManager.StartTransaction())
            {
                var nod = (DBDictionary)tr.GetObject(m_doc.Database.NamedObjectsDictionaryId, OpenMode.ForRead);
                if (nod.Contains(m_name))
                {
                    var xrec = (Xrecord)tr.GetObject(nod.GetAt(m_name), OpenMode.ForRead);
                    foreach (TypedValue tv in xrec.Data.Where(v => v.TypeCode == (int)DxfCode.BinaryChunk))
                    {
                        var chunk = (byte[])tv.Value;
                        stm.Write(chunk, 0, chunk.Length);
                    }
                }
            }
            stm.Position = 0;
            return stm;
        }

        /// <summary>Replaces the stored bytes with the whole content of the stream.</summary>
        public void WriteXrecord(MemoryStream stm)
        {
            byte[] bytes = stm.ToArray();
            var data = new ResultBuffer();
            for (int i = 0; i < bytes.Length; i += ChunkSize)
            {
                var chunk = new byte[Math.Min(ChunkSize, bytes.Length - i)];
                Array.Copy(bytes, i, chunk, 0, chunk.Length);
                data.Add(new TypedValue((int)DxfCode.BinaryChunk, chunk));
            }
            using (Transaction tr = m_doc.TransactionManager.StartTransaction())
            {
                var nod = (DBDictionary)tr.GetObject(m_doc.Database.NamedObjectsDictionaryId, OpenMode.ForWrite);
                var xrec = new Xrecord { Data = data };
                nod.SetAt(m_name, xrec);
                tr.AddNewlyCreatedDBObject(xrec, true);
                tr.Commit();
            }
        }

        /// <summary>True when the drawing holds the named xrecord with data in it.</summary>
        public static bool HasValidXrecord(Document doc, string name)
        {
            return new ERXXrecordIO(doc, name).ReadXrecord().Length > 0;
        }
    }
}
