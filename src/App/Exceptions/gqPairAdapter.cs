using System;
namespace App.Exceptions {
	internal class gqPairAdapter : Pop3Client {
		public gqPairAdapter(Object obj, Object state) : base(obj, state) {
		}
	}
}
