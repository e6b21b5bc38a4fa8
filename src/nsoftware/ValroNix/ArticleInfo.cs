/*
 * Presents one overview entry as an object whose read-only properties each forward to a getter on
 * the held OverviewEntry. The public constructor makes a fresh entry. The internal one adopts an
 * entry built elsewhere, and Unwrap hands that same entry back; the list classes use this pair to
 * move between wrapper and entry. Every getter turns an EngineException into a ValroNixException
 * and lets other exceptions pass unchanged.
 */
using App.Exceptions;
using System;
using System.ComponentModel;

namespace nsoftware.ValroNix {
	/// <summary>
	/// ExpandableObjectConverter lets a property grid show these properties as an expandable node.
	/// </summary>
	[TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
	public class ArticleInfo : ICloneable, IDisposable, IDescriptive {

		/// <summary>
		/// The only state: every property reads through it, and Dispose sets it to null, so no
		/// getter may run after Dispose.
		/// </summary>
		private OverviewEntry obj = null;

		public ArticleInfo() {
			obj = new OverviewEntry();
		}

		internal ArticleInfo(OverviewEntry obj) {
			this.obj = obj;
		}




		/// <summary>
		/// Returns the held entry itself, not a copy, so the caller and this wrapper share one
		/// entry.
		/// </summary>
		internal OverviewEntry Unwrap() {
			return obj;
		}

		/// <summary>
		/// DefaultValue only tells designers and serializers what counts as the default; the value
		/// still comes from the entry.
		/// </summary>
		[System.ComponentModel.DefaultValueAttribute(0)]
		public int ArticleLines {
			get {try {return obj.GetLines();}catch(EngineException ex) {throw (new ValroNixException(ex));} }
		}

		[System.ComponentModel.DefaultValueAttribute(0)]
		public int ArticleNumber {
			get {try {return obj.GetNumber();}catch(EngineException ex) {throw (new ValroNixException(ex));} }
		}

		[System.ComponentModel.DefaultValueAttribute(0)]
		public int ArticleSize {
			get {try {return obj.GetSize();}catch(EngineException ex) {throw (new ValroNixException(ex));} }
		}

		[System.ComponentModel.DefaultValueAttribute("")]
		public string Date {
			get {try {return obj.GetDate();}catch(EngineException ex) {throw (new ValroNixException(ex));} }
		}

		[System.ComponentModel.DefaultValueAttribute("")]
		public string From {
			get {try {return obj.GetFrom();}catch(EngineException ex) {throw (new ValroNixException(ex));} }
		}

		[System.ComponentModel.DefaultValueAttribute("")]
		public string MessageId {
			get {try {return obj.GetMessageId();}catch(EngineException ex) {throw (new ValroNixException(ex));} }
		}

		[System.ComponentModel.DefaultValueAttribute("")]
		public string OtherHeaders {
			get {try {return obj.GetOtherHeaders();}catch(EngineException ex) {throw (new ValroNixException(ex));} }
		}

		[System.ComponentModel.DefaultValueAttribute("")]
		public string References {
			get {try {return obj.GetReferences();}catch(EngineException ex) {throw (new ValroNixException(ex));} }
		}

		[System.ComponentModel.DefaultValueAttribute("")]
		public string Subject {
			get {try {return obj.GetSubject();}catch(EngineException ex) {throw (new ValroNixException(ex));} }
		}



		/// <summary>
		/// Disposes the entry only when it implements IDisposable, then drops it; a second call
		/// does nothing because obj is already null.
		/// </summary>
		public void Dispose() { if (obj != null && obj is System.IDisposable) { ((System.IDisposable) obj).Dispose(); } obj = null; }

		/// <summary>
		/// The copy wraps the result of the entry's own Clone, so how deep the copy goes is up to
		/// OverviewEntry.
		/// </summary>
		public object Clone() {return new ArticleInfo((OverviewEntry)obj.Clone());}

		[EditorBrowsableAttribute(EditorBrowsableState.Never)]
		public string[] GetDescriptiveProps() {
			// An entry that does not implement IDescriptive gives an empty array here and false
			// from GetShouldSerialize.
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
