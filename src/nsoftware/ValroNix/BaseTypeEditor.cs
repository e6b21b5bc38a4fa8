using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace nsoftware.ValroNix {
	/// <summary>
	///   The About property's editor: a modal box with the component's name and the library's version.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public class BaseTypeEditor : UITypeEditor {
		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context) {
			// Modal makes the property grid show a button that opens EditValue.
			return UITypeEditorEditStyle.Modal;
		}

		protected object ShowAbout(int productId, ITypeDescriptorContext context, IServiceProvider provider, object value) {
			// Falls back to the library name when the designer gives no instance.
			string component = (context != null && context.Instance != null) ? context.Instance.GetType().Name : "ValroNix";
			using (Form about = new Form()) {
				about.Text = "About " + component;
				about.FormBorderStyle = FormBorderStyle.FixedDialog;
				about.StartPosition = FormStartPosition.CenterParent;
				about.MinimizeBox = about.MaximizeBox = about.ShowInTaskbar = false;
				about.ClientSize = new Size(320, 110);
				Label text = new Label();
				text.Name = "Text";
				text.Text = component + " (product " + productId + ")\r\nValroNix S/MIME components, version " + typeof(BaseTypeEditor).Assembly.GetName().Version;
				text.SetBounds(12, 12, 296, 48);
				Button ok = new Button();
				ok.Text = "OK";
				ok.DialogResult = DialogResult.OK;
				ok.SetBounds(233, 72, 75, 26);
				about.Controls.Add(text);
				about.Controls.Add(ok);
				about.AcceptButton = about.CancelButton = ok;
				// Inside the designer the editor service parents the dialog. Without one the form
				// is shown on its own.
				IWindowsFormsEditorService service = (provider == null) ? null : (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
				if (service != null) service.ShowDialog(about);
				else about.ShowDialog();
			}
			// The value comes back unchanged, so showing the box never edits the property.
			return value;
		}
	}
}
