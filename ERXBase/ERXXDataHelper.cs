using Bricscad.ApplicationServices;
using Teigha.DatabaseServices;

namespace ERXBase
{
    /// <summary>
    /// Keeps string values on drawing objects as xdata: each key is the xdata's application name and
    /// its value the one string that follows.
    /// </summary>
    public static class ERXXDataHelper
    {
        public const string EGInvariantName = "EGInvariantName";

        public static void SetXData(ObjectId id, string key, string value)
        {
            Database db = Application.DocumentManager.MdiActiveDocument.Database;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                DBObject obj = tr.GetObject(id, OpenMode.ForWrite);
                obj.XData = new ResultBuffer(
                    new TypedValue((int)DxfCode.ExtendedDataRegAppName, key),
                    new TypedValue((int)DxfCode.ExtendedDataAsciiString, value));
                tr.Commit();
            }
        }

        /// <summary>The value stored under the key, or null when the object has none.</summary>
        public static string GetXData(DBObject obj, string key)
        {
            bool inKey = false;
            foreach (TypedValue tv in obj.XData ?? new ResultBuffer())
            {
                if (tv.TypeCode == (int)DxfCode.ExtendedDataRegAppName)
                {
                    inKey = (string)tv.Value == key;
                }
                else if (inKey && tv.TypeCode == (int)DxfCode.ExtendedDataAsciiString)
                {
                    return (string)tv.Value;
                }
            }
            return null;
        }

        /// <summary>True when the object carries the plug-in's invariant name.</summary>
        public static bool IsValidEGEntity(ObjectId id)
        {
            Database db = Application.DocumentManager.MdiActiveDocument.Database;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                return GetXData(tr.GetObject(id, OpenMode.ForRead), EGInvariantName) != null;
            }
        }
    }
}
