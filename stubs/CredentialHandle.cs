// Stand-in for a cached SSPI credential handle: it is reused while the same settings are asked for.
using System;

namespace nsoftware.Sys.Internal.Public {
	internal sealed class CredentialHandle : IDisposable {
		private SecHandle handle;
		private string settings;

		internal CredentialHandle(SecHandle handle) {
			this.handle = handle;
		}

		private static string Settings(int flags, bool isClient, bool validate, bool isDefault, int protocol, string host, string store, IntPtr certificate) {
			return flags + "|" + isClient + "|" + validate + "|" + isDefault + "|" + protocol + "|" + host + "|" + store + "|" + certificate;
		}

		public bool Matches(int flags, bool isClient, bool validate, bool isDefault, int protocol, string host, string store, IntPtr certificate) {
			return settings == Settings(flags, isClient, validate, isDefault, protocol, host, store, certificate);
		}

		public void Remember(int flags, bool isClient, bool validate, bool isDefault, int protocol, string host, string store, IntPtr certificate) {
			settings = Settings(flags, isClient, validate, isDefault, protocol, host, store, certificate);
		}

		public SecHandle GetHandle() {
			return handle;
		}

		public void Dispose() {
			handle = null;
		}
	}
}
