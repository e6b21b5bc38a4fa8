using System;

namespace App.Exceptions {
	
	internal class HtmlMailerEngine : MimeMessageBuilder {
		public HtmlMailerEngine(Object obj, Object state) : base(obj, state) {
		}
	}
}
