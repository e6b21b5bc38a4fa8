using App.Exceptions;
using System;
using System.ComponentModel;

namespace nsoftware.ValroNix {
	[TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
	public class MessagePart : ICloneable, IDisposable, IDescriptive {

		private MessagePart2 obj = null;

		public MessagePart() {
			obj = new MessagePart2();
		}

		internal MessagePart(MessagePart2 obj) {
			this.obj = obj;
		}




		internal MessagePart2 Unwrap() {
			return obj;
		}

		[System.ComponentModel.DefaultValueAttribute("")]
		public string ContentDisposition {
			get {try {return obj.C();}catch(EngineException ex) {throw (new ValroNixException(ex));} }
		}

		[System.ComponentModel.DefaultValueAttribute("")]
		public string ContentEncoding {
			get {try {return obj.g();}catch(EngineException ex) {throw (new ValroNixException(ex));} }
		}

		[System.ComponentModel.DefaultValueAttribute("")]
		public string ContentId {
			get {try {return obj.F();}catch(EngineException ex) {throw (new ValroNixException(ex));} }
		}

		[System.ComponentModel.DefaultValueAttribute("")]
		public string ContentType {
			get {try {return obj.j();}catch(EngineException ex) {throw (new ValroNixException(ex));} }
		}

		[System.ComponentModel.DefaultValueAttribute("")]
		public string Filename {
			get {try {return obj.H();}catch(EngineException ex) {throw (new ValroNixException(ex));} }
		}

		[System.ComponentModel.DefaultValueAttribute("")]
		public string Id {
			get {try {return obj.p();}catch(EngineException ex) {throw (new ValroNixException(ex));} }
		}

		[System.ComponentModel.DefaultValueAttribute("")]
		public string MultipartMode {
			get {try {return obj.i();}catch(EngineException ex) {throw (new ValroNixException(ex));} }
		}

		[System.ComponentModel.DefaultValueAttribute("")]
		public string Parameters {
			get {try {return obj.d();}catch(EngineException ex) {throw (new ValroNixException(ex));} }
		}

		[System.ComponentModel.DefaultValueAttribute(0)]
		public long Size {
			get {try {return obj.O();}catch(EngineException ex) {throw (new ValroNixException(ex));} }
		}



		public void Dispose() { if (obj != null && obj is System.IDisposable) { ((System.IDisposable) obj).Dispose(); } obj = null; }

		public object Clone() {return new MessagePart((MessagePart2)obj.Clone());}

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
