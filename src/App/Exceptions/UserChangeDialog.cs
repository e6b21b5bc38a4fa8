using System.Drawing;
using System.Resources;
using System.Windows.Forms;

namespace App.Exceptions {
	/// <summary>
	///   Asks for the user (and password) whose certificate stores to show.
	/// </summary>
	internal class UserChangeDialog : Form {
		private TextBox user = new TextBox();
		private TextBox password = new TextBox();

		public UserChangeDialog() {
			Text = "Change User";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			// A fixed dialog with no minimize, maximize or taskbar entry.
			MinimizeBox = MaximizeBox = ShowInTaskbar = false;
			ClientSize = new Size(300, 115);
			Label userLabel = new Label();
			userLabel.Text = "User:";
			userLabel.SetBounds(12, 15, 70, 20);
			user.SetBounds(85, 12, 203, 20);
			Label passwordLabel = new Label();
			passwordLabel.Text = "Password:";
			passwordLabel.SetBounds(12, 43, 70, 20);
			// Masks the password as it is typed.
			password.UseSystemPasswordChar = true;
			password.SetBounds(85, 40, 203, 20);
			Button ok = new Button();
			ok.Text = "OK";
			ok.DialogResult = DialogResult.OK;
			ok.SetBounds(132, 77, 75, 26);
			Button cancel = new Button();
			cancel.Text = "Cancel";
			cancel.DialogResult = DialogResult.Cancel;
			cancel.SetBounds(213, 77, 75, 26);
			Controls.AddRange(new Control[] {userLabel, user, passwordLabel, password, ok, cancel});
			// Enter clicks OK and Escape clicks Cancel. Each closes the dialog with its
			// DialogResult, which callers check before reading the user and password.
			AcceptButton = ok;
			CancelButton = cancel;
		}

		/// <summary>
		///   Takes the dialog's icon from the selection form's resources, when they hold one.
		/// </summary>
		public void SetIconFrom(ResourceManager resources) {
			// Null resources keep the default icon. A missing entry, or one that is not an Icon,
			// is ignored.
			object icon = (resources == null) ? null : resources.GetObject("$this.Icon");
			if (icon is Icon) Icon = (Icon)icon;
		}

		public string GetUser() {
			// Returned as typed, without trimming; empty when nothing was entered.
			return user.Text;
		}

		public string GetPassword() {
			return password.Text;
		}
	}
}
