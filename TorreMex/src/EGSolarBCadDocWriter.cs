/*
 * Saves the application's document into the drawing's EGProductData xrecord while the drawing is
 * locked.
 */
using System;
using System.IO;
using EGSolar;
using EGBase;
using ERXBase;
using Bricscad.ApplicationServices;

namespace TorreMex
{
    [Serializable]
    public class EGSolarBCadDocWriter
    {
        private Document m_doc;

        public EGSolarBCadDocWriter(Document BCadDoc)
        {
            m_doc = BCadDoc;
        }

       

        /// <summary>
        /// Exceptions are logged at info level and swallowed, so a failed save reports nothing to
        /// the caller.
        /// </summary>
        public void Write()
        {
            using (m_doc.LockDocument())
            {
                try
                {
                    ERXXrecordIO sop = new ERXXrecordIO(m_doc, "EGProductData");
                    MemoryStream stm = new MemoryStream();
                    EGSolarDocument.SerializeDoc(stm);
                    // In trial mode the freshly serialized stream is set aside, and the record's
                    // current contents are written back instead.
                    stm = EGSolarApp.Instance().TrialMode? sop.ReadXrecord() : stm;
                    // Rewinds so the stream is offered from its first byte, because writing into a
                    // stream leaves its position past the written data.
                    stm.Position = 0;
                    sop.WriteXrecord(stm);
                }
                catch (Exception e)
                {
                    EGLogger.Instance().Log.Info("EGSolarBCadDocWriter Write Exception:" + e.ToString());
                }
            }

        }
    }
}
