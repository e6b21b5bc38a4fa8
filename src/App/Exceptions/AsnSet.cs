using System;
using System.Collections.Generic;
using System.IO;

namespace App.Exceptions {
	/// <summary>
	///   A SET OF nodes (Add adds one), in DER order; a context tag replaces the SET tag when given.
	/// </summary>
	internal class AsnSet<T> : AsnNode where T : AsnNode {
		private List<T> items = new List<T>();
		private int tag;

		internal AsnSet() : this(0x31) {
		}

		internal AsnSet(int tag) {
			this.tag = tag;
		}

		public void Add(T item) {
			items.Add(item);
		}

		internal override void Encode(MemoryStream output, EncodedData streamed) {
			// DER orders a SET OF by its encodings, so each item is encoded in full and sorted as
			// an octet string. This holds while streaming too.
			List<byte[]> encodings = items.ConvertAll(item => item.ToDer());
			encodings.Sort(Compare);
			MemoryStream content = new MemoryStream();
			foreach (byte[] encoding in encodings) content.Write(encoding, 0, encoding.Length);
			WritePrimitive(output, tag, content.ToArray());
		}

		/// <summary>
		/// Unsigned byte order. When one encoding is a prefix of the other, the shorter sorts
		/// first.
		/// </summary>
		private static int Compare(byte[] x, byte[] y) {
			for (int i = 0; i < Math.Min(x.Length, y.Length); i++) {
				if (x[i] != y[i]) return x[i].CompareTo(y[i]);
			}
			return x.Length.CompareTo(y.Length);
		}
	}
}
