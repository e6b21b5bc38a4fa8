using System;
using System.Threading;

namespace App.Exceptions {
	/// <summary>
	///   Blocking-action state: the timeout, the thread that owns the running action, and the activity clock.
	/// </summary>
	internal abstract class ITimeoutSettings : ClientContext {
		protected internal Thread ownerThread;
		private int timeout = 60;
		private DateTime lastActivity = DateTime.Now;

		protected ITimeoutSettings(object syncRoot) : base(syncRoot) {
		}

		public int GetTimeout() {
			return timeout;
		}

		/// <summary>
		///   The timeout in seconds of every wait; 0 waits forever.
		/// </summary>
		public void SetConnectionTimeout(int value) {
			timeout = value;
		}

		public void SetOwnerThread(Thread owner) {
			ownerThread = owner;
		}

		/// <summary>
		///   Activity happened: the timeout counts from now.
		/// </summary>
		public void MarkActivity(int unused) {
			lastActivity = DateTime.Now;
		}

		/// <summary>
		///   Milliseconds left before the timeout; -1 for no timeout.
		/// </summary>
		internal int RemainingTime() {
			if (timeout == 0) return -1;
			// Counts from the last MarkActivity, not from when the wait began. With timeout 60 and
			// activity 59.5 s ago, 500 ms are left.
			double left = (lastActivity.AddSeconds(timeout) - DateTime.Now).TotalMilliseconds;
			if (left <= 0) throw new EngineException(201, "Timeout.");
			// Rounds up, so a remainder under 1 ms gives 1 rather than 0.
			return (int)Math.Ceiling(left);
		}

		/// <summary>
		///   Actions run synchronously on the caller's thread, so there are no queued events to process.
		/// </summary>
		public void DoEvents() {
		}
	}
}
