using System.IO;

namespace App.Exceptions {
	/// <summary>
	///   An AlgorithmIdentifier: the Algorithm and its Parameters (NULL unless left out).
	/// </summary>
	internal sealed class DigestAlgorithm : AsnNode {
		public AttributeType Algorithm = new AttributeType();
		/// <summary>
		/// Defaults to NULL parameters. Replace this to encode other parameters.
		/// </summary>
		public AsnNode Parameters = new NullParameters();

		/// <summary>
		/// A SEQUENCE with Algorithm first, then Parameters.
		/// </summary>
		internal override void Encode(MemoryStream output, EncodedData streamed) {
			WriteConstructed(output, 0x30, streamed, Algorithm, Parameters);
		}
	}
}
