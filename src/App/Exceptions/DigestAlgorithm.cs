using System.IO;

namespace App.Exceptions {
	/// <summary>
	///   An AlgorithmIdentifier: the algorithm O and its parameters F (NULL unless left out).
	/// </summary>
	internal sealed class DigestAlgorithm : AsnNode {
		public AttributeType O = new AttributeType();
		public AsnNode F = new NullParameters();

		internal override void Encode(MemoryStream output, EncodedData streamed) {
			WriteConstructed(output, 0x30, streamed, O, F);
		}
	}
}
