using System;

namespace Selmevex.Core.Framework.Documents.Animation
{
    /// <summary>
    /// Plays an animation on a target, driven by a timer: on each tick it shows the frame whose
    /// span holds the play time, and after the last span it makes a last update and stops.
    /// </summary>
    public class AnimationEngine
    {
        private readonly IAnimationTarget m_target;
        private readonly IUiTimer m_timer;
        private IEvaluatedAnimationSequence m_sequence;
        private int m_lastFrameIndex;

        /// <summary>Creates an engine for a target and a timer.</summary>
        public AnimationEngine(IAnimationTarget target, IUiTimer timer)
        {
            m_target = target;
            m_timer = timer;
        }

        /// <summary>The play time in seconds.</summary>
        public Func<double> GetCurrentPlayDurationSeconds { get; set; }

        /// <summary>Starts playing a sequence.</summary>
        public void Play(IEvaluatedAnimationSequence sequence)
        {
            m_sequence = sequence;
            m_lastFrameIndex = -1;
            m_target.StartAnimation(sequence);
            m_timer.Tick += OnTick;
            m_timer.Start();
        }

        private void OnTick(object sender, EventArgs e)
        {
            var frames = m_sequence.Frames;
            var playTime = GetCurrentPlayDurationSeconds();
            var spanStart = 0.0;
            for (var i = 0; i < frames.Count; ++i)
            {
                if (playTime < spanStart + frames[i].Time)
                {
                    Update(i, playTime - spanStart);
                    return;
                }
                spanStart += frames[i].Time;
            }
            if (frames.Count > 0)
            {
                Update(frames.Count - 1, frames[frames.Count - 1].Time);
            }
            Finish();
        }

        private void Update(int frameIndex, double time)
        {
            var frames = m_sequence.Frames;
            var endFrame = frameIndex + 1 < frames.Count ? frames[frameIndex + 1] : null;
            var seekRequired = frameIndex != m_lastFrameIndex;
            m_lastFrameIndex = frameIndex;
            m_target.UpdateAnimation(frames[frameIndex], time, endFrame, seekRequired);
        }

        private void Finish()
        {
            m_timer.Stop();
            m_timer.Tick -= OnTick;
            m_sequence = null;
            m_target.StopAnimation(true);
        }
    }
}
