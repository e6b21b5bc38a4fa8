/*
 * Public header field and value backed by a HeaderValue engine object; Field and Value read and
 * write that object directly, with no validation here.
 */
using App.Exceptions;
using System;
using System.ComponentModel;

namespace nsoftware.ValroNix {
	/// <summary>
	///   A header field and its value.
	/// </summary>
	[TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
	public class Header : ICloneable {

		private HeaderValue obj = null;

		public Header() {
			obj = new HeaderValue();
		}

		public Header(string field, string value) {
			obj = new HeaderValue(field, value);
		}

		/// <summary>
		/// Wraps by reference, so edits reach the engine object, such as an item of a HeaderList.
		/// </summary>
		internal Header(HeaderValue obj) {
			this.obj = obj;
		}

		internal HeaderValue Unwrap() {
			return obj;
		}

		[System.ComponentModel.DefaultValueAttribute("")]
		public string Field {
			get {return obj.GetName();}
			set {obj.SetName(value);}
		}

		[System.ComponentModel.DefaultValueAttribute("")]
		public string Value {
			get {return obj.GetValue();}
			set {obj.SetValue(value);}
		}

		public object Clone() {return new Header((HeaderValue)obj.Clone());}
	}
}
