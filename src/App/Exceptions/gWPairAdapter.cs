using System;

namespace App.Exceptions {
	
	internal class gWPairAdapter : NntpSession {
		public gWPairAdapter(Object obj, Object state) : base(obj, state) {
		}
	}
}
