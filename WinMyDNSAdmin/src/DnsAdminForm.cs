/*
 * Declares, as private fields of a partial Windows Forms form class, the controls the form holds:
 * tab controls and pages, group boxes and a panel, text boxes, combo boxes, check boxes, buttons,
 * labels, a link label and an open-file dialog. Each field is only a reference and stays null
 * until something assigns it, so reading one earlier throws a NullReferenceException. Because the
 * class is partial, these fields belong to every declaration of DnsAdminForm, and any part of it
 * can read or replace them.
 */
using System.Management;
using System.Runtime;
using System.ServiceProcess;
using System.Windows.Forms;
using System.Xml.XPath;

namespace WinMyDNSAdmin {
	public partial class DnsAdminForm : System.Windows.Forms.Form {
		/// <summary>
		/// Fields named as a type plus a number, like this one, are told apart only by that number,
		/// so check where each is placed before reusing or renaming it.
		/// </summary>
		private System.Windows.Forms.GroupBox groupBox10;
		/// <summary>
		/// A TabControl shows one TabPage at a time; pages appear only through its TabPages
		/// collection, whose order sets the order of the tabs.
		/// </summary>
		private System.Windows.Forms.TabControl mainTabControl;
		/// <summary>
		/// TextBox.Text is a string, so a port typed here arrives as text, such as "8080", and has
		/// to be parsed to a number before use; a TCP port fits in 0 to 65535.
		/// </summary>
		private System.Windows.Forms.TextBox httpPortTextBox;
		private System.Windows.Forms.TextBox httpUserNameTextBox;
		private System.Windows.Forms.Button generateHttpPasswordButton;
		private System.Windows.Forms.Button restartButton;
		/// <summary>
		/// Whether this text is masked depends on the control's PasswordChar or
		/// UseSystemPasswordChar setting, not on its type; the value is still plain text in Text.
		/// </summary>
		private System.Windows.Forms.TextBox httpPasswordTextBox;
		/// <summary>
		/// A ComboBox reports SelectedIndex -1 when nothing is chosen, so code reading the selected
		/// authentication type has to handle that case.
		/// </summary>
		private System.Windows.Forms.ComboBox httpAuthTypeComboBox;
		private System.Windows.Forms.TextBox httpSSLCertificateTextBox;
		private System.Windows.Forms.TextBox serviceNameTextBox;
		private System.Windows.Forms.TextBox developmentPathTextBox;
		private System.Windows.Forms.TextBox installedPathTextBox;
		private System.Windows.Forms.ComboBox serviceTypeComboBox;
		private System.Windows.Forms.TextBox serviceStatusTextBox;
		/// <summary>
		/// FileName holds a fresh choice only after ShowDialog returns DialogResult.OK; after
		/// Cancel it should not be taken as the user's pick.
		/// </summary>
		private System.Windows.Forms.OpenFileDialog sslCertificateOpenFileDialog;
		private System.Windows.Forms.Button sslCertificateFileButton;
		private System.Windows.Forms.TextBox sslCertificateFilenameTextBox;
		private System.Windows.Forms.Label serviceIpLabel;
		private System.Windows.Forms.Label serviceNameLabel;
		private System.Windows.Forms.Label serviceTypeLabel;
		private System.Windows.Forms.Button serviceInstallButton;
		private System.Windows.Forms.TextBox serviceNamedDirectoryTextBox;
		private System.Windows.Forms.TextBox serviceNamedConfFilenameTextBox;
		private System.Windows.Forms.GroupBox transferSlavesGroupBox;
		private System.Windows.Forms.GroupBox transferMasterAllowListGroupBox;
		private System.Windows.Forms.TextBox transferMasterAllowListAddTextBox;
		private System.Windows.Forms.Button transferMasterAllowListAddButton;
		private System.Windows.Forms.Button transferMasterAllowListRemoveButton;
		private System.Windows.Forms.TextBox transferMasterAllowListSetTextBox;
		private System.Windows.Forms.ComboBox transferMasterAllowComboBox;
		private System.Windows.Forms.TextBox transfersForeignListTextBox;
		private System.Windows.Forms.TextBox textBox10;
		private System.Windows.Forms.Label transferMasterAllowListSetLabel;
		private System.Windows.Forms.ComboBox transferSlavesComboBox;
		private System.Windows.Forms.TextBox transferSlaveAllowTextBox;
		private System.Windows.Forms.Label label11;
		private System.Windows.Forms.TextBox textBox11;
		private System.Windows.Forms.TextBox textBox12;
		/// <summary>
		/// A LinkLabel opens nothing by itself; a click only raises LinkClicked, and a handler must
		/// act on it.
		/// </summary>
		private System.Windows.Forms.LinkLabel webLinkLabel;
		private System.Windows.Forms.GroupBox webServerGroupBox;
		/// <summary>
		/// A Panel groups its child controls, so setting its Enabled to false disables every
		/// control inside it at once.
		/// </summary>
		private System.Windows.Forms.Panel webServerPanel;
		private System.Windows.Forms.ComboBox httpProtocolComboBox;
		private System.Windows.Forms.TextBox httpBindIpTextBox;
		/// <summary>
		/// Checked is a bool; if ThreeState is set, CheckState can also be Indeterminate, which
		/// Checked reports as true.
		/// </summary>
		private System.Windows.Forms.CheckBox httpEnableCheckBox;
		private System.Windows.Forms.TextBox httpIPListTextBox;
		private System.Windows.Forms.TextBox allowQueryTextBox;
		private System.Windows.Forms.CheckBox checkNamesSlaveCheckBox;
		private System.Windows.Forms.Label slaveLabel;
		private System.Windows.Forms.Label allowTransferSlavesLabel;
		private System.Windows.Forms.Label allowQueryLabel;
		private System.Windows.Forms.Label hostnameLabel;
		private System.Windows.Forms.Label slavesIpLabel;
		private System.Windows.Forms.Label slaveNamedConfFilenameLabel;
		private System.Windows.Forms.Label slavesFirstColumnLabel;
		private System.Windows.Forms.Label slaveNamedDirectoryLabel;
		private System.Windows.Forms.Label installedPathLabel;
		private System.Windows.Forms.Label slaveAllowTransferLabel;
		private System.Windows.Forms.Label slavesFilenameLabel;
		private System.Windows.Forms.Label slavesMasterzoneLabel;
		private System.Windows.Forms.Label foreignUserLabel;
		private System.Windows.Forms.Label foreignPasswordLabel;
		private System.Windows.Forms.Label foreignTimeoutLabel;
		private System.Windows.Forms.Label foreignRetryIntervalLabel;
		private System.Windows.Forms.Label foreignHostnameLabel;
		private System.Windows.Forms.Label foreignPortLabel;
		private System.Windows.Forms.Label userLabel;
		private System.Windows.Forms.Label passwordLabel;
		private System.Windows.Forms.Label timeoutLabel;
		private System.Windows.Forms.Label retryIntervalLabel;
		private System.Windows.Forms.Label portLabel;
		private System.Windows.Forms.Label sslCertFilenameLabel;
		private System.Windows.Forms.Label httpIpListLabel;
		private System.Windows.Forms.Label httpBindIpLabel;
		private System.Windows.Forms.Label httpProtocolLabel;
		private System.Windows.Forms.Label dnsPortLabel;
		private System.Windows.Forms.Label serviceStatusLabel;
		private System.Windows.Forms.Label httpAuthTypeLabel;
		private System.Windows.Forms.Label httpPortLabel;
		private System.Windows.Forms.Label allowRecursiveLabel;
		private System.Windows.Forms.Label allowGenericAnyLabel;
		/// <summary>
		/// The eight tab pages are told apart only by their number; their place on screen comes
		/// from the order in which they are added to a TabControl, not from that number.
		/// </summary>
		private System.Windows.Forms.TabPage tabPage1;
		private System.Windows.Forms.TabPage tabPage2;
		private System.Windows.Forms.TabPage tabPage3;
		private System.Windows.Forms.TabPage tabPage4;
		private System.Windows.Forms.TabPage tabPage5;
		private System.Windows.Forms.TabPage tabPage6;
		private System.Windows.Forms.TabPage tabPage7;
		private System.Windows.Forms.TabPage tabPage8;
		private System.Windows.Forms.CheckBox checkBox1;
		private System.Windows.Forms.GroupBox foreignServerButtonsGroupBox;
		private System.Windows.Forms.GroupBox groupBox9;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.GroupBox groupBox3;
		private System.Windows.Forms.GroupBox groupBox4;
		private System.Windows.Forms.GroupBox groupBox5;
		private System.Windows.Forms.TextBox yourNameServerTextBox;
		private System.Windows.Forms.Button newNameServerButton;
		private System.Windows.Forms.CheckBox useMyDNSHostsCheckBox;
		private System.Windows.Forms.CheckBox boundCheckBox;
		private System.Windows.Forms.CheckBox recursiveCheckBox;
		private System.Windows.Forms.CheckBox lowercaseCheckBox;
		private System.Windows.Forms.TextBox megaHertzIntervalTextBox;
		private System.Windows.Forms.Label slavesPollingIntervalLabel;
		private System.Windows.Forms.TextBox addRRTextBox;
		private System.Windows.Forms.Label thenAddAnLabel;
		private System.Windows.Forms.Label ifThisButLabel;
		private System.Windows.Forms.CheckBox checkBox2;
		private System.Windows.Forms.TextBox noMatchTTLTextBox;
		private System.Windows.Forms.Label slavesGenericLabel;
		private System.Windows.Forms.CheckBox dnssecEnableAdditionalRRsCheckBox;
		private System.Windows.Forms.TabControl tabControl2;
		private System.Windows.Forms.TabPage tabPage9;
		private System.Windows.Forms.TabPage tabPage10;
		private System.Windows.Forms.Label ServerIsAuthoritativeForLabel;
		private System.Windows.Forms.Label serverMaintainerLabel;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox textBox1;
		private System.Windows.Forms.Button button1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TextBox textBox2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.TextBox textBox4;
		private System.Windows.Forms.TextBox textBox5;
		private System.Windows.Forms.TextBox textBox6;
		private System.Windows.Forms.TextBox textBox7;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.TextBox textBox8;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.Label label8;
		private System.Windows.Forms.CheckBox checkBox3;
		private System.Windows.Forms.Button button2;
		private System.Windows.Forms.TextBox textBox9;
		private System.Windows.Forms.CheckBox checkBox4;
		private System.Windows.Forms.CheckBox checkBox5;
		private System.Windows.Forms.CheckBox checkBox6;
		private System.Windows.Forms.CheckBox checkBox7;
		private System.Windows.Forms.Label label9;
		private System.Windows.Forms.Label label10;
		/// <summary>
		/// Declared with the short name TextBox, which the using System.Windows.Forms directive
		/// resolves to the same type as the fully qualified fields above.
		/// </summary>
		private TextBox textBox3;
	}
}
