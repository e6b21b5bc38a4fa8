using App.Exceptions;
using System;
using System.ComponentModel;

namespace nsoftware.ValroNix {
	[TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
	public class MessageInfo : ICloneable, IDisposable, IDescriptive {

		private MessageInfo2 obj = null;

		public MessageInfo() {
			obj = new MessageInfo2();
		}

		internal MessageInfo(MessageInfo2 obj) {
			this.obj = obj;
		}




		internal MessageInfo2 Unwrap() {
			return obj;
		}

		[System.ComponentModel.DefaultValueAttribute("")]
		public string Date {
			get {try {return obj.H();}catch(EngineException ex) {throw (new ValroNixException(ex));} }
		}

		[System.ComponentModel.DefaultValueAttribute("")]
		public string Flags {
			get {try {return obj.g();}catch(EngineException ex) {throw (new ValroNixException(ex));} }
		}

		[System.ComponentModel.DefaultValueAttribute("")]
		public string From {
			get {try {return obj.u();}catch(EngineException ex) {throw (new ValroNixException(ex));} }
		}

		[System.ComponentModel.DefaultValueAttribute("")]
		public string MessageId {
			get {try {return obj.s();}catch(EngineException ex) {throw (new ValroNixException(ex));} }
		}

		[System.ComponentModel.DefaultValueAttribute(0)]
		public long Size {
			get {try {return obj.d();}catch(EngineException ex) {throw (new ValroNixException(ex));} }
		}

		[System.ComponentModel.DefaultValueAttribute("")]
		public string Subject {
			get {try {return obj.p();}catch(EngineException ex) {throw (new ValroNixException(ex));} }
		}


		public void Dispose() { if (obj != null && obj is System.IDisposable) { ((System.IDisposable) obj).Dispose(); } obj = null; }

		public object Clone() {return new MessageInfo((MessageInfo2)obj.Clone());}

		[EditorBrowsableAttribute(EditorBrowsableState.Never)]
		public string[] GetDescriptiveProps() {
			if (obj is IDescriptive) return ((IDescriptive) obj).GetDescriptiveProps();
			else return new string[] {};
		}

		[EditorBrowsableAttribute(EditorBrowsableState.Never)]
		public bool GetShouldSerialize() {
			if (obj is IDescriptive) return ((IDescriptive) obj).GetShouldSerialize();
			else return false;
		}

	}
}
