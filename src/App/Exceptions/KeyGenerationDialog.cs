using System.Drawing;
using System.Windows.Forms;

namespace App.Exceptions {
	/// <summary>
	///   Asks for the password of a PFX file.
	/// </summary>
	internal class KeyGenerationDialog : Form {
		private TextBox password = new TextBox();

		public KeyGenerationDialog() {
			Text = "PFX Password";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			MinimizeBox = MaximizeBox = ShowInTaskbar = false;
			ClientSize = new Size(300, 90);
			Label label = new Label();
			label.Text = "Password:";
			label.SetBounds(12, 15, 70, 20);
			password.UseSystemPasswordChar = true;
			password.SetBounds(85, 12, 203, 20);
			Button ok = new Button();
			ok.Text = "OK";
			ok.DialogResult = DialogResult.OK;
			ok.SetBounds(132, 52, 75, 26);
			Button cancel = new Button();
			cancel.Text = "Cancel";
			cancel.DialogResult = DialogResult.Cancel;
			cancel.SetBounds(213, 52, 75, 26);
			Controls.AddRange(new Control[] {label, password, ok, cancel});
			// Enter presses OK and Esc presses Cancel. The buttons' DialogResult closes the form
			// and becomes the ShowDialog result, so no click handlers are needed.
			AcceptButton = ok;
			CancelButton = cancel;
		}

		public string GetPassword() {
			return password.Text;
		}
	}
}
