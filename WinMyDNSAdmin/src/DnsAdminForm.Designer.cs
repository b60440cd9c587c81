using System.Collections;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using WinMyDNS;

namespace WinMyDNSAdmin
{
	public partial class DnsAdminForm : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components = null;
		private ActivityLogger settings = new ActivityLogger();
		private string serviceName = "WinMyDNS";

		// Record check and update state
		private ArrayList answers = new ArrayList();
		private ArrayList questions = new ArrayList();
		private ArrayList nameServers = new ArrayList();
		private ArrayList askedServers = new ArrayList();
		private ArrayList nameServerNames = new ArrayList();
		private ArrayList nameServerAddresses = new ArrayList();
		private ArrayList lookupServers = new ArrayList();
		private string responseDump = "";
		private bool responseReceived = false;
		private bool updateRunning = false;
		private bool checkRunning = false;
		private Thread updateThread = null;
		private Thread checkThread = null;

		// Settings
		private TextBox ForwarderBox, ReverseZoneBox, ContactBox, RecordTtlBox, SecondaryDnsBox, SerialBox, AdminMailBox, PortBox;
		private TextBox ZoneNameBox, HostNameBox, MinimumTtlBox, TargetBox, DomainBox, ZoneFileBox;
		private ComboBox LocalAddressCombo;
		private CheckBox ServiceCheck, DebugCheck, AllowUpdatesCheck, DynamicCheck, ForwardOnlyCheck, SecureCheck;
		private CheckBox RecursionCheck, WildcardCheck, NotifyCheck, CachingCheck, AutoSerialCheck, LogCheck;
		private Button BrowseButton, ServiceToggleButton, ExportButton, VersionButton, IndexButton;
		private TextBox ExportFolderBox;
		private OpenFileDialog ZoneFileDialog;

		// Mode
		private ComboBox ModeComboBox;
		private Label ModeLabel, HostLabel, DomainLabel, NoteLabel, ResultLabel, StatusLabel, StatusValueLabel, IpAddressLabel, IpAddressValueLabel;
		private TextBox ModeTextBox, HostTextBox, DomainTextBox, HostNameTextBox, PasswordBox, PasswordTextBox, ExpireBox;
		private Button SaveButton, ReloadButton, RefreshButton, UpdateButton, actionButton;

		// Record check
		private ComboBox RecordTypeCombo, ServerAddressCombo;
		private Button ToggleButton, CancelQueryButton;
		private TextBox outputBox;

		public DnsAdminForm()
		{
			InitializeComponent();
			PopulateAddressLists();
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.SuspendLayout();

			GroupBox settingsGroup = new GroupBox { Text = "Server settings", Location = new Point(8, 8), Size = new Size(440, 560) };
			int y = 20;
			ForwarderBox = AddField(settingsGroup, "Forwarders", ref y);
			ReverseZoneBox = AddField(settingsGroup, "Reverse zone", ref y);
			ContactBox = AddField(settingsGroup, "Contact", ref y);
			RecordTtlBox = AddField(settingsGroup, "Record TTL", ref y);
			SecondaryDnsBox = AddField(settingsGroup, "Secondary DNS", ref y);
			SerialBox = AddField(settingsGroup, "Serial", ref y);
			AdminMailBox = AddField(settingsGroup, "Admin e-mail", ref y);
			PortBox = AddField(settingsGroup, "Port", ref y);
			ZoneNameBox = AddField(settingsGroup, "Zone name", ref y);
			HostNameBox = AddField(settingsGroup, "Host name", ref y);
			MinimumTtlBox = AddField(settingsGroup, "Minimum TTL", ref y);
			TargetBox = AddField(settingsGroup, "Target", ref y);
			DomainBox = AddField(settingsGroup, "Domain", ref y);
			ZoneFileBox = AddField(settingsGroup, "Zone file", ref y);
			ZoneFileBox.Width = 190;
			BrowseButton = AddButton(settingsGroup, "Browse...", 330, y - 26, 90, OnBrowseClick);
			settingsGroup.Controls.Add(new Label { Text = "Local address", Location = new Point(8, y + 3), AutoSize = true });
			LocalAddressCombo = new ComboBox { Location = new Point(130, y), Width = 290, Name = "LocalAddressCombo" };
			settingsGroup.Controls.Add(LocalAddressCombo);
			y += 30;
			CheckBox[] checks = {
				ServiceCheck = new CheckBox { Text = "Service" }, DebugCheck = new CheckBox { Text = "Debug" },
				AllowUpdatesCheck = new CheckBox { Text = "Allow updates" }, DynamicCheck = new CheckBox { Text = "Dynamic" },
				ForwardOnlyCheck = new CheckBox { Text = "Forward only" }, SecureCheck = new CheckBox { Text = "Secure" },
				RecursionCheck = new CheckBox { Text = "Recursion" }, WildcardCheck = new CheckBox { Text = "Wildcards" },
				NotifyCheck = new CheckBox { Text = "Notify" }, CachingCheck = new CheckBox { Text = "Caching" },
				AutoSerialCheck = new CheckBox { Text = "Auto serial" }, LogCheck = new CheckBox { Text = "Log" } };
			for (int i = 0; i < checks.Length; i++)
			{
				checks[i].Location = new Point(8 + (i % 3) * 140, y + (i / 3) * 24);
				checks[i].Width = 135;
				settingsGroup.Controls.Add(checks[i]);
			}
			y += 100;
			settingsGroup.Controls.Add(new Label { Text = "Export folder", Location = new Point(8, y + 3), AutoSize = true });
			ExportFolderBox = new TextBox { Location = new Point(130, y), Width = 190, Name = "ExportFolderBox" };
			settingsGroup.Controls.Add(ExportFolderBox);
			ExportButton = AddButton(settingsGroup, "Export zones", 330, y, 90, ExportZonesClick);

			GroupBox modeGroup = new GroupBox { Text = "Mode", Location = new Point(456, 8), Size = new Size(430, 290) };
			ModeComboBox = new ComboBox { Location = new Point(8, 20), Width = 200, DropDownStyle = ComboBoxStyle.DropDownList, Name = "ModeComboBox" };
			ModeComboBox.Items.AddRange(new object[] { "Host", "Custom", "Server" });
			ModeComboBox.SelectedIndex = 0;
			modeGroup.Controls.Add(ModeComboBox);
			ReloadButton = AddButton(modeGroup, "Reload", 216, 19, 90, OnReloadClick);
			RefreshButton = AddButton(modeGroup, "Refresh", 314, 19, 90, OnRefreshClick);
			y = 52;
			ModeLabel = AddLabel(modeGroup, "Mode value", 8, y);
			ModeTextBox = AddBox(modeGroup, 130, y, 280);
			ModeLabel.Visible = ModeTextBox.Visible = false;
			HostLabel = AddLabel(modeGroup, "Host", 8, y);
			HostTextBox = AddBox(modeGroup, 130, y, 280);
			y += 28;
			DomainLabel = AddLabel(modeGroup, "Domain", 8, y);
			DomainTextBox = AddBox(modeGroup, 130, y, 280);
			y += 28;
			ResultLabel = AddLabel(modeGroup, "Password, again, expires", 8, y);
			PasswordBox = AddBox(modeGroup, 8, y + 22, 130);
			PasswordTextBox = AddBox(modeGroup, 144, y + 22, 130);
			ExpireBox = AddBox(modeGroup, 280, y + 22, 130);
			PasswordBox.UseSystemPasswordChar = PasswordTextBox.UseSystemPasswordChar = true;
			y += 56;
			StatusLabel = AddLabel(modeGroup, "Status:", 8, y);
			StatusValueLabel = AddLabel(modeGroup, "", 130, y);
			y += 24;
			IpAddressLabel = AddLabel(modeGroup, "IP address:", 8, y);
			IpAddressValueLabel = AddLabel(modeGroup, "", 130, y);
			NoteLabel = AddLabel(modeGroup, "Server host name, then Save:", 8, 52);
			HostNameTextBox = AddBox(modeGroup, 8, 76, 400);
			SaveButton = AddButton(modeGroup, "Save", 8, 106, 90, OnSaveClick);
			NoteLabel.Visible = HostNameTextBox.Visible = SaveButton.Visible = false;
			y += 30;
			UpdateButton = AddButton(modeGroup, "Update now", 8, y, 120, OnUpdateClick);
			actionButton = AddButton(modeGroup, "Start MyDNS", 136, y, 120, ToggleWorker);
			ServiceToggleButton = AddButton(modeGroup, "Start/Stop service", 264, y, 150, OnServiceToggleClick);

			GroupBox checkGroup = new GroupBox { Text = "Record check", Location = new Point(456, 304), Size = new Size(430, 264) };
			RecordTypeCombo = new ComboBox { Location = new Point(8, 20), Width = 80, DropDownStyle = ComboBoxStyle.DropDownList, Name = "RecordTypeCombo" };
			RecordTypeCombo.Items.AddRange(new object[] { "A", "NS", "CNAME", "SOA", "PTR", "MX", "TXT", "AAAA", "SRV", "ANY" });
			RecordTypeCombo.SelectedIndex = 0;
			ServerAddressCombo = new ComboBox { Location = new Point(96, 20), Width = 130, Name = "ServerAddressCombo" };
			checkGroup.Controls.Add(RecordTypeCombo);
			checkGroup.Controls.Add(ServerAddressCombo);
			ToggleButton = AddButton(checkGroup, "Start/Stop", 234, 19, 90, OnToggleClick);
			CancelQueryButton = AddButton(checkGroup, "Cancel", 330, 19, 90, OnCancelClick);
			outputBox = new TextBox { Location = new Point(8, 50), Size = new Size(412, 205), Multiline = true, ScrollBars = ScrollBars.Vertical, Name = "outputBox" };
			checkGroup.Controls.Add(outputBox);

			VersionButton = AddButton(this, "Version", 8, 576, 90, ShowLongValue);
			IndexButton = AddButton(this, "Index", 104, 576, 90, ShowIndexOf);
			webLinkLabel = new LinkLabel { Text = "Help", Location = new Point(210, 581), AutoSize = true, Name = "webLinkLabel" };
			webLinkLabel.LinkClicked += new LinkLabelLinkClickedEventHandler(OpenHelpLink);
			ZoneFileDialog = new OpenFileDialog { Filter = "Zone files (*.zone;*.db)|*.zone;*.db|All files (*.*)|*.*" };

			this.Controls.Add(settingsGroup);
			this.Controls.Add(modeGroup);
			this.Controls.Add(checkGroup);
			this.Controls.Add(webLinkLabel);
			this.ClientSize = new Size(894, 610);
			this.Text = "WinMyDNS Admin";
			this.Name = "DnsAdminForm";
			this.Load += new System.EventHandler(OnFormLoad);
			this.Shown += new System.EventHandler(OnFormShown);
			this.ResumeLayout(false);
		}

		private static Label AddLabel(Control parent, string text, int x, int y)
		{
			Label label = new Label { Text = text, Location = new Point(x, y + 3), AutoSize = true };
			parent.Controls.Add(label);
			return label;
		}

		private static TextBox AddBox(Control parent, int x, int y, int width)
		{
			TextBox box = new TextBox { Location = new Point(x, y), Width = width };
			parent.Controls.Add(box);
			return box;
		}

		private static TextBox AddField(Control parent, string caption, ref int y)
		{
			AddLabel(parent, caption, 8, y);
			TextBox box = AddBox(parent, 130, y, 290);
			y += 26;
			return box;
		}

		private static Button AddButton(Control parent, string text, int x, int y, int width, System.EventHandler onClick)
		{
			Button button = new Button { Text = text, Location = new Point(x, y), Width = width };
			button.Click += onClick;
			parent.Controls.Add(button);
			return button;
		}
	}
}
