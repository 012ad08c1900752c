/*
 * Tests ERXBase helpers against the host API: XData on a block, bytes in a named Xrecord, erasing
 * a block together with its references, and the order in which ERXDrawJig calls a step. RunJig
 * scripts the editor's prompts through the static Editor.Input, and RecordingStep logs each call
 * so that the order can be checked.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Bricscad.ApplicationServices;
using Bricscad.EditorInput;
using ERXBase;
using Teigha.DatabaseServices;
using Teigha.Geometry;
using Teigha.GraphicsInterface;
using Xunit;

namespace ERXBase.Tests
{
    public class ERXBaseTests
    {
        private static Document Doc => Application.DocumentManager.MdiActiveDocument;

        [Fact]
        public void XDataIsWrittenAndReadBack()
        {
            ObjectId id = ERXBcadHelper.CreateEmptyBlock("XDataBlock");
            // A new block has no XData, so it is not a valid EG entity until the invariant name is
            // set.
            Assert.False(ERXXDataHelper.IsValidEGEntity(id));
            ERXXDataHelper.SetXData(id, ERXXDataHelper.EGInvariantName, "EGArray_1");
            Assert.True(ERXXDataHelper.IsValidEGEntity(id));
            Assert.Equal("EGArray_1", ERXBcadHelper.GetInvarientNameFromObjId(id));
        }

        [Fact]
        public void XrecordBytesAreStoredAndReadBack()
        {
            // There are 300 bytes, so the values run 0..255 and then wrap through 0..43 again.
            byte[] bytes = Enumerable.Range(0, 300).Select(i => (byte)i).ToArray();
            Assert.False(ERXXrecordIO.HasValidXrecord(Doc, "TestData"));
            new ERXXrecordIO(Doc, "TestData").WriteXrecord(new MemoryStream(bytes));
            Assert.True(ERXXrecordIO.HasValidXrecord(Doc, "TestData"));
            Assert.Equal(bytes, new ERXXrecordIO(Doc, "TestData").ReadXrecord().ToArray());
        }

        [Fact]
        public void ErasingABlockErasesItsReferences()
        {
            ObjectId block = ERXBcadHelper.CreateEmptyBlock("Panel");
            ERXBcadHelper.AppendSolidEntity(new Solid3d(), block);
            ObjectId reference = ERXBcadHelper.InsertBlockInModelSpace(block, Matrix3d.Displacement(new Vector3d(1, 2, 3)));
            // Looking up "panel" finds the block named Panel, so name lookup ignores case.
            Assert.Equal(block, ERXBcadHelper.GetBlockByName("panel"));
            ERXBcadHelper.EraseEntity(block);
            Assert.True(ERXBcadHelper.GetBlockByName("Panel").IsNull);
            using (Transaction tr = Doc.TransactionManager.StartTransaction())
            {
                var table = (BlockTable)tr.GetObject(Doc.Database.BlockTableId, OpenMode.ForRead);
                // Erasing the block also removed its reference from model space.
                Assert.DoesNotContain(reference, (BlockTableRecord)tr.GetObject(table[BlockTableRecord.ModelSpace], OpenMode.ForRead));
            }
        }

        [Fact]
        public void JigStepIsStartedSampledAndStoppedByTheDrag()
        {
            var step = new RecordingStep();
            // Each input line answers one point prompt, and a blank line ends the drag with OK:
            // Start, then a sample and a draw for each point, then Stop.
            Assert.Equal(PromptStatus.OK, RunJig(step, "1,2,3\n4,5,6\n\n"));
            Assert.Equal(new[] { "Start", "(1,2,3)", "Draw", "(4,5,6)", "Draw", "Stop" }, step.Calls);
        }

        [Fact]
        public void CancelEndsTheJigWithCancel()
        {
            var step = new RecordingStep();
            // Typing cancel ends the drag with Cancel after one point, and Stop is still called.
            Assert.Equal(PromptStatus.Cancel, RunJig(step, "1,2,3\ncancel\n"));
            Assert.Equal(new[] { "Start", "(1,2,3)", "Draw", "Stop" }, step.Calls);
        }

        private static PromptStatus RunJig(ERXJigStepBase step, string input)
        {
            // The input must be set before Run, since the jig's prompts read from it.
            Editor.Input = new StringReader(input);
            var jig = new ERXDrawJig();
            jig.AddStep(step);
            jig.Initialize();
            return jig.Run(Doc.Editor);
        }

        private class RecordingStep : ERXJigStepBase
        {
            public RecordingStep() : base(new ERXJigData()) { }

            public List<string> Calls { get; } = new List<string>();

            public override SamplerStatus Sampler(JigPrompts prompts)
            {
                // The picked point is logged in its string form, (x,y,z).
                Calls.Add(prompts.AcquirePoint(new JigPromptPointOptions("Point")).Value.ToString());
                return SamplerStatus.OK;
            }

            public override void Start() => Calls.Add("Start");
            public override void Stop() => Calls.Add("Stop");

            public override bool WorldDraw(WorldDraw draw)
            {
                Calls.Add("Draw");
                return true;
            }
        }
    }
}
