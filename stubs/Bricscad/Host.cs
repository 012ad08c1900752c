// Stand-in for the CAD host program: `mono Bricscad.exe path/Plugin.dll` loads the plug-in, calls
// its IExtensionApplication.Initialize, then runs the commands read from the editor's input, one per
// line (words after the command answer its prompts), until QUIT or the end of the input, and calls
// Terminate. Host commands: NEW, DOC n, CLOSE, PLINE, 3DPOLY, REGION id, ERASE id, SAVE, LIST, QUIT.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Bricscad.ApplicationServices;
using Bricscad.EditorInput;
using Teigha.DatabaseServices;
using Teigha.Geometry;
using Teigha.Runtime;

namespace Bricscad
{
    internal static class Host
    {
        private static int s_drawings = 1;

        private static void Main(string[] args)
        {
            string dir = Path.GetDirectoryName(Path.GetFullPath(args[0]));
            AppDomain.CurrentDomain.AssemblyResolve += (sender, e) =>
            {
                string file = Path.Combine(dir, new AssemblyName(e.Name).Name + ".dll");
                return File.Exists(file) ? Assembly.LoadFrom(file) : null;
            };
            Type[] types;
            try
            {
                types = Assembly.LoadFrom(Path.GetFullPath(args[0])).GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                types = e.Types.Where(t => t != null).ToArray();
            }
            var commands = new Dictionary<string, MethodInfo>(StringComparer.OrdinalIgnoreCase);
            foreach (MethodInfo method in types.SelectMany(StaticMethods))
            {
                var attr = method.GetCustomAttribute<CommandMethodAttribute>();
                if (attr != null)
                {
                    commands[attr.GlobalName] = method;
                }
            }
            var app = (IExtensionApplication)Activator.CreateInstance(
                types.First(t => typeof(IExtensionApplication).IsAssignableFrom(t) && !t.IsAbstract));
            app.Initialize();

            DocumentCollection docs = Application.DocumentManager;
            string line;
            while ((line = Editor.ReadLine("\nCommand: ")) != null)
            {
                string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0 || Editor.IsCancel(line))
                {
                    continue;
                }
                string name = words[0].ToUpperInvariant();
                if (name == "QUIT")
                {
                    break;
                }
                foreach (string word in words.Skip(1))
                {
                    Editor.Queue(word);
                }
                Document doc = docs.MdiActiveDocument;
                Action body = commands.TryGetValue(name, out MethodInfo cmd) ? () => cmd.Invoke(null, null) : HostCommand(name, doc);
                if (body == null)
                {
                    Console.WriteLine("Unknown command \"" + name + "\".");
                }
                else if (doc != null)
                {
                    doc.RunCommand(name, body);
                }
                else if (name == "NEW")
                {
                    body();
                }
                else
                {
                    Console.WriteLine("No drawing is open.");
                }
            }
            app.Terminate();
        }

        /// <summary>None for a type built on a library this runtime lacks (WPF under Mono).</summary>
        private static MethodInfo[] StaticMethods(Type type)
        {
            try
            {
                return type.GetMethods(BindingFlags.Public | BindingFlags.Static);
            }
            catch (TypeLoadException)
            {
                return new MethodInfo[0];
            }
        }

        private static Action HostCommand(string name, Document doc)
        {
            DocumentCollection docs = Application.DocumentManager;
            switch (name)
            {
                case "NEW":
                    return () => Console.WriteLine(docs.Add("Drawing" + ++s_drawings).Name + " is current.");
                case "DOC":
                    return () =>
                    {
                        docs.MdiActiveDocument = docs.Find("Drawing" + Editor.ReadLine("Drawing number: ")) ?? doc;
                        Console.WriteLine(docs.MdiActiveDocument.Name + " is current.");
                    };
                case "CLOSE":
                    return () => docs.Close(doc);
                case "PLINE":
                    return () =>
                    {
                        List<Point3d> pts = ReadPoints(doc.Editor);
                        bool closed = pts.Count > 2 && pts[0].IsEqualTo(pts[pts.Count - 1]);
                        Append(doc, pts, () => new Polyline(closed ? pts.Take(pts.Count - 1) : pts, closed));
                    };
                case "3DPOLY":
                    return () =>
                    {
                        List<Point3d> pts = ReadPoints(doc.Editor);
                        Append(doc, pts, () => new Polyline3d(Poly3dType.SimplePoly, new Point3dCollection(pts.ToArray()), true));
                    };
                case "REGION":
                    return () =>
                    {
                        PromptEntityResult res = doc.Editor.GetEntity("Select closed polyline: ");
                        DBObject source = res.ObjectId.Target;
                        List<Point3d> loop = source is Polyline pl && pl.Closed ? pl.Points
                            : source is Polyline3d pl3 && pl3.Closed ? pl3.Points : null;
                        if (res.Status == PromptStatus.OK && (loop == null || !PointList.IsPlanar(loop)))
                        {
                            Console.WriteLine("Not a closed planar polyline.");
                        }
                        else if (res.Status == PromptStatus.OK)
                        {
                            Append(doc, loop, () => new Region(loop));
                            source.Erase();
                        }
                    };
                case "ERASE":
                    return () =>
                    {
                        PromptEntityResult res = doc.Editor.GetEntity("Select object: ");
                        if (res.Status == PromptStatus.OK)
                        {
                            res.ObjectId.Target.Erase();
                        }
                    };
                case "SAVE":
                    return () => doc.Database.Save();
                case "LIST":
                    return () =>
                    {
                        var table = (BlockTable)doc.Database.BlockTableId.Target;
                        foreach (ObjectId id in (BlockTableRecord)table[BlockTableRecord.ModelSpace].Target)
                        {
                            var br = id.Target as BlockReference;
                            Console.WriteLine(id + " " + id.Target.GetType().Name
                                + (br == null ? "" : " " + ((BlockTableRecord)br.BlockTableRecord.Target).Name));
                        }
                    };
                default:
                    return null;
            }
        }

        /// <summary>Points until Enter; none when cancelled.</summary>
        private static List<Point3d> ReadPoints(Editor ed)
        {
            var pts = new List<Point3d>();
            PromptPointResult res;
            while ((res = ed.GetPoint("Point (Enter to finish): ")).Status == PromptStatus.OK)
            {
                pts.Add(res.Value);
            }
            return res.Status == PromptStatus.Cancel ? new List<Point3d>() : pts;
        }

        /// <summary>Adds the entity made from at least two points to model space and prints its id.</summary>
        private static void Append(Document doc, List<Point3d> pts, Func<Entity> make)
        {
            if (pts.Count < 2)
            {
                Console.WriteLine("Too few points.");
                return;
            }
            Entity ent = make();
            using (Transaction tr = doc.TransactionManager.StartTransaction())
            {
                var table = (BlockTable)tr.GetObject(doc.Database.BlockTableId, OpenMode.ForRead);
                var space = (BlockTableRecord)tr.GetObject(table[BlockTableRecord.ModelSpace], OpenMode.ForWrite);
                space.AppendEntity(ent);
                tr.AddNewlyCreatedDBObject(ent, true);
                tr.Commit();
            }
            Console.WriteLine(ent.GetType().Name + " " + ent.ObjectId + " created.");
        }
    }
}
