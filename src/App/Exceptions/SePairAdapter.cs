using System;

namespace App.Exceptions {
	
	internal class SePairAdapter : ImapSession {
		public SePairAdapter(Object obj, Object state) : base(obj, state) {
		}
	}
}
