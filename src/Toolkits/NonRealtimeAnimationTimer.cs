/*
 * Advances animation only on explicit calls, not on wall-clock time. Each FireTickEvent counts one
 * frame and raises Tick. Elapsed play time is that count times the fixed interval. Start resets
 * the count.
 */
using System;
using Selmevex.Core.Framework.Documents.Animation;

namespace Selmevex.Core.Component.Render.Implementation.Toolkits
{
	/// <summary>
	/// <see cref="IUiTimer"/> implementation for offscreen rendering.
	/// Simply invokes the <see cref="Tick"/> event on demand for each animation frame.
	/// </summary>
	public class NonRealtimeAnimationTimer : IUiTimer
	{
		private readonly double m_intervalSeconds;
		private int m_ticks = 0;
		private bool m_enabled;
		private EventHandler<EventArgs> m_eventHandlers;

		public NonRealtimeAnimationTimer(double intervalSeconds)
		{
			m_intervalSeconds = intervalSeconds;
		}

		public bool Enabled
		{
			get
			{
				return m_enabled;
			}

			private set
			{
				m_enabled = value;
			}
		}

		public event EventHandler<EventArgs> Tick
		{
			add
			{
				m_eventHandlers += value;
			}

			remove
			{
				m_eventHandlers -= value;
			}
		}

		public void Start()
		{
			m_ticks = 0;
			Enabled = true;
		}

		public void Stop()
		{
			Enabled = false;
		}

		public void FireTickEvent()
		{
			m_ticks++;
			// At least one Tick subscriber must be attached, since the delegate is invoked
			// directly; Enabled is not checked.
			m_eventHandlers(this, new EventArgs());
		}

		public double GetCurrentPlayDurationSeconds()
		{
			// For example, 45 ticks at an interval of 1/30 second gives 1.5 seconds.
			return m_ticks * m_intervalSeconds;
		}
	}
}
