/*
 * Wraps a MessageInfoEntry as an object with read-only summary fields for one message. Each
 * property forwards to one getter on the entry and turns an EngineException into a
 * ValroNixException. Lists create these around existing entries through the internal constructor
 * and recover the entry with Unwrap.
 */
using App.Exceptions;
using System;
using System.ComponentModel;

namespace nsoftware.ValroNix {
	/// <summary>
	/// Lets a property grid show the fields as an expandable node.
	/// </summary>
	[TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
	public class MessageInfo : ICloneable, IDisposable, IDescriptive {

		/// <summary>
		/// Shared with whoever passed it to the internal constructor; Dispose sets it to null,
		/// after which the getters must not be used.
		/// </summary>
		private MessageInfoEntry obj = null;

		public MessageInfo() {
			obj = new MessageInfoEntry();
		}

		internal MessageInfo(MessageInfoEntry obj) {
			this.obj = obj;
		}




		/// <summary>
		/// Hands back the wrapped entry itself so MessageInfoList can store entries rather than
		/// wrappers.
		/// </summary>
		internal MessageInfoEntry Unwrap() {
			return obj;
		}

		[System.ComponentModel.DefaultValueAttribute("")]
		public string Date {
			get {try {return obj.GetDate();}catch(EngineException ex) {throw (new ValroNixException(ex));} }
		}

		[System.ComponentModel.DefaultValueAttribute("")]
		public string Flags {
			get {try {return obj.GetFlags();}catch(EngineException ex) {throw (new ValroNixException(ex));} }
		}

		[System.ComponentModel.DefaultValueAttribute("")]
		public string From {
			get {try {return obj.GetFrom();}catch(EngineException ex) {throw (new ValroNixException(ex));} }
		}

		[System.ComponentModel.DefaultValueAttribute("")]
		public string MessageId {
			// Read from the entry's GetId.
			get {try {return obj.GetId();}catch(EngineException ex) {throw (new ValroNixException(ex));} }
		}

		[System.ComponentModel.DefaultValueAttribute(0)]
		public long Size {
			get {try {return obj.GetSize();}catch(EngineException ex) {throw (new ValroNixException(ex));} }
		}

		[System.ComponentModel.DefaultValueAttribute("")]
		public string Subject {
			get {try {return obj.GetSubject();}catch(EngineException ex) {throw (new ValroNixException(ex));} }
		}


		/// <summary>
		/// The entry is disposed only if it implements IDisposable; a repeat call finds obj null
		/// and does nothing.
		/// </summary>
		public void Dispose() { if (obj != null && obj is System.IDisposable) { ((System.IDisposable) obj).Dispose(); } obj = null; }

		/// <summary>
		/// How deep the copy goes is decided by MessageInfoEntry.Clone; the new wrapper holds only
		/// what that returns.
		/// </summary>
		public object Clone() {return new MessageInfo((MessageInfoEntry)obj.Clone());}

		[EditorBrowsableAttribute(EditorBrowsableState.Never)]
		public string[] GetDescriptiveProps() {
			// Without IDescriptive on the entry, this yields an empty array and GetShouldSerialize
			// yields false.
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
