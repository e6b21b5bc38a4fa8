/*
 * Adapts a non-generic enumerator to IEnumerator<Mailbox> by passing each current item through the
 * ItemWrapper delegate the list supplies; null items come back as null without calling it.
 */
using App.Exceptions;
using System.Collections;
using System.Collections.Generic;

namespace nsoftware.ValroNix {
  public class MailboxEnumerator : IEnumerator<Mailbox> {
    private ItemWrapper Wrap;
    private IEnumerator m_Enumerator = null;

    internal MailboxEnumerator(IEnumerator enumerator, ItemWrapper wrap) {
      m_Enumerator = enumerator;
      Wrap = wrap;
    }

    protected object WrapHelper(object o) {
      return (o == null) ? null : Wrap(o);
    }

    public Mailbox Current {
      // The delegate may build a new wrapper on every read, so two reads of Current need not
      // return the same object.
      get {return (Mailbox)WrapHelper(m_Enumerator.Current);}
    }

    object IEnumerator.Current {
      get {return WrapHelper(m_Enumerator.Current);}
    }

    public bool MoveNext() {
      return m_Enumerator.MoveNext();
    }

    public void Reset() {
      m_Enumerator.Reset();
    }
	/// <summary>
	/// Drops the inner enumerator without disposing it.
	/// </summary>
	public void Dispose() {
		m_Enumerator = null;
	}

  }

}
