using App.Exceptions;
using System;
using System.ComponentModel;

namespace nsoftware.ValroNix {
	/// <summary>
	///   A recipient of a message: its address, name, RCPT TO options and type (0 To, 1 Cc, 2 Bcc).
	/// </summary>
	[TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
	public class MessageRecipient : ICloneable {

		private EnvelopeAddress obj = null;

		public MessageRecipient() {
			obj = new EnvelopeAddress();
		}

		public MessageRecipient(string address) {
			obj = new EnvelopeAddress("", address, "", 0);
		}

		/// <summary>
		/// Shares the given EnvelopeAddress instead of copying it, so setters on this wrapper
		/// change the caller's object, and Unwrap hands back that same instance.
		/// </summary>
		internal MessageRecipient(EnvelopeAddress obj) {
			this.obj = obj;
		}

		internal EnvelopeAddress Unwrap() {
			return obj;
		}

		public string Address {
			get {return obj.GetAddress();}
			set {obj.SetAddress(value);}
		}

		public string Name {
			get {return obj.GetName();}
			set {obj.SetName(value);}
		}

		public string Options {
			get {return obj.GetOptions();}
			set {obj.SetOptions(value);}
		}

		public int RecipientType {
			get {return obj.GetKind();}
			set {obj.SetKind(value);}
		}

		/// <summary>
		/// Wraps obj.Clone() rather than obj, so the copy's setters go to that returned object
		/// instead of this one's.
		/// </summary>
		public object Clone() {return new MessageRecipient((EnvelopeAddress)obj.Clone());}
	}
}
