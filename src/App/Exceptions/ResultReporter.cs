namespace App.Exceptions {
	/// <summary>
	///   Reports who a message is encrypted for and who signed it (RecipientInfo, SignerCertInfo), without
	///   decrypting, verifying or writing anything.
	/// </summary>
	internal class ResultReporter {
		private ISmimeComponent component;

		internal ResultReporter(ISmimeComponent component) {
			this.component = component;
		}

		/// <summary>
		/// With decrypt and verify both off and no output, decoding only fires the info events and
		/// writes nothing.
		/// </summary>
		public void Report(string outerHeaders, MessageStreamAdapter input) {
			new SignatureVerifier(component, null, null).Decode(outerHeaders, input);
		}
	}
}
