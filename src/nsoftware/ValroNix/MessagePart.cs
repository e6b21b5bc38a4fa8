/*
 * Wraps a MessagePartEntry so callers read one message part's fields as read-only properties. Each
 * getter forwards to one entry method and converts an EngineException into a ValroNixException.
 * The public constructor starts from a new empty entry. The internal one shares an entry built
 * elsewhere, and Unwrap returns that entry so MessagePartList can store entries and rewrap them on
 * each read.
 */
using App.Exceptions;
using System;
using System.ComponentModel;

namespace nsoftware.ValroNix {
	/// <summary>
	/// Makes the part show as an expandable node in a property grid.
	/// </summary>
	[TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
	public class MessagePart : ICloneable, IDisposable, IDescriptive {

		/// <summary>
		/// Dispose sets this to null, and every getter dereferences it, so no property may be read
		/// after Dispose.
		/// </summary>
		private MessagePartEntry obj = null;

		public MessagePart() {
			obj = new MessagePartEntry();
		}

		internal MessagePart(MessagePartEntry obj) {
			this.obj = obj;
		}




		/// <summary>
		/// Returns the same entry instance, not a copy.
		/// </summary>
		internal MessagePartEntry Unwrap() {
			return obj;
		}

		[System.ComponentModel.DefaultValueAttribute("")]
		public string ContentDisposition {
			// Read from the entry's GetDisposition.
			get {try {return obj.GetDisposition();}catch(EngineException ex) {throw (new ValroNixException(ex));} }
		}

		[System.ComponentModel.DefaultValueAttribute("")]
		public string ContentEncoding {
			get {try {return obj.GetEncoding();}catch(EngineException ex) {throw (new ValroNixException(ex));} }
		}

		[System.ComponentModel.DefaultValueAttribute("")]
		public string ContentId {
			get {try {return obj.GetContentId();}catch(EngineException ex) {throw (new ValroNixException(ex));} }
		}

		[System.ComponentModel.DefaultValueAttribute("")]
		public string ContentType {
			get {try {return obj.GetContentType();}catch(EngineException ex) {throw (new ValroNixException(ex));} }
		}

		[System.ComponentModel.DefaultValueAttribute("")]
		public string Filename {
			get {try {return obj.GetFileName();}catch(EngineException ex) {throw (new ValroNixException(ex));} }
		}

		[System.ComponentModel.DefaultValueAttribute("")]
		public string Id {
			// Read from the entry's GetPartId.
			get {try {return obj.GetPartId();}catch(EngineException ex) {throw (new ValroNixException(ex));} }
		}

		[System.ComponentModel.DefaultValueAttribute("")]
		public string MultipartMode {
			// Read from the entry's GetMultipartType.
			get {try {return obj.GetMultipartType();}catch(EngineException ex) {throw (new ValroNixException(ex));} }
		}

		[System.ComponentModel.DefaultValueAttribute("")]
		public string Parameters {
			get {try {return obj.GetParameters();}catch(EngineException ex) {throw (new ValroNixException(ex));} }
		}

		[System.ComponentModel.DefaultValueAttribute(0)]
		public long Size {
			get {try {return obj.GetSize();}catch(EngineException ex) {throw (new ValroNixException(ex));} }
		}



		/// <summary>
		/// Disposes the entry only when it implements IDisposable; a second call finds obj null and
		/// does nothing.
		/// </summary>
		public void Dispose() { if (obj != null && obj is System.IDisposable) { ((System.IDisposable) obj).Dispose(); } obj = null; }

		/// <summary>
		/// The new part wraps MessagePartEntry.Clone's result, so copy depth depends on that
		/// method.
		/// </summary>
		public object Clone() {return new MessagePart((MessagePartEntry)obj.Clone());}

		[EditorBrowsableAttribute(EditorBrowsableState.Never)]
		public string[] GetDescriptiveProps() {
			// An entry lacking IDescriptive gives an empty array here and false from
			// GetShouldSerialize.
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
