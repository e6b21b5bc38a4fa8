using App.Exceptions;
using System;
using System.ComponentModel;

namespace nsoftware.ValroNix {
	/// <summary>
	///   A newsgroup listed by the server.
	/// </summary>
	[TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
	public class GroupInfo : ICloneable {

		private ServerInfo obj = null;

		/// <summary>
		/// Properties read through to obj each time.
		/// </summary>
		internal GroupInfo(ServerInfo obj) {
			this.obj = obj;
		}

		internal ServerInfo Unwrap() {
			return obj;
		}

		public string Group {
			get {return obj.GetGroup();}
		}

		public int FirstArticle {
			get {return obj.GetFirstArticle();}
		}

		public int LastArticle {
			get {return obj.GetLastArticle();}
		}

		public bool CanPost {
			get {return obj.CanPost();}
		}

		/// <summary>
		/// Wraps a clone of the ServerInfo instead of the same instance.
		/// </summary>
		public object Clone() {return new GroupInfo((ServerInfo)obj.Clone());}
	}
}
