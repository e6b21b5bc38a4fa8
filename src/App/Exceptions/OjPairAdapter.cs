using System;

namespace App.Exceptions {
	
	internal class OjPairAdapter : MimeMessageSession {
		public OjPairAdapter(Object obj, Object state) : base(obj, state) {
		}
	}
}
