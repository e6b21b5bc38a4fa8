using System;
using System.ComponentModel;
using System.Reflection;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using App.Exceptions;
using nsoftware.ValroNix;
using Xunit;

namespace ValroNix.Tests {
	/// <summary>
	///   The designer's side of a property editor: shows the editor's form (under Xvfb) and lets the test act in it.
	/// </summary>
	class Designer : IServiceProvider, IWindowsFormsEditorService, ITypeDescriptorContext {
		/// <summary>
		/// User acts for the person at the dialog: it gets the shown form, and its result is what
		/// ShowDialog returns.
		/// </summary>
		public Func<Form, DialogResult> User;
		public object Instance { get; set; }
		/// <summary>
		/// Only the editor service is offered; any other service an editor asks for gives null.
		/// </summary>
		public object GetService(Type type) { return (type == typeof(IWindowsFormsEditorService)) ? this : null; }
		public void CloseDropDown() {}
		public void DropDownControl(Control control) {}
		public DialogResult ShowDialog(Form form) {
			// The form is shown modelessly and pumped once so its load handlers fill the controls
			// before User acts. It is hidden afterwards even if an assertion in User throws.
			form.Show();
			Application.DoEvents();
			try { return User(form); } finally { form.Hide(); }
		}
		public IContainer Container { get { return null; } }
		public PropertyDescriptor PropertyDescriptor { get { return null; } }
		public bool OnComponentChanging() { return true; }
		public void OnComponentChanged() {}
	}

	public class DialogTests {
		/// <summary>
		/// A field name not found on the form gives a NullReferenceException here.
		/// </summary>
		static object Field(Form form, string name) {
			return typeof(CertificateSelectorForm).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
		}

		static void Call(Form form, string name, params object[] arguments) {
			typeof(CertificateSelectorForm).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, arguments);
		}

		static void Choose(Form form, ListView list, string subject) {
			// Selects every item whose text holds the subject and clears the rest, then fires the
			// handler that takes the selection.
			foreach (ListViewItem item in list.Items) item.Selected = item.Text.Contains(subject);
			Call(form, "OnCertificateListClick", list, EventArgs.Empty);
		}

		[Fact]
		public void CertificateEditorListsTheStoresAndReturnsTheChoice() {
			// Puts bob's certificate and key into the user's My store so the user-store tab has an
			// entry to choose.
			SmimeTests.Run("certmgr", "-add -c My " + SmimeTests.Certs + "bob.cer");
			SmimeTests.Run("certmgr", "-importKey -c -p test My " + SmimeTests.Certs + "bob.pfx");
			Certificate old = SmimeTests.Own("alice");
			Designer designer = new Designer();
			designer.User = form => {
				((TabControl)Field(form, "tabControl")).SelectedTab = (TabPage)Field(form, "userStoreTab");
				Application.DoEvents();
				ListView user = (ListView)Field(form, "userCertificatesList");
				Assert.Contains(user.Items.Cast(), i => i.Text.Contains("CN=bob") && i.SubItems[1].Text.Contains("CN=ValroNix Test CA") && i.SubItems[2].Text.Length > 0);
				Choose(form, user, "CN=bob");
				return DialogResult.OK;
			};
			// Both mailers must use this editor for their certificate properties, or the designer
			// would open another one.
			foreach (Type mailer in new[] {typeof(Sfilemailer), typeof(Shtmlmailer)})
				foreach (string name in new[] {"SSLAcceptServerCert", "SSLCert"})
					Assert.IsType<CertificateUITypeEditor>(TypeDescriptor.GetProperties(mailer)[name].GetEditor(typeof(System.Drawing.Design.UITypeEditor)));
			Certificate chosen = (Certificate)new CertificateUITypeEditor().EditValue(null, designer, old);
			Assert.Contains("CN=bob", chosen.Subject);

			designer.User = form => {
				Call(form, "OpenStore", 2, SmimeTests.Certs + "alice.pfx", "test");
				ListView pfx = (ListView)Field(form, "pfxCertificatesList");
				Call(form, "LoadCertificates", pfx);
				Assert.Contains("CN=alice", Assert.Single(pfx.Items.Cast()).Text);
				return DialogResult.Cancel;
			};
			// Cancel leaves the value unchanged: the very same instance comes back.
			Assert.Same(old, new CertificateUITypeEditor().EditValue(null, designer, old));
		}

		[Fact]
		public void AboutBoxShowsTheComponentAndVersion() {
			Designer designer = new Designer();
			designer.Instance = new Simap();
			string text = null;
			designer.User = form => {
				text = form.Text + " | " + form.Controls["Text"].Text;
				return DialogResult.OK;
			};
			// The about editor returns the value it was given unchanged; Instance is the component
			// the box describes.
			Assert.Equal("value", new AboutSimapTypeEditor().EditValue(designer, designer, "value"));
			Assert.StartsWith("About Simap | Simap (product 31)", text);
			Assert.Contains("version " + typeof(Simap).Assembly.GetName().Version, text);
		}
	}

	static class ListViewItems {
		public static System.Collections.Generic.IEnumerable<ListViewItem> Cast(this ListView.ListViewItemCollection items) {
			foreach (ListViewItem item in items) yield return item;
		}
	}
}
