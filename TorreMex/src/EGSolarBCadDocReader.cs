/*
 * Loads the product data stored in the drawing: the xrecord named EGProductData is read into a
 * stream and, when the stream holds any bytes, deserialized and installed as the application's
 * current document.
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
    public class EGSolarBCadDocReader
    {
        private Document m_doc;

        public EGSolarBCadDocReader(Document BCadDoc)
        {
            m_doc = BCadDoc;
        }

        /// <summary>
        /// An empty record leaves the application document as it is; any exception is logged at
        /// info level and not rethrown.
        /// </summary>
        public void Read()
        {
            try
            {
                ERXXrecordIO sop = new ERXXrecordIO(m_doc, "EGProductData");
                MemoryStream stm = sop.ReadXrecord();
                if (stm.Length > 0)
                {
                    EGSolarDocument sdoc = EGSolarDocument.DeserializeDoc(stm);
                    EGSolarApp.Instance().InitializeDocument(sdoc);
                }
            }
            catch(Exception e)
            {
                EGLogger.Instance().Log.Info("EGSolarBCadDocReader Read Exception:" + e.ToString());
            }
            
        }


    }
}
