/*
 * Adapts an enumerator over engine items so each item is handed out through the ItemWrapper
 * delegate.
 */
using System;
using System.Collections;

namespace App.Exceptions {
	/// <summary>
	///   Enumerates a list's engine items as their public wrappers.
	/// </summary>
	internal sealed class WrappingEnumerator : IEnumerator {
		private IEnumerator inner;
		private ItemWrapper wrap;

		internal WrappingEnumerator(IEnumerator inner, ItemWrapper wrap) {
			this.inner = inner;
			this.wrap = wrap;
		}

		public object Current {
			// Null items stay null, and wrap runs again on every read of Current.
			get { return (inner.Current == null) ? null : wrap(inner.Current); }
		}

		public bool MoveNext() {
			return inner.MoveNext();
		}

		public void Reset() {
			inner.Reset();
		}
	}
}
