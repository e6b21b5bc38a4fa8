using System;
using System.Collections;
using System.Threading;

namespace App.Exceptions {
	internal static class ThreadWaiter {
		/// <summary>
		///   Waits on the sync object, releasing its lock while waiting.
		/// </summary>
		public static void Wait(object sync, int ms) {
			lock (sync) Monitor.Wait(sync, ms);
		}

		public static void d(object sync) {
			lock (sync) Monitor.PulseAll(sync);
		}

		public static string m() {
			return System.Net.Dns.GetHostName();
		}

		public static void N(IDictionary d, object key, object value) {
			d[key] = value;
		}

		public static object L(IDictionary d, object key) {
			return d.Contains(key) ? d[key] : null;
		}
	}
}
