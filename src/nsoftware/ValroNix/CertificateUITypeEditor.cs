/*
 * Design-time editor for certificate properties. It decides from the property name whether the
 * dialog gets privateOnly, preselects the current certificate's handle, shows the dialog through
 * the designer's editor service when one exists, and turns the chosen handle into a new
 * Certificate.
 */
using App.Exceptions;
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace nsoftware.ValroNix {
	/// <summary>
	///   The editor of certificate properties: the certificate selection dialog. OK returns the chosen
	///   certificate, Cancel the old value.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public class CertificateUITypeEditor : UITypeEditor {
		/// <summary>
		/// Modal gives the property grid a button that opens EditValue.
		/// </summary>
		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context) {
			return UITypeEditorEditStyle.Modal;
		}

		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value) {
			// This is false for names starting with SSLAccept or SignerCert, or when there is no
			// context or descriptor; for example, a property named SSLCert yields true.
			bool privateOnly = context != null && context.PropertyDescriptor != null && !context.PropertyDescriptor.Name.StartsWith("SSLAccept") && !context.PropertyDescriptor.Name.StartsWith("SignerCert");
			using (Selector selector = new Selector(privateOnly)) {
				selector.Selected = (value is Certificate) ? ((Certificate)value).Unwrap() : null;
				IWindowsFormsEditorService service = (provider == null) ? null : (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
				DialogResult result = (service != null) ? service.ShowDialog(selector) : selector.ShowDialog();
				// Cancel, or any result other than OK, keeps the old value.
				if (result != DialogResult.OK) return value;
				// OK with no selection sets the property to null.
				return (selector.Selected == null) ? null : new Certificate(selector.Selected);
			}
		}

		/// <summary>
		///   The dialog, with its selection reachable.
		/// </summary>
		private sealed class Selector : CertificateSelectorForm {
			internal Selector(bool privateOnly) : base(privateOnly) {
			}

			internal CertificateHandle Selected {
				get {return GetSelectedEntry();}
				set {SetSelectedEntry(value);}
			}
		}
	}
}
