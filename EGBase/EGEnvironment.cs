using System.IO;

namespace EGBase
{
    public static class EGEnvironment
    {
        /// <summary>
        /// The Resources folder shipped beside the plug-in's assemblies.
        /// </summary>
        public static string ResourcesPath
        {
            get { return Path.Combine(Path.GetDirectoryName(typeof(EGEnvironment).Assembly.Location), "Resources"); }
        }
    }
}
