/*
 * Models panel types grouped into named libraries read from XML, and the set of libraries the
 * application has loaded. Libraries are matched by reference when they are added, removed or
 * deleted, while panel types are looked up by the value of their EGID. Deletions wait in
 * DeletedLibraries until MergeDeletedLibraries is called.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace EGSolar
{
    /// <summary>
    /// A panel type; sizes in drawing units (mm), rated power in watts.
    /// </summary>
    public class EGSPanelSpec
    {
        public EGID Id { get; set; }
        public string InvariantName { get; set; }
        public string Name { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public double Thickness { get; set; }
        public double PowerW { get; set; }
    }

    public class EGSPanelLibrary
    {
        public EGSPanelLibrary()
        {
            PanelSpecs = new List<EGSPanelSpec>();
        }

        public string Name { get; set; }
        public List<EGSPanelSpec> PanelSpecs { get; set; }

        [XmlIgnore]
        public IEnumerable<KeyValuePair<EGID, EGSPanelSpec>> AllPanelSpecIDs => PanelSpecs.Select(s => new KeyValuePair<EGID, EGSPanelSpec>(s.Id, s));

        public EGSPanelSpec GetPanelSpec(EGID id)
        {
            // Returns the first spec whose Id has the same value, or null when none matches.
            return PanelSpecs.FirstOrDefault(s => s.Id == id);
        }
    }

    /// <summary>
    /// The panel libraries loaded in the application, and those marked for deletion.
    /// </summary>
    public class EGSLibraryManager
    {
        public List<EGSPanelLibrary> Libraries { get; } = new List<EGSPanelLibrary>();
        public List<EGSPanelLibrary> DeletedLibraries { get; } = new List<EGSPanelLibrary>();

        public static List<EGSPanelLibrary> LoadLibraries(string xmlFile)
        {
            using (FileStream fs = File.OpenRead(xmlFile))
            {
                // The file must hold a serialized List<EGSPanelLibrary>; a missing file or
                // malformed XML throws.
                return (List<EGSPanelLibrary>)new XmlSerializer(typeof(List<EGSPanelLibrary>)).Deserialize(fs);
            }
        }

        public void PublishPanelLibraries(List<EGSPanelLibrary> added)
        {
            // The filter runs to the end before anything is added, so a library already loaded is
            // skipped, but one listed twice in added and not yet loaded is added twice.
            Libraries.AddRange(added.Where(l => !Libraries.Contains(l)).ToList());
        }

        public void RemoveLibs(List<EGSPanelLibrary> added)
        {
            Libraries.RemoveAll(added.Contains);
        }

        /// <summary>
        /// Applies (apply true) or drops the pending deletions.
        /// </summary>
        public void MergeDeletedLibraries(bool apply)
        {
            if (apply)
            {
                Libraries.RemoveAll(DeletedLibraries.Contains);
            }
            DeletedLibraries.Clear();
        }
    }
}
