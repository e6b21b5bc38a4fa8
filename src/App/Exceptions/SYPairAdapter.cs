using System;

namespace App.Exceptions {
	
	internal class SYPairAdapter : MimeMessageBuilder {
		public SYPairAdapter(Object obj, Object state) : base(obj, state) {
		}
	}
}
