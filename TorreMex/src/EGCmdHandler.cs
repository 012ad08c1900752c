/*
 * Lets command hooks react to CAD command events. EGCmdHandler_Erase removes a solar array from
 * the document when its drawing object is erased, matched by invariant name.
 */
using EGSolar;
using Teigha.DatabaseServices;
using EGBase;

namespace TorreMex
{
    public abstract class EGCmdHandler
    {
        protected EGCmdHandler(EGSolarDocument doc)
        {
            CurrentEGDocument = doc;
        }

        public abstract void CommandWillStart();

        public abstract void CommandEnded();

        public abstract void CommandCancelled();

        public abstract void Database_ObjectErased(string Name, ObjectErasedEventArgs e);

        protected EGSolarDocument CurrentEGDocument { get; private set; }

        /// <summary>
        /// A null or empty name, or one matching no array, is ignored, so erasing a non-solar
        /// object leaves the document as it is.
        /// </summary>
        public void EraseObjFromDoc(string Name)
        {
            if (!string.IsNullOrEmpty(Name))
            {
                var selArr = CurrentEGDocument.GetArrayByInvariantName(Name);
                if (selArr != null)
                {
                    CurrentEGDocument.RemovePanelArray(selArr);
                }
            }
        }
    }

    public class EGCmdHandler_Erase : EGCmdHandler
    {
        public EGCmdHandler_Erase(EGSolarDocument doc) : base(doc)
        {
        }

        public override void CommandWillStart()
        {

        }

        public override void CommandEnded()
        {

        }

        public override void CommandCancelled()
        {

        }

        /// <summary>
        /// Only erasure does anything here; the command start, end and cancel hooks are left empty.
        /// </summary>
        public override void Database_ObjectErased(string Name, ObjectErasedEventArgs e)
        {
            EraseObjFromDoc(Name);
        }
    }
}
