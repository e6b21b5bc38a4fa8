// Stand-in for the error of a failed Windows system call: its Win32 code and message.
using System;

namespace nsoftware.Sys.Internal.Public {
	internal class NSSystemException : Exception {
		internal int Code;

		internal NSSystemException(int code, string message) : base(message) {
			Code = code;
		}
	}
}
