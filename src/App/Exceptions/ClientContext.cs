using System;

namespace App.Exceptions {
	/// <summary>
	///   The root of every engine: the sync object, the charset codec, Config and the pending error.
	/// </summary>
	internal abstract class ClientContext : IDisposable {
		/// <summary>
		/// These arrays are shared by every engine, and writing into one changes it for all of
		/// them.
		/// </summary>
		internal static readonly byte[] CrLf = new byte[] {13, 10};
		internal static readonly byte[] EmptyBytes = new byte[0];
		internal static readonly byte[] Cr = new byte[] {13};
		internal static readonly byte[] Lf = new byte[] {10};
		internal static bool FipsMode = false;

		protected internal object syncRoot;
		protected internal CharsetCodec codec = new CharsetCodec();
		protected internal EngineException pendingError;

		protected ClientContext(object syncRoot) {
			// A null sync object is replaced by a private one, so there is always something to
			// lock on.
			this.syncRoot = (syncRoot == null) ? new object() : syncRoot;
		}

		/// <summary>
		///   No licence key is installed here, so no runtime licence exempts a component from the check.
		/// </summary>
		internal static bool HasRuntimeLicense() {
			return false;
		}

		public object GetSyncRoot() {
			return syncRoot;
		}

		public virtual void SetSyncRoot(object value) {
			syncRoot = (value == null) ? new object() : value;
		}

		public void Dispose() {
			Dispose(true);
		}

		/// <summary>
		/// Does nothing here. Subclasses release their resources by overriding it.
		/// </summary>
		public virtual void Dispose(bool disposing) {
		}

		public string GetCharset() {
			return codec.GetCharset();
		}

		public void SetCharset(string value) {
			codec.SetCharset(value);
		}

		/// <summary>
		///   Sets the code-page mode: 1 is Japanese (ISO-2022-JP).
		/// </summary>
		public virtual void SetCodePageMode(int mode) {
			codec.codePageMode = mode;
		}

		public string Config(string configurationString) {
			return ReadSetting(new CommandArgs(configurationString));
		}

		/// <summary>
		/// Subclasses handle their own names first and pass the rest down here. A name that nothing
		/// handles ends in error 101.
		/// </summary>
		protected internal virtual string ReadSetting(CommandArgs args) {
			if (args.NameIs("Charset") || args.NameIs("Encoding")) {
				if (args.IsQuery()) return codec.GetCharset();
				// The raw, untrimmed value is used. An empty value resets the charset to utf-8.
				codec.SetCharset(args.GetRawValue());
				return "";
			}
			throw new EngineException(101, "Unknown configuration setting.");
		}

		/// <summary>
		///   Keeps an exception thrown by a user event handler; the running action throws it when it ends.
		/// </summary>
		public void ReportException(Exception e) {
			// Only the first exception is kept, and later ones are dropped until ThrowPendingError
			// runs.
			if (pendingError == null) pendingError = (e is EngineException) ? (EngineException)e : new EngineException(e);
		}

		/// <summary>
		///   Ends an action: throws the pending error, if any, and clears it.
		/// </summary>
		public void ThrowPendingError() {
			EngineException pending = pendingError;
			// Cleared before throwing, so the next action does not throw the same error again.
			pendingError = null;
			if (pending != null) throw pending;
		}

		/// <summary>
		///   Reports an error that does not stop the running action.
		/// </summary>
		public virtual void ReportError(EngineException e) {
			FireError(e.GetCode(), e.GetDescription());
		}

		/// <summary>
		/// Does nothing here. Subclasses raise their Error event by overriding it.
		/// </summary>
		public virtual void FireError(int code, string description) {
		}
	}
}
