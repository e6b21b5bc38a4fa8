using System;
using System.Threading;

namespace App.Exceptions {
	internal static class MessageIdGenerator {
		private static int counter = 0;

		/// <summary>
		///   A unique left part: the hex hash (6 MD5, 7 SHA-1) of the seed, the time and a counter.
		/// </summary>
		public static string UniqueId(object seed, int hashFormat) {
			// The ticks, counter and machine name give different input for two calls in one tick
			// or on two hosts.
			string text = seed + "." + DateTime.Now.Ticks + "." + Interlocked.Increment(ref counter) + "." + Environment.MachineName;
			return ByteSegments.EncodeText(8, ByteSegments.EncodeText(hashFormat, text));
		}

		public static string AddDomain(string idLeft, string fromAddress) {
			if (idLeft.IndexOf('@') >= 0) return idLeft;
			string domain = ByteSegments.EmptyIfNull(fromAddress);
			int at = domain.LastIndexOf('@');
			domain = (at >= 0) ? domain.Substring(at + 1).Trim().TrimEnd('>') : "";
			if (domain.Length == 0) domain = ThreadWaiter.GetHostName();
			return idLeft + "@" + domain;
		}
	}
}
