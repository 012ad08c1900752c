// Stand-in for the CAD host's command-line editor (Bricscad.EditorInput): prompts and jig drags
// read their answers from the same input as the typed commands: a point as x,y,z, a pick as an
// entity id, an empty line for Enter, "cancel" (or Escape) for Escape.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Bricscad.ApplicationServices;
using Teigha.DatabaseServices;
using Teigha.Geometry;
using Teigha.GraphicsInterface;

namespace Bricscad.EditorInput
{
    public enum PromptStatus
    {
        None,
        OK,
        Cancel,
        Error,
    }

    [Flags]
    public enum UserInputControls
    {
        NullResponseAccepted = 1,
        Accept3dCoordinates = 2,
        AcceptMouseUpAsPoint = 4,
    }

    public enum SamplerStatus
    {
        OK,
        NoChange,
        Cancel,
    }

    public class PromptResult
    {
        internal PromptResult(PromptStatus status)
        {
            Status = status;
        }

        public PromptStatus Status { get; }
    }

    public class PromptPointResult : PromptResult
    {
        internal PromptPointResult(PromptStatus status, Point3d value) : base(status)
        {
            Value = value;
        }

        public Point3d Value { get; }
    }

    public class PromptEntityResult : PromptResult
    {
        internal PromptEntityResult(PromptStatus status, ObjectId id) : base(status)
        {
            ObjectId = id;
        }

        public ObjectId ObjectId { get; }
    }

    public class PromptNestedEntityResult : PromptEntityResult
    {
        private readonly ObjectId[] m_containers;

        internal PromptNestedEntityResult(PromptStatus status, ObjectId id, ObjectId[] containers) : base(status, id)
        {
            m_containers = containers;
        }

        /// <summary>The block references holding the picked entity, innermost first.</summary>
        public ObjectId[] GetContainers() => m_containers;
    }

    public class JigPromptPointOptions
    {
        public JigPromptPointOptions(string message)
        {
        }

        public bool UseBasePoint { get; set; }
        public UserInputControls UserInputControls { get; set; }
    }

    public class JigPrompts
    {
        internal Point3d Point;

        /// <summary>The point of the drag's current sample.</summary>
        public PromptPointResult AcquirePoint(JigPromptPointOptions options) => new PromptPointResult(PromptStatus.OK, Point);
    }

    public abstract class Jig
    {
        internal abstract SamplerStatus Sample(JigPrompts prompts);
        internal abstract bool Draw(WorldDraw draw);
    }

    public abstract class DrawJig : Jig
    {
        protected abstract SamplerStatus Sampler(JigPrompts prompts);
        protected abstract bool WorldDraw(WorldDraw draw);

        internal override SamplerStatus Sample(JigPrompts prompts) => Sampler(prompts);
        internal override bool Draw(WorldDraw draw) => WorldDraw(draw);
    }

    public sealed class EditorUserInteraction : IDisposable
    {
        public void Dispose()
        {
        }
    }

    public class Editor
    {
        private static readonly Queue<string> s_queued = new Queue<string>();
        private readonly Document m_doc;

        internal Editor(Document doc)
        {
            m_doc = doc;
        }

        /// <summary>Where typed commands and prompt answers come from; tests may set a StringReader.</summary>
        public static TextReader Input { get; set; } = Console.In;

        internal static void Queue(string line) => s_queued.Enqueue(line);

        /// <summary>The next answer, trimmed, or null at the end of the input; echoed unless typed at a console.</summary>
        internal static string ReadLine(string prompt)
        {
            Console.Write(prompt);
            bool typed = s_queued.Count == 0 && Input == Console.In && !Console.IsInputRedirected;
            string line = s_queued.Count > 0 ? s_queued.Dequeue() : Input.ReadLine();
            if (!typed && line != null)
            {
                Console.WriteLine(line);
            }
            return line?.Trim();
        }

        internal static bool IsCancel(string line) => line == "cancel" || line.Contains('\x1B');

        internal static bool TryParsePoint(string text, out Point3d point)
        {
            var v = new double[3];
            string[] parts = text.Split(',');
            bool ok = parts.Length >= 2 && parts.Length <= 3
                && parts.Select((s, i) => double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out v[i])).All(b => b);
            point = new Point3d(v[0], v[1], v[2]);
            return ok;
        }

        /// <summary>Asks until an answer is accepted (OK); Enter gives None, cancel or end of input Cancel.</summary>
        private PromptStatus Ask(string message, Func<string, bool> accept)
        {
            while (true)
            {
                string line = ReadLine(message);
                if (line == null || IsCancel(line))
                {
                    return PromptStatus.Cancel;
                }
                if (line.Length == 0)
                {
                    return PromptStatus.None;
                }
                if (accept(line))
                {
                    return PromptStatus.OK;
                }
                WriteMessage("Invalid input.\n");
            }
        }

        /// <summary>The live model-space entity with the typed number, or null.</summary>
        private Entity FindEntity(string text)
        {
            var ent = long.TryParse(text, out long number) ? m_doc.Database.Find(number) as Entity : null;
            return ent?.Owner?.Name == BlockTableRecord.ModelSpace ? ent : null;
        }

        public void WriteMessage(string message)
        {
            Console.Write(message);
        }

        public PromptPointResult GetPoint(string message)
        {
            Point3d p = Point3d.Origin;
            PromptStatus status = Ask(message, line => TryParsePoint(line, out p));
            return new PromptPointResult(status, p);
        }

        public PromptEntityResult GetEntity(string message)
        {
            Entity ent = null;
            PromptStatus status = Ask(message, line => (ent = FindEntity(line)) != null);
            return new PromptEntityResult(status, ent?.ObjectId ?? ObjectId.Null);
        }

        /// <summary>A picked block reference gives itself as container and its block's first entity.</summary>
        public PromptNestedEntityResult GetNestedEntity(string message)
        {
            Entity ent = null;
            PromptStatus status = Ask(message, line => (ent = FindEntity(line)) != null);
            if (ent is BlockReference br)
            {
                var block = (BlockTableRecord)br.BlockTableRecord.Target;
                return new PromptNestedEntityResult(status, block.FirstOrDefault(), new[] { br.ObjectId });
            }
            return new PromptNestedEntityResult(status, ent?.ObjectId ?? ObjectId.Null, new ObjectId[0]);
        }

        /// <summary>The plan view: looking down the Z axis.</summary>
        public ViewTableRecord GetCurrentView() => new ViewTableRecord { ViewDirection = Vector3d.ZAxis };

        public EditorUserInteraction StartUserInteraction(object owner) => new EditorUserInteraction();

        /// <summary>
        /// Each point line is one sample: Sampler, then (unless NoChange) WorldDraw on a fresh
        /// WorldDraw. Enter ends with OK; cancel, or Sampler returning Cancel, ends with Cancel.
        /// </summary>
        public PromptResult Drag(Jig jig)
        {
            var prompts = new JigPrompts();
            while (true)
            {
                PromptStatus status = Ask("\nDrag point (Enter to finish): ", line => TryParsePoint(line, out prompts.Point));
                if (status != PromptStatus.OK)
                {
                    return new PromptResult(status == PromptStatus.None ? PromptStatus.OK : status);
                }
                SamplerStatus sampled = jig.Sample(prompts);
                if (sampled == SamplerStatus.Cancel)
                {
                    return new PromptResult(PromptStatus.Cancel);
                }
                if (sampled == SamplerStatus.OK)
                {
                    var draw = new WorldDraw();
                    jig.Draw(draw);
                    WriteMessage(draw.Geometry.Drawn.Count + " polylines drawn.\n");
                }
            }
        }
    }
}
