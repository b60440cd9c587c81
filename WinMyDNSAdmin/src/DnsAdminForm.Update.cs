/*
 * Switches the form between three control layouts by mode index and runs an update exchange.
 * RunUpdate resolves the update host and sends a newline-separated key=value query with the stored
 * user and password over TCP. It then parses tab-separated name/value lines from the reply. When
 * the primary field matches the expected marker, it passes the collected entries to UpdateRecord,
 * which works through a DnsUpdater. A background record-check thread can also be started or
 * stopped, tracked through checkRunning and checkThread.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics;
using System.ServiceProcess;
using System.Net;
using System.Net.Sockets; 
using System.Text;

namespace WinMyDNSAdmin {
    //this form is used to query and update the dns entries
    //
    public partial class DnsAdminForm : System.Windows.Forms.Form 
    { 
        /// <summary>
        /// Mode 0 shows the host fields and mode 1 the mode fields. Any other index, including -1
        /// when nothing is selected, shows the host-name entry and Save button and hides the
        /// status, result and credential controls. Every branch sets every control, so the layout
        /// depends only on the current index and not on the previous one.
        /// </summary>
        private void ApplyModeLayout() { 
            switch (ModeComboBox.SelectedIndex) {
                case 0:
                    ModeLabel.Visible = false;
                    ModeTextBox.Visible = false;
                    HostLabel.Visible = true;
                    HostTextBox.Visible = true;
                    NoteLabel.Visible = false;
                    HostNameTextBox.Visible = false;
                    SaveButton.Visible = false;
                    StatusLabel.Visible = true;
                    DomainLabel.Visible = true;
                    ResultLabel.Visible = true;
                    StatusValueLabel.Visible = true;
                    IpAddressValueLabel.Visible = true;
                    IpAddressLabel.Visible = true;
                    DomainTextBox.Visible = true;
                    PasswordBox.Visible = true;
                    PasswordTextBox.Visible = true;
                    ExpireBox.Visible = true;
                    break;
                case 1:
                    ModeLabel.Visible = true;
                    ModeTextBox.Visible = true;
                    HostLabel.Visible = false;
                    HostTextBox.Visible = false;
                    NoteLabel.Visible = false;
                    HostNameTextBox.Visible = false;
                    SaveButton.Visible = false;
                    StatusLabel.Visible = true;
                    DomainLabel.Visible = true;
                    ResultLabel.Visible = true;
                    StatusValueLabel.Visible = true;
                    IpAddressValueLabel.Visible = true;
                    IpAddressLabel.Visible = true;
                    DomainTextBox.Visible = true;
                    PasswordBox.Visible = true;
                    PasswordTextBox.Visible = true;
                    ExpireBox.Visible = true;
                    break;
                default:
                    ModeLabel.Visible = false;
                    ModeTextBox.Visible = false;
                    HostLabel.Visible = false;
                    HostTextBox.Visible = false;
                    NoteLabel.Visible = true;
                    HostNameTextBox.Visible = true;
                    SaveButton.Visible = true;
                    StatusLabel.Visible = false;
                    DomainLabel.Visible = false;
                    ResultLabel.Visible = false;
                    StatusValueLabel.Visible = false;
                    IpAddressValueLabel.Visible = false;
                    IpAddressLabel.Visible = false;
                    DomainTextBox.Visible = false;
                    PasswordBox.Visible = false;
                    PasswordTextBox.Visible = false;
                    ExpireBox.Visible = false;
                    break;
            }
        }

        /// <summary>
        /// Opens the help target through the shell's default handler.
        /// </summary>
        private void OpenHelpLink(object sender, LinkLabelLinkClickedEventArgs e) {
            Process.Start("http://m.cylenix.net/Bulletin");
        }
        
        /// <summary>
        /// RunUpdate reports its outcome through message boxes and always returns an empty string,
        /// so the result is ignored here.
        /// </summary>
        private void OnUpdateClick(object sender, System.EventArgs e) { 
            RunUpdate(); 
        }
 
        /////////// 
        // this is the 'real' update routine, that asks the update service for the entries and posts them back
        //
        public string RunUpdate() {
            // host falls back to loopback when the lookup returns no addresses. If the lookup
            // throws, the catch below reports the exception.
            try {
                string host = "127.0.0.1";
                string dotted_decimal = "([ 0-9]{1,3})(\\.[ 0-9]{1,3})(\\.[ 0-9]{1,3})(\\.[ 0-9]{1,3})";
                string request = "";
                string output = "";

                IPAddress[] addresses = Dns.GetHostByName("update.example").AddressList;
                if (addresses.Length > 0) {
                    host = addresses[0].ToString();
                }
                // The request consists of plain ASCII key=value lines, each ending in "\n", in the
                // order HOSTNAME, ACTION, USER, PASS.
                request = request + "HOSTNAME=" + HostNameTextBox.Text.Trim() + "\n";
                request = request + "ACTION=QUERY\n";
                request = request + "USER=" + settings.UpdateUser() + "\n";
                request = request + "PASS=" + settings.UpdatePassword() + "\n";

                IPEndPoint endPoint = new IPEndPoint(IPAddress.Parse(host), Convert.ToInt32(dotted_decimal));
                // Disposing the socket at the end of the block closes the connection.
                using (Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp)) {
                    socket.Connect(endPoint);
                    byte[] sendBytes = Encoding.ASCII.GetBytes(request);
                    socket.Send(sendBytes, sendBytes.Length, SocketFlags.None);
                    socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendTimeout, 10000);
                    // Timeouts are in milliseconds, so 1000000 lets the Receive below wait about
                    // 16.7 minutes before throwing.
                    socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveTimeout, 1000000);
                    // output keeps only what this single Receive returns, at most 1560 bytes.
                    byte[] receiveBytes = new byte[1560];
                    int received = socket.Receive(receiveBytes, receiveBytes.Length, SocketFlags.None);
                    output = Encoding.ASCII.GetString(receiveBytes, 0, received);
                }

                string primary = "";
                string alternate = "";
                string backup = "";
                string entries = "";

                // CRLF is turned into LF before splitting, so lines come out the same with either
                // line ending.
                string[] content = output.Replace("\r\n", "\n").Split('\n');
                foreach (string s in content)
                {
                    // Only lines containing a tab are read. The name is the text before the first
                    // tab and the value the text between the first and second tab, so
                    // "PRIMARYDNS\tX\tY" gives value "X".
                    if (s.IndexOf('\t') >= 0)
                    {
                        string name = s.Split('\t')[0];
                        string value = s.Split('\t')[1];
                        if (name == "PRIMARYDNS") primary = value;
                        if (name == "ALTERNATEDNS") alternate = value;
                        if (name == "BACKUPDNS") backup = value;

                        // Every field except IPADDRESSLIST, including the three DNS fields, is
                        // appended as "name:value:". Lines A→1 and B→2 produce "A:1:B:2:", and the
                        // ";" below then makes "A:1:B:2:;".
                        if (name != "IPADDRESSLIST") {
                            string[] vals = new string[5] {
                                    entries,
                                    name, ":", value, ":"
                                };
                            entries = string.Concat(vals);
                        }
                    }
                }
                entries += ";";
                // The update proceeds only when PRIMARYDNS equals "CHANNEL_B". A missing field
                // leaves primary as "" and fails here, and the alternate value is appended to the
                // error text.
                if (primary != "CHANNEL_B") {
                    MessageBox.Show("Error retrieving MyDNS entry." + alternate);
                    return "";
                } 
                // The BACKUPDNS value is passed as the host name, and the whole entries string as
                // the second argument.
                if (!UpdateRecord(backup, entries)) {
                    MessageBox.Show("Error updating MyDNS entry.");
                    return "";
                }
                // The raw reply is kept through settings only after UpdateRecord has succeeded.
                settings.KeepReply(output);
                MessageBox.Show("MyDNS.com updated successfully");
            } catch (Exception e) {
                // The exception text is shown to the user, while the log receives only a generic
                // line.
                MessageBox.Show(e.Message);
                settings.WriteToLogFile("problem with update");
            }
            return "";
        }
        //this routine accepts the entry list as parms (as one string), and the host name, and
        // posts the update.
        // 
        //
        private bool UpdateRecord(string hostname, string primary) {
            // Returns true only when both DnsUpdater calls return true. hr receives the entries
            // and username by ref. The second call is given the fixed path, that username and the
            // host. A false from hr is logged, but a false from the second call is not. Any
            // exception is logged and turned into false.
            try {
                DnsUpdater w = new DnsUpdater();
                string username = "";
                string oem = "";
                string host = hostname;
                oem = "update/index.phtml";
                if (w.hr(primary, ref username)) {
                    if (w.a102739af238d433(oem, username, host)) {
                        return true;
                    } else {
                        return false;
                    }
                } else {
                    settings.WriteToLogFile("bad username/password");
                }
                return false;
            } catch (Exception ex) {
                settings.WriteToLogFile(ex.Message);
                return false;
            }
        }
        private void OnFormShown2(object sender, System.EventArgs e) {
        } 

        private void OnToggleClick(object sender, System.EventArgs e) {
            // Base-16 parsing accepts the "0x" prefix, so the box shows 32767.
            string intv = "0x7fff"; 
            MessageBox.Show(Convert.ToInt32(intv,16).ToString());
            // checkRunning records whether a check thread was started, and each click flips
            // between stopping and starting.
            if (checkRunning == true) {
                try {
                    // Any exception from Abort is swallowed, so the button text and flag are reset
                    // regardless.
                    checkThread.Abort();
                } catch {
                } 
                ToggleButton.Text = "Start";
                checkRunning = false;
            } else {
                // A fresh Thread is created on every start, because a Thread object cannot be
                // started a second time.
                checkThread = new System.Threading.Thread(new System.Threading.ThreadStart(RunRecordCheck));
                checkThread.Start(); 
                ToggleButton.Text = "Stop";
                checkRunning = true; 
            }
        }
    }
}
