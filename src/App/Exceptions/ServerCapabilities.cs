using System;

namespace App.Exceptions {
	/// <summary>
	///   Receive state of the current thread's connection: literal mode and the literal bytes still expected.
	/// </summary>
	internal static class ServerCapabilities {
		/// <summary>
		/// ThreadStatic fields start as false and 0 on every thread. Leaving literal mode also
		/// zeroes the remaining count.
		/// </summary>
		[ThreadStatic] private static bool literalMode;
		[ThreadStatic] internal static int remaining;

		public static void SetLiteralMode(bool value) {
			literalMode = value;
			if (!value) remaining = 0;
		}

		public static void SetRemaining(int value) {
			remaining = value;
		}

		public static bool InLiteral() {
			return literalMode && remaining > 0;
		}
	}
}
