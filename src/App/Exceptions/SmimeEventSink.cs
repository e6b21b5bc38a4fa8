namespace App.Exceptions {
	/// <summary>
	///   The UseCryptoAPI path of SecureMailer: the Windows CryptoAPI message functions. They exist only on
	///   Windows, so every operation refuses here; with UseCryptoAPI off (the default) BouncyCastle does the work.
	/// </summary>
	internal sealed class SmimeEventSink {
		internal SmimeEventSink(SecureMailer owner) {
		}

		private static void Refuse() {
			throw new EngineException(204, "UseCryptoAPI is only supported on Windows.");
		}

		public void v() { Refuse(); }
		public void y() { }
		public void W() { Refuse(); }
		public void j() { Refuse(); }
		public void p() { Refuse(); }
		public void N() { Refuse(); }
		public void R() { Refuse(); }
		public void u() { Refuse(); }
		public void F(string inputFile, string outputFile) { Refuse(); }
		public void C(string inputFile, string outputFile) { Refuse(); }
	}
}
