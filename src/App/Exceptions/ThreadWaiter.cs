using System;
using System.Collections;
using System.Threading;

namespace App.Exceptions {
	internal static class ThreadWaiter {
		/// <summary>
		///   Waits on the sync object, releasing its lock while waiting.
		/// </summary>
		public static void Wait(object sync, int ms) {
			// Returns after ms milliseconds even without a pulse, so callers must recheck their
			// condition.
			lock (sync) Monitor.Wait(sync, ms);
		}

		public static void NotifyAll(object sync) {
			lock (sync) Monitor.PulseAll(sync);
		}

		public static string GetHostName() {
			return System.Net.Dns.GetHostName();
		}

		public static void Put(IDictionary d, object key, object value) {
			d[key] = value;
		}

		public static object Get(IDictionary d, object key) {
			// Null both for a missing key and for a key stored with null.
			return d.Contains(key) ? d[key] : null;
		}
	}
}
