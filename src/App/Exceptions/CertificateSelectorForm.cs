using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Globalization;
namespace App.Exceptions {
	internal class CertificateSelectorForm : System.Windows.Forms.Form, ICertificateEngine {
		protected System.Windows.Forms.CheckBox showPasswordCheck;
		protected System.Windows.Forms.Button cancelButton;
		protected System.Windows.Forms.Button okButton;
		protected System.Windows.Forms.Button clearButton;
		protected System.Windows.Forms.TabControl tabControl;
		protected System.Windows.Forms.TabPage systemStoreTab;
		protected System.Windows.Forms.TabPage userStoreTab;
		protected System.Windows.Forms.TabPage pfxFileTab;
		protected System.Windows.Forms.TabPage pemFileTab;
		protected System.Windows.Forms.TabPage ppkFileTab;
		protected System.Windows.Forms.TabPage publicKeyTab;
		protected System.Windows.Forms.TabPage sshPublicKeyTab;
		protected System.Windows.Forms.GroupBox systemStoreGroup;
		protected System.Windows.Forms.GroupBox systemCertificatesGroup;
		protected System.Windows.Forms.ComboBox systemStoreCombo;
		protected System.Windows.Forms.ListView systemCertificatesList;
		protected System.Windows.Forms.ColumnHeader systemIssuedToHeader;
		protected System.Windows.Forms.ColumnHeader systemIssuedByHeader;
		protected System.Windows.Forms.ColumnHeader systemExpirationHeader;
		protected System.Windows.Forms.GroupBox userCertificatesGroup;
		protected System.Windows.Forms.ListView userCertificatesList;
		protected System.Windows.Forms.ColumnHeader userIssuedToHeader;
		protected System.Windows.Forms.ColumnHeader userIssuedByHeader;
		protected System.Windows.Forms.ColumnHeader userExpirationHeader;
		protected System.Windows.Forms.GroupBox userStoreGroup;
		protected System.Windows.Forms.ComboBox userStoreCombo;
		protected System.Windows.Forms.GroupBox userAccountGroup;
		protected System.Windows.Forms.GroupBox pfxCertificatesGroup;
		protected System.Windows.Forms.ListView pfxCertificatesList;
		protected System.Windows.Forms.ColumnHeader pfxIssuedToHeader;
		protected System.Windows.Forms.ColumnHeader pfxIssuedByHeader;
		protected System.Windows.Forms.ColumnHeader pfxExpirationHeader;
		protected System.Windows.Forms.GroupBox pfxFileGroup;
		protected System.Windows.Forms.Button pfxOpenButton;
		protected System.Windows.Forms.GroupBox pemKeyGroup;
		protected System.Windows.Forms.TextBox pemKeyText;
		protected System.Windows.Forms.GroupBox ppkKeyGroup;
		protected System.Windows.Forms.TextBox ppkKeyText;
		protected System.Windows.Forms.TextBox pfxPathText;
		protected System.Windows.Forms.GroupBox publicKeyDataGroup;
		protected System.Windows.Forms.TextBox publicKeyDataText;
		protected System.Windows.Forms.GroupBox publicKeyGroup;
		protected System.Windows.Forms.Button publicKeyOpenButton;
		protected System.Windows.Forms.Button publicKeyBrowseButton;
		protected System.Windows.Forms.TextBox publicKeyPathText;
		protected System.Windows.Forms.OpenFileDialog openFileDialog;
		protected System.Windows.Forms.Label currentUserLabel;
		protected System.Windows.Forms.Button changeUserButton;
		protected System.Windows.Forms.Label pfxPasswordLabel;
		protected System.Windows.Forms.TextBox pfxPasswordText;
		protected System.Windows.Forms.Label pfxPathLabel;
		protected System.Windows.Forms.GroupBox pemFileGroup;
		protected System.Windows.Forms.Label pemPasswordLabel;
		protected System.Windows.Forms.TextBox pemPasswordText;
		protected System.Windows.Forms.Label pemPathLabel;
		protected System.Windows.Forms.Button pemOpenButton;
		protected System.Windows.Forms.TextBox pemPathText;
		protected System.Windows.Forms.Button pemBrowseButton;
		protected System.Windows.Forms.GroupBox ppkFileGroup;
		protected System.Windows.Forms.Label ppkPasswordLabel;
		protected System.Windows.Forms.TextBox ppkPasswordText;
		protected System.Windows.Forms.Label ppkPathLabel;
		protected System.Windows.Forms.Button ppkOpenButton;
		protected System.Windows.Forms.TextBox ppkPathText;
		protected System.Windows.Forms.Button ppkBrowseButton;
		protected System.Windows.Forms.GroupBox sshKeyGroup;
		protected System.Windows.Forms.TextBox sshKeyText;
		protected System.Windows.Forms.GroupBox sshPublicKeyGroup;
		protected System.Windows.Forms.Button sshOpenButton;
		protected System.Windows.Forms.Button sshBrowseButton;
		protected System.Windows.Forms.TextBox sshPathText;
		private System.Resources.ResourceManager resourceManager;

		/// <summary>
		/// These store-type codes match GetStoreType. OpenStore and OnOpenClick use the same values
		/// as literals: 0, 1, 2, 6, 13 and 14.
		/// </summary>
		private const int EntryUserStore = 0;
		private const int EntrySystemStore = 1;
		private const int EntryPfxFile = 2;
		private const int EntryPemKey = 6;
		private const int EntryPublicKeyFile = 8;
		private const int EntryPublicKeyBlob = 9;
		private const int EntrySshPublicKeyBlob = 10;
		private const int EntrySshPublicKeyFile = 13;
		private const int EntryPpkKey = 14;

		// Converts the expiration date reported for a certificate to a short date.
		static string FormatExpirationDate(string inDate) {
			// ParseExact accepts only this exact pattern with invariant month names and throws
			// FormatException on anything else, which aborts LoadCertificates part-way. The result
			// is printed in the current culture's short date form.
			DateTime d = DateTime.ParseExact(inDate, "dd-MMM-yyyy HH:mm:ss", dtInvariantFormat);
			return d.ToShortDateString();
		}

		public CertificateSelectorForm() : this(false) {
		}

		private static IFormatProvider dtInvariantFormat = CultureInfo.InvariantCulture;
			
			private CertificateHandle selectedCertificate = null;
		private CertificateSession session = null;
		private UserCredentials userCredentials = null;
		private System.Collections.ArrayList certificates = new System.Collections.ArrayList();
		private System.Collections.ArrayList storeNames = new System.Collections.ArrayList();
		bool privateKeysOnly = false;

		public CertificateSelectorForm(bool privateOnly) {
			privateKeysOnly = privateOnly;
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			// The form is handed to the session as itself, and the list calls report back through
			// the ICertificateEngine members below.
			session = new CertificateSession(this, this);

			// setup the user changer for the certificate store
			userCredentials = new UserCredentials();

			// In this mode the dialog offers only sources that can hold a private key.
			if (privateKeysOnly) {
				this.Name = "PrivateKeySelectorForm";
				this.Text = "Select a Private Key";
				
				// Remove the public key and SSH public key tab pages
				tabControl.TabPages.Remove(publicKeyTab);
				tabControl.TabPages.Remove(sshPublicKeyTab);
			}

			tabControl.SelectedTab = userStoreTab;
			OnSelectedTabChanged(null, null);
		}

		
		private void InitializeComponent()
		{
			this.cancelButton = new System.Windows.Forms.Button();
			this.okButton = new System.Windows.Forms.Button();
			this.clearButton = new System.Windows.Forms.Button();
			this.openFileDialog = new System.Windows.Forms.OpenFileDialog();
			this.tabControl = new System.Windows.Forms.TabControl();
			this.userStoreTab = new System.Windows.Forms.TabPage();
			this.userAccountGroup = new System.Windows.Forms.GroupBox();
			this.currentUserLabel = new System.Windows.Forms.Label();
			this.changeUserButton = new System.Windows.Forms.Button();
			this.userCertificatesGroup = new System.Windows.Forms.GroupBox();
			this.userCertificatesList = new System.Windows.Forms.ListView();
			this.userIssuedToHeader = new System.Windows.Forms.ColumnHeader();
			this.userIssuedByHeader = new System.Windows.Forms.ColumnHeader();
			this.userExpirationHeader = new System.Windows.Forms.ColumnHeader();
			this.userStoreGroup = new System.Windows.Forms.GroupBox();
			this.userStoreCombo = new System.Windows.Forms.ComboBox();
			this.systemStoreTab = new System.Windows.Forms.TabPage();
			this.systemCertificatesGroup = new System.Windows.Forms.GroupBox();
			this.systemCertificatesList = new System.Windows.Forms.ListView();
			this.systemIssuedToHeader = new System.Windows.Forms.ColumnHeader();
			this.systemIssuedByHeader = new System.Windows.Forms.ColumnHeader();
			this.systemExpirationHeader = new System.Windows.Forms.ColumnHeader();
			this.systemStoreGroup = new System.Windows.Forms.GroupBox();
			this.systemStoreCombo = new System.Windows.Forms.ComboBox();
			this.pfxFileTab = new System.Windows.Forms.TabPage();
			this.pfxCertificatesGroup = new System.Windows.Forms.GroupBox();
			this.pfxCertificatesList = new System.Windows.Forms.ListView();
			this.pfxIssuedToHeader = new System.Windows.Forms.ColumnHeader();
			this.pfxIssuedByHeader = new System.Windows.Forms.ColumnHeader();
			this.pfxExpirationHeader = new System.Windows.Forms.ColumnHeader();
			this.pfxFileGroup = new System.Windows.Forms.GroupBox();
			this.showPasswordCheck = new System.Windows.Forms.CheckBox();
			this.pfxPasswordLabel = new System.Windows.Forms.Label();
			this.pfxPathText = new System.Windows.Forms.TextBox();
			this.pfxPasswordText = new System.Windows.Forms.TextBox();
			this.pfxOpenButton = new System.Windows.Forms.Button();
			this.pfxPathLabel = new System.Windows.Forms.Label();
			this.pemFileTab = new System.Windows.Forms.TabPage();
			this.pemFileGroup = new System.Windows.Forms.GroupBox();
			this.pemPasswordLabel = new System.Windows.Forms.Label();
			this.pemPasswordText = new System.Windows.Forms.TextBox();
			this.pemPathLabel = new System.Windows.Forms.Label();
			this.pemOpenButton = new System.Windows.Forms.Button();
			this.pemPathText = new System.Windows.Forms.TextBox();
			this.pemBrowseButton = new System.Windows.Forms.Button();
			this.pemKeyGroup = new System.Windows.Forms.GroupBox();
			this.pemKeyText = new System.Windows.Forms.TextBox();
			this.ppkFileTab = new System.Windows.Forms.TabPage();
			this.ppkFileGroup = new System.Windows.Forms.GroupBox();
			this.ppkPasswordLabel = new System.Windows.Forms.Label();
			this.ppkPasswordText = new System.Windows.Forms.TextBox();
			this.ppkPathLabel = new System.Windows.Forms.Label();
			this.ppkOpenButton = new System.Windows.Forms.Button();
			this.ppkPathText = new System.Windows.Forms.TextBox();
			this.ppkBrowseButton = new System.Windows.Forms.Button();
			this.ppkKeyGroup = new System.Windows.Forms.GroupBox();
			this.ppkKeyText = new System.Windows.Forms.TextBox();
			this.publicKeyTab = new System.Windows.Forms.TabPage();
			this.publicKeyDataGroup = new System.Windows.Forms.GroupBox();
			this.publicKeyDataText = new System.Windows.Forms.TextBox();
			this.publicKeyGroup = new System.Windows.Forms.GroupBox();
			this.publicKeyOpenButton = new System.Windows.Forms.Button();
			this.publicKeyPathText = new System.Windows.Forms.TextBox();
			this.publicKeyBrowseButton = new System.Windows.Forms.Button();
			this.sshPublicKeyTab = new System.Windows.Forms.TabPage();
			this.sshKeyGroup = new System.Windows.Forms.GroupBox();
			this.sshKeyText = new System.Windows.Forms.TextBox();
			this.sshPublicKeyGroup = new System.Windows.Forms.GroupBox();
			this.sshOpenButton = new System.Windows.Forms.Button();
			this.sshPathText = new System.Windows.Forms.TextBox();
			this.sshBrowseButton = new System.Windows.Forms.Button();
			this.tabControl.SuspendLayout();
			this.userStoreTab.SuspendLayout();
			this.userAccountGroup.SuspendLayout();
			this.userCertificatesGroup.SuspendLayout();
			this.userStoreGroup.SuspendLayout();
			this.systemStoreTab.SuspendLayout();
			this.systemCertificatesGroup.SuspendLayout();
			this.systemStoreGroup.SuspendLayout();
			this.pfxFileTab.SuspendLayout();
			this.pfxCertificatesGroup.SuspendLayout();
			this.pfxFileGroup.SuspendLayout();
			this.pemFileTab.SuspendLayout();
			this.pemFileGroup.SuspendLayout();
			this.pemKeyGroup.SuspendLayout();
			this.ppkFileTab.SuspendLayout();
			this.ppkFileGroup.SuspendLayout();
			this.ppkKeyGroup.SuspendLayout();
			this.publicKeyTab.SuspendLayout();
			this.publicKeyDataGroup.SuspendLayout();
			this.publicKeyGroup.SuspendLayout();
			this.sshPublicKeyTab.SuspendLayout();
			this.sshKeyGroup.SuspendLayout();
			this.SuspendLayout();
			// 
			// cancelButton
			// 
			this.cancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Location = new System.Drawing.Point(525, 334);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(75, 23);
			this.cancelButton.TabIndex = 6;
			this.cancelButton.Text = "Cancel";
			// 
			// okButton
			// 
			this.okButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.okButton.Location = new System.Drawing.Point(444, 334);
			this.okButton.Name = "okButton";
			this.okButton.Size = new System.Drawing.Size(75, 23);
			this.okButton.TabIndex = 5;
			this.okButton.Text = "OK";
			this.okButton.Enabled = false;

			// 
			// clearButton
			// 
			this.clearButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.clearButton.Location = new System.Drawing.Point(12, 334);
			this.clearButton.Name = "clearButton";
			this.clearButton.Size = new System.Drawing.Size(75, 23);
			this.clearButton.TabIndex = 6;
			this.clearButton.Text = "Clear";
			this.clearButton.Click += new System.EventHandler(this.clearButton_Click);
			this.clearButton.Enabled = false;

			// 
			// tabControl
			// 
			this.tabControl.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.tabControl.Controls.Add(this.systemStoreTab);
			this.tabControl.Controls.Add(this.userStoreTab);
			this.tabControl.Controls.Add(this.pfxFileTab);
			this.tabControl.Controls.Add(this.pemFileTab);
			this.tabControl.Controls.Add(this.ppkFileTab);
			this.tabControl.Controls.Add(this.publicKeyTab);
			this.tabControl.Controls.Add(this.sshPublicKeyTab);
			this.tabControl.Location = new System.Drawing.Point(12, 12);
			this.tabControl.Name = "tabControl";
			this.tabControl.SelectedIndex = 0;
			this.tabControl.Size = new System.Drawing.Size(588, 316);
			this.tabControl.TabIndex = 7;
			this.tabControl.SelectedIndexChanged += new System.EventHandler(this.OnSelectedTabChanged);
			// 
			// userStoreTab
			// 
			this.userStoreTab.Controls.Add(this.userAccountGroup);
			this.userStoreTab.Controls.Add(this.userCertificatesGroup);
			this.userStoreTab.Controls.Add(this.userStoreGroup);
			this.userStoreTab.Location = new System.Drawing.Point(4, 22);
			this.userStoreTab.Name = "userStoreTab";
			this.userStoreTab.Size = new System.Drawing.Size(580, 290);
			this.userStoreTab.TabIndex = 1;
			this.userStoreTab.Text = "User Store";
			// 
			// userAccountGroup
			// 
			this.userAccountGroup.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.userAccountGroup.Controls.Add(this.currentUserLabel);
			this.userAccountGroup.Controls.Add(this.changeUserButton);
			this.userAccountGroup.Location = new System.Drawing.Point(329, 3);
			this.userAccountGroup.Name = "userAccountGroup";
			this.userAccountGroup.Size = new System.Drawing.Size(248, 46);
			this.userAccountGroup.TabIndex = 1;
			this.userAccountGroup.TabStop = false;
			this.userAccountGroup.Text = "User Account";
			// 
			// currentUserLabel
			// 
			this.currentUserLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.currentUserLabel.Location = new System.Drawing.Point(6, 22);
			this.currentUserLabel.Name = "currentUserLabel";
			this.currentUserLabel.Size = new System.Drawing.Size(155, 18);
			this.currentUserLabel.TabIndex = 0;
			this.currentUserLabel.Text = "Current User";
			// 
			// changeUserButton
			// 
			this.changeUserButton.Location = new System.Drawing.Point(167, 17);
			this.changeUserButton.Name = "changeUserButton";
			this.changeUserButton.Size = new System.Drawing.Size(75, 23);
			this.changeUserButton.TabIndex = 1;
			this.changeUserButton.Text = "Change...";
			this.changeUserButton.Click += new System.EventHandler(this.OnChangeUserClick);
			// 
			// userCertificatesGroup
			// 
			this.userCertificatesGroup.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.userCertificatesGroup.Controls.Add(this.userCertificatesList);
			this.userCertificatesGroup.Location = new System.Drawing.Point(3, 55);
			this.userCertificatesGroup.Name = "userCertificatesGroup";
			this.userCertificatesGroup.Size = new System.Drawing.Size(574, 232);
			this.userCertificatesGroup.TabIndex = 2;
			this.userCertificatesGroup.TabStop = false;
			this.userCertificatesGroup.Text = "Certificates";
			// 
			// userCertificatesList
			// 
			this.userCertificatesList.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.userCertificatesList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
				this.userIssuedToHeader,
				this.userIssuedByHeader,
				this.userExpirationHeader});
			this.userCertificatesList.Location = new System.Drawing.Point(6, 19);
			this.userCertificatesList.Name = "userCertificatesList";
			this.userCertificatesList.MultiSelect=false;
			this.userCertificatesList.HideSelection = false;
			this.userCertificatesList.FullRowSelect=true;
			this.userCertificatesList.Size = new System.Drawing.Size(562, 207);
			this.userCertificatesList.TabIndex = 0;
			this.userCertificatesList.View = System.Windows.Forms.View.Details;
			this.userCertificatesList.Click += new System.EventHandler(this.OnCertificateListClick);
			// 
			// userIssuedToHeader
			// 
			this.userIssuedToHeader.Text = "Issued To";
			this.userIssuedToHeader.Width = 204;
			// 
			// userIssuedByHeader
			// 
			this.userIssuedByHeader.Text = "Issued By";
			this.userIssuedByHeader.Width = 204;
			// 
			// userExpirationHeader
			// 
			this.userExpirationHeader.Text = "Expiration Date";
			this.userExpirationHeader.Width = 150;
			// 
			// userStoreGroup
			// 
			this.userStoreGroup.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.userStoreGroup.Controls.Add(this.userStoreCombo);
			this.userStoreGroup.Location = new System.Drawing.Point(3, 3);
			this.userStoreGroup.Name = "userStoreGroup";
			this.userStoreGroup.Size = new System.Drawing.Size(320, 46);
			this.userStoreGroup.TabIndex = 0;
			this.userStoreGroup.TabStop = false;
			this.userStoreGroup.Text = "Store";
			// 
			// userStoreCombo
			// 
			this.userStoreCombo.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.userStoreCombo.Location = new System.Drawing.Point(6, 19);
			this.userStoreCombo.Name = "userStoreCombo";
			this.userStoreCombo.Size = new System.Drawing.Size(308, 21);
			this.userStoreCombo.TabIndex = 0;
			this.userStoreCombo.SelectedIndexChanged += new System.EventHandler(this.OnUserStoreChanged);
			// 
			// systemStoreTab
			// 
			this.systemStoreTab.Controls.Add(this.systemCertificatesGroup);
			this.systemStoreTab.Controls.Add(this.systemStoreGroup);
			this.systemStoreTab.Location = new System.Drawing.Point(4, 22);
			this.systemStoreTab.Name = "systemStoreTab";
			this.systemStoreTab.Size = new System.Drawing.Size(580, 290);
			this.systemStoreTab.TabIndex = 0;
			this.systemStoreTab.Text = "System Store";
			// 
			// systemCertificatesGroup
			// 
			this.systemCertificatesGroup.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.systemCertificatesGroup.Controls.Add(this.systemCertificatesList);
			this.systemCertificatesGroup.Location = new System.Drawing.Point(3, 55);
			this.systemCertificatesGroup.Name = "systemCertificatesGroup";
			this.systemCertificatesGroup.Size = new System.Drawing.Size(574, 232);
			this.systemCertificatesGroup.TabIndex = 1;
			this.systemCertificatesGroup.TabStop = false;
			this.systemCertificatesGroup.Text = "Certificates";
			// 
			// systemCertificatesList
			// 
			this.systemCertificatesList.AllowColumnReorder=true;
			this.systemCertificatesList.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.systemCertificatesList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
				this.systemIssuedToHeader,
				this.systemIssuedByHeader,
				this.systemExpirationHeader});
			this.systemCertificatesList.Location = new System.Drawing.Point(6, 19);
			this.systemCertificatesList.Name = "systemCertificatesList";
			this.systemCertificatesList.MultiSelect=false;
			this.systemCertificatesList.HideSelection = false;
			this.systemCertificatesList.FullRowSelect=true;
			this.systemCertificatesList.Size = new System.Drawing.Size(562, 207);
			this.systemCertificatesList.TabIndex = 0;
			this.systemCertificatesList.View = System.Windows.Forms.View.Details;
			this.systemCertificatesList.Click += new System.EventHandler(this.OnCertificateListClick);
			// 
			// systemIssuedToHeader
			// 
			this.systemIssuedToHeader.Text = "Issued To";
			this.systemIssuedToHeader.Width = 204;
			// 
			// systemIssuedByHeader
			// 
			this.systemIssuedByHeader.Text = "Issued By";
			this.systemIssuedByHeader.Width = 204;
			// 
			// systemExpirationHeader
			// 
			this.systemExpirationHeader.Text = "Expiration Date";
			this.systemExpirationHeader.Width = 150;
			// 
			// systemStoreGroup
			// 
			this.systemStoreGroup.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.systemStoreGroup.Controls.Add(this.systemStoreCombo);
			this.systemStoreGroup.Location = new System.Drawing.Point(3, 3);
			this.systemStoreGroup.Name = "systemStoreGroup";
			this.systemStoreGroup.Size = new System.Drawing.Size(574, 46);
			this.systemStoreGroup.TabIndex = 0;
			this.systemStoreGroup.TabStop = false;
			this.systemStoreGroup.Text = "Store";
			//
			// systemStoreCombo
			//
			this.systemStoreCombo.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.systemStoreCombo.Location = new System.Drawing.Point(6, 19);
			this.systemStoreCombo.Name = "systemStoreCombo";
			this.systemStoreCombo.Size = new System.Drawing.Size(562, 21);
			this.systemStoreCombo.TabIndex = 0;
			this.systemStoreCombo.SelectedIndexChanged += new System.EventHandler(this.OnSystemStoreChanged);
			// 
			// pfxFileTab
			// 
			this.pfxFileTab.Controls.Add(this.pfxCertificatesGroup);
			this.pfxFileTab.Controls.Add(this.pfxFileGroup);
			this.pfxFileTab.Location = new System.Drawing.Point(4, 22);
			this.pfxFileTab.Name = "pfxFileTab";
			this.pfxFileTab.Size = new System.Drawing.Size(580, 290);
			this.pfxFileTab.TabIndex = 2;
			this.pfxFileTab.Text = "PFX File";
			// 
			// pfxCertificatesGroup
			// 
			this.pfxCertificatesGroup.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.pfxCertificatesGroup.Controls.Add(this.pfxCertificatesList);
			this.pfxCertificatesGroup.Location = new System.Drawing.Point(3, 83);
			this.pfxCertificatesGroup.Name = "pfxCertificatesGroup";
			this.pfxCertificatesGroup.Size = new System.Drawing.Size(574, 204);
			this.pfxCertificatesGroup.TabIndex = 1;
			this.pfxCertificatesGroup.TabStop = false;
			this.pfxCertificatesGroup.Text = "Certificates";
			// 
			// pfxCertificatesList
			// 
			this.pfxCertificatesList.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.pfxCertificatesList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
				this.pfxIssuedToHeader,
				this.pfxIssuedByHeader,
				this.pfxExpirationHeader});
			this.pfxCertificatesList.Location = new System.Drawing.Point(6, 19);
			this.pfxCertificatesList.Name = "pfxCertificatesList";
			this.pfxCertificatesList.MultiSelect=false;
			this.pfxCertificatesList.HideSelection = false;
			this.pfxCertificatesList.FullRowSelect=true;
			this.pfxCertificatesList.Size = new System.Drawing.Size(562, 179);
			this.pfxCertificatesList.TabIndex = 0;
			this.pfxCertificatesList.View = System.Windows.Forms.View.Details;
			this.pfxCertificatesList.Click += new System.EventHandler(this.OnCertificateListClick);
			// 
			// pfxIssuedToHeader
			// 
			this.pfxIssuedToHeader.Text = "Issued To";
			this.pfxIssuedToHeader.Width = 204;
			// 
			// pfxIssuedByHeader
			// 
			this.pfxIssuedByHeader.Text = "Issued By";
			this.pfxIssuedByHeader.Width = 204;
			// 
			// pfxExpirationHeader
			// 
			this.pfxExpirationHeader.Text = "Expiration Date";
			this.pfxExpirationHeader.Width = 150;
			// 
			// pfxFileGroup
			// 
			this.pfxFileGroup.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.pfxFileGroup.Controls.Add(this.showPasswordCheck);
			this.pfxFileGroup.Controls.Add(this.pfxPasswordLabel);
			this.pfxFileGroup.Controls.Add(this.pfxPathText);
			this.pfxFileGroup.Controls.Add(this.pfxPasswordText);
			this.pfxFileGroup.Controls.Add(this.pfxOpenButton);
			this.pfxFileGroup.Controls.Add(this.pfxPathLabel);
			this.pfxFileGroup.Location = new System.Drawing.Point(3, 3);
			this.pfxFileGroup.Name = "pfxFileGroup";
			this.pfxFileGroup.Size = new System.Drawing.Size(574, 74);
			this.pfxFileGroup.TabIndex = 0;
			this.pfxFileGroup.TabStop = false;
			this.pfxFileGroup.Text = "PFX File";
			// 
			// showPasswordCheck
			// 
			this.showPasswordCheck.AutoSize = true;
			this.showPasswordCheck.Location = new System.Drawing.Point(466, 49);
			this.showPasswordCheck.Name = "showPasswordCheck";
			this.showPasswordCheck.Size = new System.Drawing.Size(102, 17);
			this.showPasswordCheck.TabIndex = 5;
			this.showPasswordCheck.Text = "Show Password";
			this.showPasswordCheck.UseVisualStyleBackColor = true;
			this.showPasswordCheck.CheckedChanged += new System.EventHandler(this.OnShowPasswordChanged);
			// 
			// pfxPasswordLabel
			// 
			this.pfxPasswordLabel.Location = new System.Drawing.Point(6, 50);
			this.pfxPasswordLabel.Name = "pfxPasswordLabel";
			this.pfxPasswordLabel.Size = new System.Drawing.Size(120, 13);
			this.pfxPasswordLabel.TabIndex = 3;
			this.pfxPasswordLabel.Text = "Password (Optional):";
			// 
			// pfxPathText
			// 
			this.pfxPathText.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.pfxPathText.Location = new System.Drawing.Point(132, 18);
			this.pfxPathText.Name = "pfxPathText";
			this.pfxPathText.Size = new System.Drawing.Size(328, 20);
			this.pfxPathText.TabIndex = 1;
			// 
			// pfxPasswordText
			// 
			this.pfxPasswordText.Location = new System.Drawing.Point(132, 47);
			this.pfxPasswordText.Name = "pfxPasswordText";
			this.pfxPasswordText.Size = new System.Drawing.Size(328, 20);
			this.pfxPasswordText.TabIndex = 4;
			this.pfxPasswordText.UseSystemPasswordChar = true;
			// 
			// pfxOpenButton
			// 
			this.pfxOpenButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.pfxOpenButton.Location = new System.Drawing.Point(466, 16);
			this.pfxOpenButton.Name = "pfxOpenButton";
			this.pfxOpenButton.Size = new System.Drawing.Size(75, 23);
			this.pfxOpenButton.TabIndex = 2;
			this.pfxOpenButton.Text = "Open";
			this.pfxOpenButton.Click += new System.EventHandler(this.OnBrowseClick);
			// 
			// pfxPathLabel
			// 
			this.pfxPathLabel.Location = new System.Drawing.Point(6, 21);
			this.pfxPathLabel.Name = "pfxPathLabel";
			this.pfxPathLabel.Size = new System.Drawing.Size(120, 13);
			this.pfxPathLabel.TabIndex = 0;
			this.pfxPathLabel.Text = "PFX File Location:";
			// 
			// pemFileTab
			// 
			this.pemFileTab.Controls.Add(this.pemFileGroup);
			this.pemFileTab.Controls.Add(this.pemKeyGroup);
			this.pemFileTab.Location = new System.Drawing.Point(4, 22);
			this.pemFileTab.Name = "pemFileTab";
			this.pemFileTab.Size = new System.Drawing.Size(580, 290);
			this.pemFileTab.TabIndex = 3;
			this.pemFileTab.Text = "PEM";
			// 
			// pemFileGroup
			// 
			this.pemFileGroup.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.pemFileGroup.Controls.Add(this.pemPasswordLabel);
			this.pemFileGroup.Controls.Add(this.pemPasswordText);
			this.pemFileGroup.Controls.Add(this.pemPathLabel);
			this.pemFileGroup.Controls.Add(this.pemOpenButton);
			this.pemFileGroup.Controls.Add(this.pemPathText);
			this.pemFileGroup.Controls.Add(this.pemBrowseButton);
			this.pemFileGroup.Location = new System.Drawing.Point(3, 3);
			this.pemFileGroup.Name = "pemFileGroup";
			this.pemFileGroup.Size = new System.Drawing.Size(574, 74);
			this.pemFileGroup.TabIndex = 0;
			this.pemFileGroup.TabStop = false;
			this.pemFileGroup.Text = "PEM File";
			// 
			// pemPasswordLabel
			// 
			this.pemPasswordLabel.Location = new System.Drawing.Point(6, 50);
			this.pemPasswordLabel.Name = "pemPasswordLabel";
			this.pemPasswordLabel.Size = new System.Drawing.Size(120, 13);
			this.pemPasswordLabel.TabIndex = 3;
			this.pemPasswordLabel.Text = "Password (Optional):";
			// 
			// pemPasswordText
			// 
			this.pemPasswordText.Location = new System.Drawing.Point(132, 47);
			this.pemPasswordText.Name = "pemPasswordText";
			this.pemPasswordText.Size = new System.Drawing.Size(200, 20);
			this.pemPasswordText.TabIndex = 4;
			this.pemPasswordText.UseSystemPasswordChar = true;
			// 
			// pemPathLabel
			// 
			this.pemPathLabel.Location = new System.Drawing.Point(6, 21);
			this.pemPathLabel.Name = "pemPathLabel";
			this.pemPathLabel.Size = new System.Drawing.Size(120, 13);
			this.pemPathLabel.TabIndex = 0;
			this.pemPathLabel.Text = "PEM File Location:";
			// 
			// pemOpenButton
			// 
			this.pemOpenButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.pemOpenButton.Location = new System.Drawing.Point(493, 45);
			this.pemOpenButton.Name = "bPEMOpen";
			this.pemOpenButton.Size = new System.Drawing.Size(75, 23);
			this.pemOpenButton.TabIndex = 5;
			this.pemOpenButton.Text = "Open";
			this.pemOpenButton.Click += new System.EventHandler(this.OnOpenClick);
			// 
			// pemPathText
			// 
			this.pemPathText.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.pemPathText.Location = new System.Drawing.Point(132, 18);
			this.pemPathText.Name = "pemPathText";
			this.pemPathText.Size = new System.Drawing.Size(355, 20);
			this.pemPathText.TabIndex = 1;
			// 
			// pemBrowseButton
			// 
			this.pemBrowseButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.pemBrowseButton.Location = new System.Drawing.Point(493, 16);
			this.pemBrowseButton.Name = "bPEMBrowse";
			this.pemBrowseButton.Size = new System.Drawing.Size(75, 23);
			this.pemBrowseButton.TabIndex = 2;
			this.pemBrowseButton.Text = "Browse...";
			this.pemBrowseButton.Click += new System.EventHandler(this.OnBrowseClick);
			// 
			// pemKeyGroup
			// 
			this.pemKeyGroup.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.pemKeyGroup.Controls.Add(this.pemKeyText);
			this.pemKeyGroup.Location = new System.Drawing.Point(3, 83);
			this.pemKeyGroup.Name = "pemKeyGroup";
			this.pemKeyGroup.Size = new System.Drawing.Size(574, 204);
			this.pemKeyGroup.TabIndex = 1;
			this.pemKeyGroup.TabStop = false;
			this.pemKeyGroup.Text = "PEM-Encoded Key";
			// 
			// pemKeyText
			// 
			this.pemKeyText.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.pemKeyText.Font = new System.Drawing.Font("Courier New", 8.25F);
			this.pemKeyText.Location = new System.Drawing.Point(6, 19);
			this.pemKeyText.Multiline = true;
			this.pemKeyText.Name = "pemKeyText";
			this.pemKeyText.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.pemKeyText.Size = new System.Drawing.Size(562, 179);
			this.pemKeyText.TabIndex = 0;
			// 
			// ppkFileTab
			// 
			this.ppkFileTab.Controls.Add(this.ppkFileGroup);
			this.ppkFileTab.Controls.Add(this.ppkKeyGroup);
			this.ppkFileTab.Location = new System.Drawing.Point(4, 22);
			this.ppkFileTab.Name = "ppkFileTab";
			this.ppkFileTab.Size = new System.Drawing.Size(580, 290);
			this.ppkFileTab.TabIndex = 3;
			this.ppkFileTab.Text = "PPK";
			// 
			// ppkFileGroup
			// 
			this.ppkFileGroup.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.ppkFileGroup.Controls.Add(this.ppkPasswordLabel);
			this.ppkFileGroup.Controls.Add(this.ppkPasswordText);
			this.ppkFileGroup.Controls.Add(this.ppkPathLabel);
			this.ppkFileGroup.Controls.Add(this.ppkOpenButton);
			this.ppkFileGroup.Controls.Add(this.ppkPathText);
			this.ppkFileGroup.Controls.Add(this.ppkBrowseButton);
			this.ppkFileGroup.Location = new System.Drawing.Point(3, 3);
			this.ppkFileGroup.Name = "ppkFileGroup";
			this.ppkFileGroup.Size = new System.Drawing.Size(574, 74);
			this.ppkFileGroup.TabIndex = 0;
			this.ppkFileGroup.TabStop = false;
			this.ppkFileGroup.Text = "PPK File";
			// 
			// ppkPasswordLabel
			// 
			this.ppkPasswordLabel.Location = new System.Drawing.Point(6, 50);
			this.ppkPasswordLabel.Name = "ppkPasswordLabel";
			this.ppkPasswordLabel.Size = new System.Drawing.Size(120, 13);
			this.ppkPasswordLabel.TabIndex = 3;
			this.ppkPasswordLabel.Text = "Password (Optional):";
			// 
			// ppkPasswordText
			// 
			this.ppkPasswordText.Location = new System.Drawing.Point(132, 47);
			this.ppkPasswordText.Name = "ppkPasswordText";
			this.ppkPasswordText.Size = new System.Drawing.Size(200, 20);
			this.ppkPasswordText.TabIndex = 4;
			this.ppkPasswordText.UseSystemPasswordChar = true;
			// 
			// ppkPathLabel
			// 
			this.ppkPathLabel.Location = new System.Drawing.Point(6, 21);
			this.ppkPathLabel.Name = "ppkPathLabel";
			this.ppkPathLabel.Size = new System.Drawing.Size(120, 13);
			this.ppkPathLabel.TabIndex = 0;
			this.ppkPathLabel.Text = "PPK File Location:";
			// 
			// ppkOpenButton
			// 
			this.ppkOpenButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.ppkOpenButton.Location = new System.Drawing.Point(493, 45);
			this.ppkOpenButton.Name = "bPPKOpen";
			this.ppkOpenButton.Size = new System.Drawing.Size(75, 23);
			this.ppkOpenButton.TabIndex = 5;
			this.ppkOpenButton.Text = "Open";
			this.ppkOpenButton.Click += new System.EventHandler(this.OnOpenClick);
			// 
			// ppkPathText
			// 
			this.ppkPathText.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.ppkPathText.Location = new System.Drawing.Point(132, 18);
			this.ppkPathText.Name = "ppkPathText";
			this.ppkPathText.Size = new System.Drawing.Size(355, 20);
			this.ppkPathText.TabIndex = 1;
			// 
			// ppkBrowseButton
			// 
			this.ppkBrowseButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.ppkBrowseButton.Location = new System.Drawing.Point(493, 16);
			this.ppkBrowseButton.Name = "bPPKBrowse";
			this.ppkBrowseButton.Size = new System.Drawing.Size(75, 23);
			this.ppkBrowseButton.TabIndex = 2;
			this.ppkBrowseButton.Text = "Browse...";
			this.ppkBrowseButton.Click += new System.EventHandler(this.OnBrowseClick);
			// 
			// ppkKeyGroup
			// 
			this.ppkKeyGroup.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.ppkKeyGroup.Controls.Add(this.ppkKeyText);
			this.ppkKeyGroup.Location = new System.Drawing.Point(3, 83);
			this.ppkKeyGroup.Name = "ppkKeyGroup";
			this.ppkKeyGroup.Size = new System.Drawing.Size(574, 204);
			this.ppkKeyGroup.TabIndex = 1;
			this.ppkKeyGroup.TabStop = false;
			this.ppkKeyGroup.Text = "PEM-Encoded Key";
			// 
			// ppkKeyText
			// 
			this.ppkKeyText.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.ppkKeyText.Font = new System.Drawing.Font("Courier New", 8.25F);
			this.ppkKeyText.Location = new System.Drawing.Point(6, 19);
			this.ppkKeyText.Multiline = true;
			this.ppkKeyText.Name = "ppkKeyText";
			this.ppkKeyText.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.ppkKeyText.Size = new System.Drawing.Size(562, 179);
			this.ppkKeyText.TabIndex = 0;
			// 
			// publicKeyTab
			// 
			this.publicKeyTab.Controls.Add(this.publicKeyDataGroup);
			this.publicKeyTab.Controls.Add(this.publicKeyGroup);
			this.publicKeyTab.Location = new System.Drawing.Point(4, 22);
			this.publicKeyTab.Name = "publicKeyTab";
			this.publicKeyTab.Size = new System.Drawing.Size(580, 290);
			this.publicKeyTab.TabIndex = 4;
			this.publicKeyTab.Text = "Public Key / Certificate";
			// 
			// publicKeyDataGroup
			// 
			this.publicKeyDataGroup.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.publicKeyDataGroup.Controls.Add(this.publicKeyDataText);
			this.publicKeyDataGroup.Location = new System.Drawing.Point(3, 55);
			this.publicKeyDataGroup.Name = "publicKeyDataGroup";
			this.publicKeyDataGroup.Size = new System.Drawing.Size(574, 232);
			this.publicKeyDataGroup.TabIndex = 1;
			this.publicKeyDataGroup.TabStop = false;
			this.publicKeyDataGroup.Text = "Public Key Data";
			// 
			// publicKeyDataText
			// 
			this.publicKeyDataText.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.publicKeyDataText.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.publicKeyDataText.Location = new System.Drawing.Point(6, 19);
			this.publicKeyDataText.Multiline = true;
			this.publicKeyDataText.Name = "publicKeyDataText";
			this.publicKeyDataText.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.publicKeyDataText.Size = new System.Drawing.Size(562, 207);
			this.publicKeyDataText.TabIndex = 0;
			this.publicKeyDataText.ModifiedChanged += new System.EventHandler(this.OnPublicKeyDataModified);
			// 
			// publicKeyGroup
			// 
			this.publicKeyGroup.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.publicKeyGroup.Controls.Add(this.publicKeyOpenButton);
			this.publicKeyGroup.Controls.Add(this.publicKeyPathText);
			this.publicKeyGroup.Controls.Add(this.publicKeyBrowseButton);
			this.publicKeyGroup.Location = new System.Drawing.Point(3, 3);
			this.publicKeyGroup.Name = "publicKeyGroup";
			this.publicKeyGroup.Size = new System.Drawing.Size(574, 46);
			this.publicKeyGroup.TabIndex = 0;
			this.publicKeyGroup.TabStop = false;
			this.publicKeyGroup.Text = "Public Key";
			// 
			// publicKeyOpenButton
			// 
			this.publicKeyOpenButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.publicKeyOpenButton.Location = new System.Drawing.Point(493, 17);
			this.publicKeyOpenButton.Name = "publicKeyOpenButton";
			this.publicKeyOpenButton.Size = new System.Drawing.Size(75, 23);
			this.publicKeyOpenButton.TabIndex = 2;
			this.publicKeyOpenButton.Text = "Open";
			this.publicKeyOpenButton.Click += new System.EventHandler(this.OnOpenClick);
			// 
			// publicKeyPathText
			// 
			this.publicKeyPathText.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.publicKeyPathText.Location = new System.Drawing.Point(6, 19);
			this.publicKeyPathText.Name = "publicKeyPathText";
			this.publicKeyPathText.Size = new System.Drawing.Size(400, 20);
			this.publicKeyPathText.TabIndex = 0;
			// 
			// publicKeyBrowseButton
			// 
			this.publicKeyBrowseButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.publicKeyBrowseButton.Location = new System.Drawing.Point(412, 17);
			this.publicKeyBrowseButton.Name = "publicKeyBrowseButton";
			this.publicKeyBrowseButton.Size = new System.Drawing.Size(75, 23);
			this.publicKeyBrowseButton.TabIndex = 1;
			this.publicKeyBrowseButton.Text = "Browse...";
			this.publicKeyBrowseButton.Click += new System.EventHandler(this.OnBrowseClick);
			// 
			// sshPublicKeyTab
			// 
			this.sshPublicKeyTab.Controls.Add(this.sshPublicKeyGroup);
			this.sshPublicKeyTab.Controls.Add(this.sshKeyGroup);
			this.sshPublicKeyTab.Location = new System.Drawing.Point(4, 22);
			this.sshPublicKeyTab.Name = "sshPublicKeyTab";
			this.sshPublicKeyTab.Size = new System.Drawing.Size(580, 290);
			this.sshPublicKeyTab.TabIndex = 5;
			this.sshPublicKeyTab.Text = "SSH Public Key";
			// 
			// sshKeyGroup
			// 
			this.sshKeyGroup.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.sshKeyGroup.Controls.Add(this.sshKeyText);
			this.sshKeyGroup.Location = new System.Drawing.Point(3, 55);
			this.sshKeyGroup.Name = "sshKeyGroup";
			this.sshKeyGroup.Size = new System.Drawing.Size(574, 232);
			this.sshKeyGroup.TabIndex = 1;
			this.sshKeyGroup.TabStop = false;
			this.sshKeyGroup.Text = "SSH Public Key Data";
			// 
			// sshKeyText
			// 
			this.sshKeyText.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.sshKeyText.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.sshKeyText.Location = new System.Drawing.Point(6, 19);
			this.sshKeyText.Multiline = true;
			this.sshKeyText.Name = "sshKeyText";
			this.sshKeyText.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.sshKeyText.Size = new System.Drawing.Size(562, 207);
			this.sshKeyText.TabIndex = 0;
			this.sshKeyText.ModifiedChanged += new System.EventHandler(this.OnSshKeyDataModified);
			// 
			// sshPublicKeyGroup
			// 
			this.sshPublicKeyGroup.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.sshPublicKeyGroup.Controls.Add(this.sshOpenButton);
			this.sshPublicKeyGroup.Controls.Add(this.sshPathText);
			this.sshPublicKeyGroup.Controls.Add(this.sshBrowseButton);
			this.sshPublicKeyGroup.Location = new System.Drawing.Point(3, 3);
			this.sshPublicKeyGroup.Name = "sshPublicKeyGroup";
			this.sshPublicKeyGroup.Size = new System.Drawing.Size(574, 46);
			this.sshPublicKeyGroup.TabIndex = 0;
			this.sshPublicKeyGroup.TabStop = false;
			this.sshPublicKeyGroup.Text = "SSH Public Key";
			// 
			// sshOpenButton
			// 
			this.sshOpenButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.sshOpenButton.Location = new System.Drawing.Point(493, 17);
			this.sshOpenButton.Name = "sshOpenButton";
			this.sshOpenButton.Size = new System.Drawing.Size(75, 23);
			this.sshOpenButton.TabIndex = 2;
			this.sshOpenButton.Text = "Open";
			this.sshOpenButton.Click += new System.EventHandler(this.OnOpenClick);
			// 
			// sshPathText
			// 
			this.sshPathText.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.sshPathText.Location = new System.Drawing.Point(6, 19);
			this.sshPathText.Name = "sshPathText";
			this.sshPathText.Size = new System.Drawing.Size(400, 20);
			this.sshPathText.TabIndex = 0;
			// 
			// sshBrowseButton
			// 
			this.sshBrowseButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.sshBrowseButton.Location = new System.Drawing.Point(412, 17);
			this.sshBrowseButton.Name = "sshBrowseButton";
			this.sshBrowseButton.Size = new System.Drawing.Size(75, 23);
			this.sshBrowseButton.TabIndex = 1;
			this.sshBrowseButton.Text = "Browse...";
			this.sshBrowseButton.Click += new System.EventHandler(this.OnBrowseClick);
			// 
			// CertificateSelectorForm
			// 
			this.AcceptButton = this.okButton;
			this.CancelButton = this.cancelButton;
			this.ClientSize = new System.Drawing.Size(612, 369);
			this.Controls.Add(this.tabControl);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.clearButton);
			this.Controls.Add(this.cancelButton);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Name = "CertificateSelectorForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Select a Public Key or Certificate";
			this.tabControl.ResumeLayout(false);
			this.userStoreTab.ResumeLayout(false);
			this.userAccountGroup.ResumeLayout(false);
			this.userCertificatesGroup.ResumeLayout(false);
			this.userStoreGroup.ResumeLayout(false);
			this.systemStoreTab.ResumeLayout(false);
			this.systemCertificatesGroup.ResumeLayout(false);
			this.systemStoreGroup.ResumeLayout(false);
			this.pfxFileTab.ResumeLayout(false);
			this.pfxCertificatesGroup.ResumeLayout(false);
			this.pfxFileGroup.ResumeLayout(false);
			this.pfxFileGroup.PerformLayout();
			this.pemFileTab.ResumeLayout(false);
			this.pemFileGroup.ResumeLayout(false);
			this.pemFileGroup.PerformLayout();
			this.pemKeyGroup.ResumeLayout(false);
			this.pemKeyGroup.PerformLayout();
			this.ppkFileTab.ResumeLayout(false);
			this.ppkFileGroup.ResumeLayout(false);
			this.ppkFileGroup.PerformLayout();
			this.ppkKeyGroup.ResumeLayout(false);
			this.ppkKeyGroup.PerformLayout();
			this.publicKeyTab.ResumeLayout(false);
			this.publicKeyDataGroup.ResumeLayout(false);
			this.publicKeyDataGroup.PerformLayout();
			this.publicKeyGroup.ResumeLayout(false);
			this.publicKeyGroup.PerformLayout();
			this.sshPublicKeyTab.ResumeLayout(false);
			this.sshKeyGroup.ResumeLayout(false);
			this.sshKeyGroup.PerformLayout();
			this.sshPublicKeyGroup.ResumeLayout(false);
			this.sshPublicKeyGroup.PerformLayout();
			this.ResumeLayout(false);

		}
		#region Event Handling

		private void clearButton_Click(object sender, System.EventArgs e) {
			systemCertificatesList.SelectedItems.Clear();
			userCertificatesList.SelectedItems.Clear();
			pfxCertificatesList.SelectedItems.Clear();
			selectedCertificate = null;
			clearButton.Enabled = false;
		}

		/// <summary>
		/// Every switch disables OK. The two store tabs rebuild their combo and list each time they
		/// are shown, so an earlier selection in them is lost.
		/// </summary>
		private void OnSelectedTabChanged(object sender, System.EventArgs e) {
			if (DesignMode)
				return;
			okButton.Enabled = false;
			if (tabControl.SelectedTab == systemStoreTab)
				LoadStoreNames(1, systemStoreCombo);
			else if (tabControl.SelectedTab == userStoreTab)
				LoadUserStores();
		}

		#endregion

		#region ICertificateEngine Members

		void ICertificateEngine.FireCertChain(byte[] cert, string storeName, string subjectRDN, string serialNumber, int ChainCertCount, int ChainStatus) {}

		void ICertificateEngine.FireCertList(byte[] certEncoded, string storeName, string subjectRDN, string serialNumber, bool hasPublicKey) {
			// Checked before anything is added, so skipped entries never reach the list view.
			if (privateKeysOnly && !hasPublicKey)
				return;//In private-only mode, skip entries without a key
			// Runs once per entry while session.ListCertificates is working. Each handle takes the
			// session's current store type, store and password, so OpenStore must run before the
			// listing.
			certificates.Add(new CertificateHandle(session.GetStoreType(), session.GetStore(), session.GetStorePassword(), storeName));
		}

		void ICertificateEngine.FireKeyList(string keyName, int location, string keyType, int keyLength) {}

		void ICertificateEngine.FireError(int errorCode, string description) {
		}

		void ICertificateEngine.FireStoreList(string storeName) {
			// Runs once per store while ListUserStores or ListMachineStores is working;
			// LoadStoreNames reads and then empties this list.
			storeNames.Add(storeName);
		}

		#endregion

		#region Public properties


		protected CertificateHandle GetSelectedEntry() {
			return selectedCertificate;
		}

		/// <summary>
		/// Works in two passes. It first picks the tab for the entry's store type and loads it,
		/// then refills that tab's fields or list and reselects the entry. A null value falls back
		/// to the system store tab. A store type not listed here leaves the current tab as it is.
		/// </summary>
		protected void SetSelectedEntry(CertificateHandle value) {
			try {
				if (value != null) {
					switch (value.GetStoreType()) {
						case EntryUserStore:
							tabControl.SelectedTab = userStoreTab;
							break;
						case EntrySystemStore:
							tabControl.SelectedTab = systemStoreTab;
							break;
						case EntryPfxFile:
							tabControl.SelectedTab = pfxFileTab;
							break;
						case EntryPemKey:
							tabControl.SelectedTab = pemFileTab;
							break;
						case EntryPpkKey:
							tabControl.SelectedTab = ppkFileTab;
							break;
						case EntryPublicKeyFile:
						case EntryPublicKeyBlob:
							tabControl.SelectedTab = publicKeyTab;
							break;
						case EntrySshPublicKeyBlob:
						case EntrySshPublicKeyFile:
							tabControl.SelectedTab = sshPublicKeyTab;
							break;
					}
				} else {
					tabControl.SelectedTab = systemStoreTab;
				}

				// Called directly because setting SelectedTab to the tab already shown raises no
				// SelectedIndexChanged, and the store lists would not be reloaded.
				OnSelectedTabChanged(null, null);

				if (value != null) {
					switch (value.GetStoreType()) {
						case EntryUserStore:
							SelectCertificate(userCertificatesList, value);
							break;
						case EntrySystemStore:
							SelectCertificate(systemCertificatesList, value);
							break;
						case EntryPfxFile:
							pfxPathText.Text=ByteSegments.Latin1String(value.GetStore());
							pfxPasswordText.Text=value.GetStorePassword();
							// The PFX file is reopened with the saved password. A wrong password
							// throws and ends up in the message box below.
							OpenStore(2, pfxPathText.Text, pfxPasswordText.Text);
							LoadCertificates(pfxCertificatesList);
							SelectCertificate(pfxCertificatesList, value);
							break;
						case EntryPemKey:
							ShowPemKey(value);
							break;
						case EntryPpkKey:
							ShowPpkKey(value);
							break;
						case EntryPublicKeyFile:
						case EntryPublicKeyBlob:
							ShowPublicKey(value);
							break;
						case EntrySshPublicKeyBlob:
						case EntrySshPublicKeyFile:
							ShowSshPublicKey(value);
							break;
					}
				}			
			} catch (Exception ex) {
				MessageBox.Show(this, ex.Message, "Error Reloading Certificate", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}
	

		public System.Resources.ResourceManager GetResources() {
			return this.resourceManager;
		}

		#endregion

		#region Helper tasks
		private void LoadUserStores() {
			string userDomain = Environment.UserDomainName;
			string userName = Environment.UserName;

			// When the domain name is empty, only the user name is shown.
			if (userDomain.Length > 0) {
				currentUserLabel.Text = userDomain + "\\" + userName;
			} else {
				currentUserLabel.Text = userName;
			}

			LoadStoreNames(0, userStoreCombo);
		}

		/// <summary>
		/// Setting SelectedIndex to 0 raises SelectedIndexChanged, which opens that store and loads
		/// its certificates. If no stores are reported, the combo stays empty and no certificates
		/// are loaded.
		/// </summary>
		private void LoadStoreNames(int storeLocation, System.Windows.Forms.ComboBox combo) {
			storeNames.Clear();
			combo.Items.Clear();

			session.SetStoreType(storeLocation);
			// Only 0 (user) and 1 (machine) list stores. Any other value just sets the store type.
			switch(storeLocation){
				case 0: session.ListUserStores();
					break;
				case 1: session.ListMachineStores();
					break;
			}

			foreach(string storeName in storeNames)
				combo.Items.Add(storeName);
			if (combo.Items.Count > 0)
				combo.SelectedIndex = 0;

			// Emptied again so names from this listing cannot mix into the next one.
			storeNames.Clear();
		}

		private void OpenStore(int storeLocation, string store, string password) {
			session.SetStoreType(storeLocation);
			session.SetStorePassword(password);
			session.SetStore(ByteSegments.Latin1Bytes(store));
		}

		private void OnUserStoreChanged(object sender, System.EventArgs e) {
			//Load the certs for the store
			OpenStore(0, (string)((ComboBox)sender).SelectedItem, "");
			LoadCertificates(userCertificatesList);
		}

		private void OnSystemStoreChanged(object sender, System.EventArgs e) {
			//Load the certs for the store
			OpenStore(1, (string)((ComboBox)sender).SelectedItem, "");
			LoadCertificates(systemCertificatesList);
		}

		private void LoadCertificates(ListView list) {
			list.Items.Clear() ;
            // Bring the control into focus so that SelectedItem returns a valid item
            list.Focus();
			// Cleared before and after listing so that only handles from this call end up in the
			// view.
			certificates.Clear();
			session.ListCertificates();
			foreach(CertificateHandle certResult in certificates) {
				ListViewItem item = new ListViewItem();
				item.Text = certResult.GetSubject();
				item.SubItems.Add(certResult.GetIssuer());
				item.SubItems.Add(FormatExpirationDate(certResult.GetExpirationDate()));
				item.Tag = certResult;
				list.Items.Add(item);
			}
			certificates.Clear();
			// The first certificate is picked automatically, which enables OK and Clear without a
			// click.
			if (list.Items.Count > 0) {
				SelectCertificate(list, (CertificateHandle)list.Items[0].Tag);
			}
		}

		private void OnCertificateListClick(object sender, System.EventArgs e) {
			ListView lv = sender as ListView;
			if (lv == null || lv.SelectedItems == null || lv.SelectedItems.Count <=0)
				return;
			// The choice is also handed to the session, not just kept on the form.
			selectedCertificate = (CertificateHandle)lv.SelectedItems[0].Tag;
			//OK is done if the certificate is selected !
			session.SetSelected(selectedCertificate);
			clearButton.Enabled = okButton.Enabled = true;
		}

		/// <summary>
		/// Matching is by subject only and ignores case. With MultiSelect off, when several items
		/// share a subject the last match stays selected and becomes selectedCertificate.
		/// </summary>
		private void SelectCertificate(ListView list, CertificateHandle certSel) {
			//Enumerate through the View and seelct the certificate that matches
			list.SelectedItems.Clear() ;
            // Bring the control into focus so that SelectedItem returns a valid item
            list.Focus();
            foreach (ListViewItem item in list.Items) {
				CertificateHandle cert = (CertificateHandle)item.Tag;
				if (ByteSegments.EqualsIgnoreCase(certSel.GetSubject(), cert.GetSubject())) {
					item.Selected = true;
					item.Focused = true;
					selectedCertificate = cert;
					clearButton.Enabled = okButton.Enabled = true;
				}
			}
		}

		private void OnBrowseClick(object sender, System.EventArgs e) {
			if (sender == pfxOpenButton) {
				// The PFX Open button is wired here, not to OnOpenClick. It both picks the file
				// and tries to load it.
				if (BrowseForFile(pfxPathText, "PFX Files (*.pfx;*.p12)|*.pfx;*.p12")) {
					//This step validates the password and loads the certificates
					try {
						OpenStore(2, pfxPathText.Text, pfxPasswordText.Text);
						LoadCertificates(pfxCertificatesList);
					}catch (Exception) {
						// Any failure here, not only a bad password, leads to the password prompt.
						PromptForPfxPassword();
					}
				}
			} else if (sender == publicKeyBrowseButton) {
				BrowseForFile(publicKeyPathText, "Certificate Files (*.cer;*.der)|*.cer;*.der");
			} else if (sender == sshBrowseButton) {
				BrowseForFile(sshPathText, "SSH Public Key Files (*)|*");
			} else if (sender == ppkBrowseButton) {
				BrowseForFile(ppkPathText, "PuTTY Private Key Files (*.ppk)|*.ppk");
			} else {
				//all else fails, we are dealing with a PEM file
				if (privateKeysOnly) 
					BrowseForFile(pemPathText, "Private Key Files (*.pem;*.priv)|*.pem;*.priv");
				else
					BrowseForFile(pemPathText, "Public Key Files (*.pem;*.pub)|*.pem;*.pub|Private Key Files (*.priv)|*.priv");
			}
		}

		/// <summary>
		/// Asks again until the file opens or the user cancels. Only a password that worked is
		/// copied back into the PFX password box.
		/// </summary>
		private void PromptForPfxPassword() {
			KeyGenerationDialog certWindow = new KeyGenerationDialog();
			bool gotit = false;

			while (!gotit) {
				if (DialogResult.OK==certWindow.ShowDialog(this)) {
					try {
						OpenStore(2, pfxPathText.Text, certWindow.GetPassword());
						LoadCertificates(pfxCertificatesList);
						gotit = true;
					}catch{
						gotit=false;
					}
				}else
					break;
			}

			if (gotit)
				pfxPasswordText.Text = certWindow.GetPassword();

			certWindow.Dispose();
		}

		private bool BrowseForFile(TextBox tb, string filter) {
            // The "All Files" entry is always added after the given filter.
            openFileDialog.Filter = filter + "|All Files (*.*)|*.*";
			if (openFileDialog.ShowDialog() == DialogResult.OK) {
                tb.Text = openFileDialog.FileName;
				return true;
			}
			return false;
		}

		private void ShowPemKey(CertificateHandle cert) {
			pemPathText.Text = ByteSegments.Latin1String(cert.GetStore());
			pemPasswordText.Text = cert.GetStorePassword();
			pemKeyText.Text = cert.GetKeyPem();
			// The private part is added below the key only when it is not empty.
			string privBlob = ByteSegments.Latin1String(cert.GetPem());
			if (privBlob.Length > 0)
				pemKeyText.Text += "\r\n" + privBlob;
			selectedCertificate = cert;
			clearButton.Enabled = okButton.Enabled = true;
		}
		private void ShowPpkKey(CertificateHandle cert) {
			ppkPathText.Text = ByteSegments.Latin1String(cert.GetStore());
			ppkPasswordText.Text = cert.GetStorePassword();
			ppkKeyText.Text = cert.GetKeyPem();
			string privBlob = ByteSegments.Latin1String(cert.GetPem());
			if (privBlob.Length > 0)
				ppkKeyText.Text += "\r\n" + privBlob;
			selectedCertificate = cert;
			clearButton.Enabled = okButton.Enabled = true;
		}

		private void OnPublicKeyDataModified(object sender, EventArgs e) {
			//Check the contents of the non-userinput
			if (publicKeyDataText.Modified) {
				try {
					string cert = publicKeyDataText.Text;
					// Emptying the box clears the selection and disables OK and Clear.
					if (cert.Length == 0)
						ShowPublicKey(null);
					else
						ShowPublicKey(new CertificateHandle(ByteSegments.Latin1Bytes(cert)));
				}catch (Exception ex) {
					MessageBox.Show(this, ex.Message, "Error Parsing Public Key Data", MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
			}
		}

		private void ShowPublicKey(CertificateHandle cert) {
			if (cert != null) {
				// A key loaded from a file shows its path and its PEM. A pasted key has no path,
				// so its data is shown from the store bytes.
				if (cert.GetStoreType() == EntryPublicKeyFile) {
					publicKeyPathText.Text = ByteSegments.Latin1String(cert.GetStore());
					publicKeyDataText.Text = ByteSegments.Latin1String(cert.GetPem());
				} else {
					publicKeyPathText.Text = "";
					publicKeyDataText.Text = ByteSegments.Latin1String(cert.GetStore());
				}
				clearButton.Enabled = okButton.Enabled = true;
			} else {
				clearButton.Enabled = okButton.Enabled = false;
			}
			// Reset so that the next user edit raises ModifiedChanged again.
			publicKeyDataText.Modified = false;
			selectedCertificate = cert;
		}

		private void OnSshKeyDataModified(object sender, EventArgs e) {
			//Check the contents of the non-userinput
			if (sshKeyText.Modified) {
				try {
					string pub = sshKeyText.Text;
					// Emptying the box clears the selection and disables OK and Clear.
					if (pub.Length == 0)
						ShowSshPublicKey(null);
					else
						ShowSshPublicKey(new CertificateHandle(EntrySshPublicKeyBlob, ByteSegments.Latin1Bytes(pub), "", "*"));
				}catch (Exception ex) {
					MessageBox.Show(this, ex.Message, "Error Parsing SSH Public Key Data", MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
			}
		}

		private void ShowSshPublicKey(CertificateHandle sshpub) {
			if (sshpub != null) {
				sshKeyText.Text = ByteSegments.Latin1String(sshpub.GetPem());
				clearButton.Enabled = okButton.Enabled = true;
			} else {
				clearButton.Enabled = okButton.Enabled = false;
			}
			// Reset so that the next user edit raises ModifiedChanged again.
			sshKeyText.Modified = false;
			selectedCertificate = sshpub;
		}

		private void OnOpenClick(object sender, System.EventArgs e) {
			try {
				if (sender == pemOpenButton) 
					ShowPemKey(new CertificateHandle(6, pemPathText.Text, pemPasswordText.Text, "*"));
				else if (sender == ppkOpenButton) 
					ShowPpkKey(new CertificateHandle(14, ppkPathText.Text, ppkPasswordText.Text, "*"));
				else if (sender == publicKeyOpenButton){
					ShowPublicKey(new CertificateHandle(publicKeyPathText.Text));
				}else if (sender == sshOpenButton){
					ShowSshPublicKey(new CertificateHandle(13, sshPathText.Text, "", "*"));
				}
			}catch (Exception ex) {
				MessageBox.Show(this, ex.Message, "Error Opening File", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		private void OnChangeUserClick(object sender, System.EventArgs e) {
			try {
				UserChangeDialog dlgUser = new UserChangeDialog();
				dlgUser.SetIconFrom(GetResources());
				if (dlgUser.ShowDialog(this) == DialogResult.OK) {
					userCredentials.LogOn(dlgUser.GetUser(), dlgUser.GetPassword());
					// The store lists are reloaded so they reflect the account that just logged
					// on.
					LoadUserStores();
				}
			}catch (Exception ex) {
				// A failed logon or store reload is undone so that later store access runs under
				// the previous credentials.
				userCredentials.Revert();
				MessageBox.Show(this, ex.Message, "Failed User Change", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		private void OnShowPasswordChanged(object sender, EventArgs e) {
			if (sender == showPasswordCheck) {
				// Only the PFX password box responds to this check box. The PEM and PPK boxes stay
				// masked.
				pfxPasswordText.UseSystemPasswordChar = !showPasswordCheck.Checked;
			}
		}

		#endregion
	}
}
