// Stand-in for the kernel32 error functions: the last error of these stand-ins, and messages for codes.
using System;
using System.ComponentModel;

namespace nsoftware.Sys.Internal.Public {
	internal static class NSSystem {
		[ThreadStatic] internal static int LastError;

		public static int GetLastError() {
			return LastError;
		}

		public static string FormatMessage(int code) {
			return "0x" + code.ToString("X8") + " " + new Win32Exception(code).Message;
		}

		public static string FormatLastError() {
			return FormatMessage(LastError);
		}
	}
}
