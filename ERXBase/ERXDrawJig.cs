using System.Collections.Generic;
using Bricscad.EditorInput;
using Teigha.GraphicsInterface;

namespace ERXBase
{
    /// <summary>
    /// What a jig's steps share; each jig derives its own.
    /// </summary>
    public class ERXJigData
    {
    }

    /// <summary>
    /// One stage of a jig: started before its drag, asked for each sample and to draw it, stopped
    /// after the drag.
    /// </summary>
    public abstract class ERXJigStepBase
    {
        protected ERXJigStepBase(ERXJigData jigData)
        {
            JigData = jigData;
        }

        public ERXJigData JigData { get; private set; }

        public abstract SamplerStatus Sampler(JigPrompts prompts);
        public abstract void Start();
        public abstract void Stop();
        public abstract bool WorldDraw(WorldDraw draw);
    }

    /// <summary>
    /// Drags its steps one after another; the current step answers the samples and draws.
    /// </summary>
    public class ERXDrawJig : DrawJig
    {
        private readonly List<ERXJigStepBase> m_steps = new List<ERXJigStepBase>();
        private int m_current;

        public void AddStep(ERXJigStepBase step)
        {
            m_steps.Add(step);
        }

        /// <summary>Makes the first step current.</summary>
        public void Initialize()
        {
            m_current = 0;
        }

        /// <summary>Each step is started, dragged and stopped; a drag not ending in OK ends the run.</summary>
        public PromptStatus Run(Editor ed)
        {
            PromptStatus status = PromptStatus.OK;
            for (; m_current < m_steps.Count && status == PromptStatus.OK; m_current++)
            {
                ERXJigStepBase step = m_steps[m_current];
                step.Start();
                status = ed.Drag(this).Status;
                step.Stop();
            }
            return status;
        }

        protected override SamplerStatus Sampler(JigPrompts prompts)
        {
            return m_steps[m_current].Sampler(prompts);
        }

        protected override bool WorldDraw(WorldDraw draw)
        {
            return m_steps[m_current].WorldDraw(draw);
        }
    }
}
