namespace App.Exceptions {
	/// <summary>
	///   The UseCryptoAPI path of SecureMailer: the Windows CryptoAPI message functions. They exist only on
	///   Windows, so every operation refuses here; with UseCryptoAPI off (the default) BouncyCastle does the work.
	/// </summary>
	internal sealed class SmimeEventSink {
		/// <summary>
		/// The owner is not kept; no state exists to release.
		/// </summary>
		internal SmimeEventSink(SecureMailer owner) {
		}

		private static void Refuse() {
			throw new EngineException(204, "UseCryptoAPI is only supported on Windows.");
		}

		public void PrepareStreams() { Refuse(); }
		/// <summary>
		/// Does nothing instead of refusing, so it can run in a finally block after a refused
		/// operation without replacing that exception.
		/// </summary>
		public void Cleanup() { }
		public void Encrypt() { Refuse(); }
		public void Sign() { Refuse(); }
		public void SignAndEncrypt() { Refuse(); }
		public void Decrypt() { Refuse(); }
		public void Verify() { Refuse(); }
		public void DecryptAndVerify() { Refuse(); }
		public void DecryptStreams(string inputFile, string outputFile) { Refuse(); }
		public void EncryptStreams(string inputFile, string outputFile) { Refuse(); }
	}
}
