/*
 * Read-only public view of a MailboxEntry: name, delimiter and flags come straight from it, and no
 * setter exists.
 */
using App.Exceptions;
using System;
using System.ComponentModel;

namespace nsoftware.ValroNix {
	/// <summary>
	///   A mailbox listed by the server.
	/// </summary>
	[TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
	public class Mailbox : ICloneable {

		private MailboxEntry obj = null;

		/// <summary>
		/// A new Mailbox has an empty name, delimiter and flags.
		/// </summary>
		public Mailbox() {
			obj = new MailboxEntry();
		}

		internal Mailbox(MailboxEntry obj) {
			this.obj = obj;
		}

		internal MailboxEntry Unwrap() {
			return obj;
		}

		public string Name {
			get {return obj.GetName();}
		}

		public string Delimiter {
			get {return obj.GetDelimiter();}
		}

		public string Flags {
			get {return obj.GetFlags();}
		}

		/// <summary>
		/// MailboxEntry's clone is a memberwise copy of its three strings.
		/// </summary>
		public object Clone() {return new Mailbox((MailboxEntry)obj.Clone());}
	}
}
