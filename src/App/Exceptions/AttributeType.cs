using System;
using System.IO;

namespace App.Exceptions {
	/// <summary>
	///   An OBJECT IDENTIFIER (Oid, dotted).
	/// </summary>
	internal sealed class AttributeType : AsnNode {
		public string Oid = "";

		internal override void Encode(MemoryStream output, EncodedData streamed) {
			string[] arcs = Oid.Split('.');
			MemoryStream content = new MemoryStream();
			// The first two arcs share one octet, 40 × first + second, so 1.2 gives 42. At least
			// two arcs are needed.
			content.WriteByte((byte)(int.Parse(arcs[0]) * 40 + int.Parse(arcs[1])));
			for (int i = 2; i < arcs.Length; i++) {
				long arc = long.Parse(arcs[i]);
				int shift = 0;
				while ((arc >> (shift + 7)) > 0) shift += 7;
				for (; shift > 0; shift -= 7) content.WriteByte((byte)(0x80 | ((arc >> shift) & 0x7f)));
				content.WriteByte((byte)(arc & 0x7f));
			}
			WritePrimitive(output, 0x06, content.ToArray());
		}
	}
}
