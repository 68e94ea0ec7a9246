using System;
using System.Diagnostics;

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
        private readonly Stopwatch m_stopwatch = new Stopwatch();
        private IEvaluatedAnimationSequence m_sequence;
        private int m_lastFrameIndex;

        /// <summary>Creates an engine for a target and a timer.</summary>
        public AnimationEngine(IAnimationTarget target, IUiTimer timer)
        {
            m_target = target ?? throw new ArgumentNullException(nameof(target));
            m_timer = timer ?? throw new ArgumentNullException(nameof(timer));
            GetCurrentPlayDurationSeconds = () => m_stopwatch.Elapsed.TotalSeconds;
        }

        /// <summary>The play time in seconds; by default the wall-clock time since Play.</summary>
        public Func<double> GetCurrentPlayDurationSeconds { get; set; }

        /// <summary>Starts playing a sequence (a sequence still playing is stopped, unsuccessful).</summary>
        public void Play(IEvaluatedAnimationSequence sequence)
        {
            if (sequence == null)
            {
                throw new ArgumentNullException(nameof(sequence));
            }
            if (m_sequence != null)
            {
                Finish(false);
            }
            m_sequence = sequence;
            m_lastFrameIndex = -1;
            m_target.StartAnimation(sequence);
            m_timer.Tick += OnTick;
            m_stopwatch.Restart();
            m_timer.Start();
        }

        private void OnTick(object sender, EventArgs e)
        {
            if (m_sequence == null)
            {
                return;
            }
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
            Finish(true);
        }

        private void Update(int frameIndex, double time)
        {
            var frames = m_sequence.Frames;
            var endFrame = frameIndex + 1 < frames.Count ? frames[frameIndex + 1] : null;
            var seekRequired = frameIndex != m_lastFrameIndex;
            m_lastFrameIndex = frameIndex;
            m_target.UpdateAnimation(frames[frameIndex], time, endFrame, seekRequired);
        }

        private void Finish(bool successful)
        {
            m_timer.Stop();
            m_timer.Tick -= OnTick;
            m_stopwatch.Stop();
            m_sequence = null;
            m_target.StopAnimation(successful);
        }
    }
}
