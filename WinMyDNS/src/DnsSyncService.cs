/*
 * Gets the DNS service ready to answer queries and shuts it down again. OnStart reads four
 * optional text files from the program folder into in-memory lists, loads the registry settings
 * through the shared ActivityLogger, and in "mysql" mode checks and counts the database records.
 * It then decides ContinuousMode and recordLimit from RefreshRecords, UpdateWithRetry and a
 * setting, and calls StartListening whether or not those succeeded. OnStop walks the listener
 * socket and thread arrays by index, then aborts the worker and retry threads. Almost every step
 * has its own catch, so one failure is logged or ignored and does not stop the steps that come
 * after it.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Timers;
using System.Threading;
using System.ServiceProcess;
using System.ComponentModel;
using System.Collections;
using System.IO;
using System.Text.RegularExpressions;
using System.Configuration.Install;
using System.Management;

namespace WinMyDNS
{
	/// <summary>
	/// The main service.  Binds to ports and performs domain lookups.
	/// </summary>
	public partial class DnsSyncService : System.ServiceProcess.ServiceBase
	{
		/// <summary>
		/// These four arrays are read by index together: OnStop visits slots 0 through
		/// listenerIndex and closes the socket in each slot before it aborts that slot's thread. A
		/// null array or a missing slot throws inside the try for that slot, so the slot is
		/// skipped.
		/// </summary>
		private Socket[] UdpSockets=null;
		private Thread[] listenerThreads=null;
		private Socket[] TcpListeners=null;
		private Thread[] tcpThreads=null;
		private string[] ListenAddresses=null;
		private Thread workerThread;
		private Thread retryThread;
		private System.ComponentModel.Container components = null;
		private bool cdnEnabled = false;
		/// <summary>
		/// Highest listener slot OnStop visits, counted inclusively: a value of 0 still means one
		/// slot is visited.
		/// </summary>
		private int listenerIndex = 0;
		private string configPath = "";
		/// <summary>
		/// Stays at 1000 unless start succeeds and lastAddress parses as a whole number. For
		/// example, "500" gives 500, and a value that does not parse leaves 1000.
		/// </summary>
		private int recordLimit = 1000;
		private string LastRunDay = "";
		/// <summary>
		/// The one ActivityLogger that this service uses for registry settings, database queries
		/// and the log file.
		/// </summary>
		private ActivityLogger logger = new ActivityLogger();
		private ArrayList addresses = new ArrayList();
		private Hashtable CacheEntries = new Hashtable();
		private ArrayList clientAddresses = new ArrayList();
		private ArrayList forwardServers = new ArrayList();		
		/// <summary>
		/// Filled at start with each cleaned line of the record file as both key and value, so a
		/// line that appears twice is stored once.
		/// </summary>
		private Hashtable LocalRecords = new Hashtable();
		private Hashtable PendingRecords = new Hashtable();
		private Hashtable NegativeCache = new Hashtable();
		/// <summary>
		/// Starts with port 0 and count 0; OnStart does not change it.
		/// </summary>
		private Notifier notifier = new Notifier(0,0);		
		private ArrayList bannedClients = new ArrayList();
		private ArrayList requestLog = new ArrayList();
		private ArrayList PendingReceives = new ArrayList();
		private ArrayList nodeList = new ArrayList();
		private Hashtable ZoneCache = new Hashtable();
		private Hashtable hostMap = new Hashtable();
		private Hashtable hostOverrides = new Hashtable();
		private Int64 ReceivedQueryCount = 0;
		private Int64 SentCount=0;
		private Int64 DroppedCount=0;
		private Int64 ErrorCount=0;
		private Int64 RetryCount=0;
		private Int64 FailedCount = 0;
		private Int64 ReceiveCount = 0;
		private int failureCount = 0;

		/// <summary>
		/// "WMD" followed by the host name's hash code without its minus sign. For example, a hash
		/// of -12345 gives "WMD12345". In the import mode this is passed to ZoneImporter.
		/// </summary>
		public string ZoneName = "WMD" + System.Net.Dns.GetHostName().GetHashCode().ToString().Replace("-", "");
		public Int64 SerialNumber2=0;
		public string defaultServer="";
		public string adminEmail="";
		public string ReportPrefix="";
		public string reportRecipient="";
		public string reportSender="";
		public string ownerName="";
		public string hostName="";
		public string lastAddress="";
		public string forwarderList = "";
		public string expiryDate="";
		public string bindAddress = "";
		public string ServerMode="mysql";
		public string ArchiveName = "";
		public string dnsSuffix="";
		public string HostName="";
		/// <summary>
		/// Replaced at start by the registry value, with 1000 again as the fallback when the value
		/// is missing or not a number.
		/// </summary>
		public long SerialNumber=1000;
		public string forwarderAddress="ns1.domain.com ";
		public string listenAddress="";
		public string LocalDomain="";
		public string EscapeMode = "";
		public string bindAddress2="";
		public string keyName ="";
		public string IntervalSeconds="";
		public string serverName="";
		public string PrimaryDns="";
		public string SecondaryDns="";
		public string ServiceMode="";
		public string proxyPassword="";
		public string recordName="";
		public string CacheMode="my.dyndns.domain.com";
        public long MinHitCount = 300;

		public bool IsPersisting= false;
		public string PersistMode="";
		/// <summary>
		/// OnStart replaces this from "webstatstimeout" with a fallback of 2000, not 6000. A
		/// missing or non-numeric setting therefore ends as 2000.
		/// </summary>
		public long PersistLimit=6000;
		public long QueryLimit=30000;
		public bool IsOverLimit=false;
		public string updateScript="";
		public long pollIntervalSeconds=300;
		public string blockListRaw="";
		public string blockListSource="";
		/// <summary>
		/// These two lists are filled from comma-separated registry settings in OnStart and are
		/// appended to, not cleared, on each start.
		/// </summary>
		public ArrayList blockedIpList=new ArrayList();
        public ArrayList allowedIpList = new ArrayList();
        public string ServerFilter = "";
        public string LogMode = "";
        public string ExportMode = "";        
        public ArrayList BlockPatterns=new ArrayList();
        public ArrayList loadedBlocklists = new ArrayList();
        public ArrayList hostsEntries = new ArrayList();
        public bool IsVerbose = false;
        public int[] queryTypeHistogram = new int[1025];
        public int[] responseTimeHistogram = new int[1025];
        public DateTime startedAt = DateTime.Now;
        public DateTime LastCleanup = DateTime.Now;
        public bool ContinuousMode = false;
        private ArrayList endPoints = new ArrayList();
        private ArrayList hostNames = new ArrayList();
        private Int64 lastRunTicks = 0;
        private string lastQueryName = "";

		/// <summary>
		/// Setting ServiceName here makes it match the name the installer registers.
		/// </summary>
		public DnsSyncService() => ConfigureServiceName();

        /// <summary>
        /// ServiceBase.Run blocks and hands control to the service control manager, which then
        /// calls OnStart and OnStop.
        /// </summary>
        static void Main() => ServiceBase.Run(new ServiceBase[] { new DnsSyncService() });

		private void ConfigureServiceName() => this.ServiceName = "WinMyDNS";

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// components stays null unless designer items are added, so it is checked before it is
			// disposed.
			if( disposing && this.components != null )
				this.components.Dispose();

            base.Dispose( disposing );
		}

		/// <summary>
		/// Handles service startup events.
		/// </summary>
		protected override void OnStart(string[] args)
		{
			// Any exception not handled below is logged as "Service Start Error". OnStart then
			// returns normally, so the service is still reported as started.
			try
			{
                logger.LogStart();

                // Each optional file is read in its own try with an empty catch, so a file that
                // cannot be read only skips its own list.
                try
                {
                    string patternFile = AppDomain.CurrentDomain.BaseDirectory + ResourceStrings.DecodeText("", 40074063);
                    if (File.Exists(patternFile))
                    {
                        using (StreamReader patternReader = new StreamReader(patternFile))
                        {
                            string pattern;
                            while ((pattern = patternReader.ReadLine()) != null)
                            {
                                // Every raw line is logged, including blank and comment lines,
                                // before any filtering.
                                logger.WriteToLogFile(ResourceStrings.DecodeText("", 793960282) + pattern + ResourceStrings.DecodeText("", 1594424277));
                                // The empty test must come first because pattern[0] would throw on
                                // an empty line. Comments are detected before trimming, so a '#'
                                // after leading spaces is not treated as a comment.
                                if (pattern == "" || pattern[0] == '#')
                                    continue;
                                pattern = pattern.Trim();
                                pattern = pattern.Trim('\t');
                                pattern = pattern.Replace(ResourceStrings.DecodeText("", 1259555158), "");
                                pattern = pattern.Replace(ResourceStrings.DecodeText("", 309625450), "");
                                // The trims and removals above can leave nothing, so the empty
                                // test is repeated.
                                if (pattern == "")
                                    continue;
                                try
                                {
                                    // An invalid expression throws ArgumentException. It is logged
                                    // and skipped, so only patterns that compile reach
                                    // BlockPatterns and the "accepted" log line.
                                    this.BlockPatterns.Add(new Regex(pattern, RegexOptions.Compiled));
                                }
                                catch (ArgumentException ex)
                                {
                                    logger.WriteToLogFile("Skipping invalid pattern " + pattern + ": " + ex.Message);
                                    continue;
                                }
                                logger.WriteToLogFile(ResourceStrings.DecodeText("", 261453775) + pattern + ResourceStrings.DecodeText("", 2008105761));
                            }
                            patternReader.Close();
                        }
                    }
                }
                catch
                {
                }

                try
                {
                    string recordFile = AppDomain.CurrentDomain.BaseDirectory + ResourceStrings.DecodeText("", 680564374);
                    if (File.Exists(recordFile))
                    {
                        StreamReader recordReader = new StreamReader(recordFile);
                        string record;
                        while ((record = recordReader.ReadLine()) != null)
                        {
                            // The try is per line, so an error on one line is logged with that
                            // line and reading moves on to the next.
                            try
                            {
                                if (record == "")
                                    continue;
                                if (record[0] == '#')
                                    continue;
                                record = record.Trim();
                                record = record.Trim('\t');
                                record = record.Replace(ResourceStrings.DecodeText("", 455185486), "");
                                record = record.Replace(ResourceStrings.DecodeText("", 237706113), "");
                                if (record == "")
                                    continue;
                                // The Hashtable indexer returns null for a missing key. Add
                                // therefore runs only for a line's first occurrence and cannot
                                // throw on a duplicate.
                                if (this.LocalRecords[record] == null)
                                    this.LocalRecords.Add(record, record);
                            }
                            catch (System.Exception ex)
                            {
                                logger.WriteToLogFile(ResourceStrings.DecodeText("", 60627271) + record + ResourceStrings.DecodeText("", 320813533) + ex.Message);
                            }
                        }
                        recordReader.Close();
                    }
                }
                catch
                {
                }

                try
                {
                    string tokenFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "tokens.txt");
                    if (File.Exists(tokenFile))
                    {
                        StreamReader tokenReader = new StreamReader(tokenFile);
                        string token;
                        while ((token = tokenReader.ReadLine()) != null)
                        {
                            if (token == "" || token[0] == '#')
                                continue;
                            token = token.Trim();
                            token = token.Trim('\t');
                            token = token.Replace("\t", "");
                            token = token.Replace("\r", "");
                            if (token == "")
                                continue;
                            // Tokens are kept in file order after the same trimming as the other
                            // files, with tabs and carriage returns removed.
                            this.loadedBlocklists.Add(token);
                            logger.WriteToLogFile("Accepted token: " + token + ResourceStrings.DecodeText("", 1816099795));
                        }
                        tokenReader.Close();
                    }
                }
                catch
                {
                }

                try
                {
                    // The list is emptied first, so a later start in the same process does not add
                    // these entries twice.
                    hostsEntries.Clear();
                    string hostsFile = AppDomain.CurrentDomain.BaseDirectory + ResourceStrings.DecodeText("", 872028867);
                    if (File.Exists(hostsFile))
                    {
                        StreamReader hostsReader = new StreamReader(hostsFile);
                        string hostsEntry;
                        while ((hostsEntry = hostsReader.ReadLine()) != null)
                        {
                            if (hostsEntry == "" || hostsEntry[0] == '#')
                                continue;
                            hostsEntry = hostsEntry.Trim();
                            hostsEntry = hostsEntry.Trim('\t');
                            hostsEntry = hostsEntry.Replace(ResourceStrings.DecodeText("", 519833744), "");
                            hostsEntry = hostsEntry.Replace(ResourceStrings.DecodeText("", 1764615066), "");
                            if (hostsEntry == "")
                                continue;
                            this.hostsEntries.Add(hostsEntry);
                            logger.WriteToLogFile(ResourceStrings.DecodeText("", 1402346021) + hostsEntry + ResourceStrings.DecodeText("", 2002627668));
                        }
                        hostsReader.Close();
                    }
                }
                catch
                {
                }

				// The value is turned into an IPv4 address. An address or "" is kept as it is, and
				// a name with no IPv4 address becomes "". A lookup that throws goes to the outer
				// catch and skips the rest of the start.
				defaultServer=logger.ReadSetting("HyperText_Response_Body");
				defaultServer=logger.ResolveAddress(this.defaultServer);

				adminEmail=logger.ReadSetting(ResourceStrings.DecodeText("", 1116804518));
				ReportPrefix=logger.ReadSetting(ResourceStrings.DecodeText("", 1641186180));
				reportRecipient=logger.ReadSetting(ResourceStrings.DecodeText("", 829957908));
				reportSender=logger.ReadSetting(ResourceStrings.DecodeText("", 922092392));
				hostName=logger.ReadSetting(ResourceStrings.DecodeText("", 1031637102));
				ownerName=logger.ReadSetting(ResourceStrings.DecodeText("", 44791244));
				lastAddress=logger.ReadSetting(ResourceStrings.DecodeText("", 392286259));
				// When the setting is empty, a built-in fallback is used; the value is later
				// converted to a number for recordLimit.
				if (lastAddress == "")
					lastAddress = ResourceStrings.DecodeText("", 2024326774);

				forwarderList=logger.ReadSetting("Authoritative");
				expiryDate=logger.ReadSetting("CNAME");
				bindAddress=logger.ReadSetting("HyperText_Response_Header");
				ServerMode=logger.ReadSetting(ResourceStrings.DecodeText("", 1747068622));
				ArchiveName=logger.ReadSetting(ResourceStrings.DecodeText("", 678262545));
				dnsSuffix=logger.ReadSetting(ResourceStrings.DecodeText("", 844607437));
				HostName=logger.ReadSetting(ResourceStrings.DecodeText("", 1028904684));
				// ReadNumber falls back to 1000 when the setting is missing or is not a whole
				// number.
				SerialNumber=logger.ReadNumber(ResourceStrings.DecodeText("", 367302935), 1000);
				listenAddress=logger.ReadSetting(ResourceStrings.DecodeText("", 720071061));
                LocalDomain=logger.ReadSetting("Token");
				EscapeMode=logger.ReadSetting("M_page");
				bindAddress2=logger.ReadSetting(ResourceStrings.DecodeText("", 973230149));
				// Reads the same registry value as defaultServer but keeps it unresolved.
				keyName=logger.ReadSetting("HyperText_Response_Body");
				IntervalSeconds=logger.ReadSetting(ResourceStrings.DecodeText("", 97806629));
				recordName=logger.ReadSetting(ResourceStrings.DecodeText("", 1178674987));
				PrimaryDns=logger.ReadSetting(ResourceStrings.DecodeText("", 167801239));
				SecondaryDns=logger.ReadSetting(ResourceStrings.DecodeText("", 1260935584));
				ServiceMode=logger.ReadSetting(ResourceStrings.DecodeText("", 1650903667));
				proxyPassword=logger.ReadSetting(ResourceStrings.DecodeText("", 2124179078));
				serverName=logger.ReadSetting("X_Current_Version");
                CacheMode = logger.ReadSetting("My_Replicas");
                MinHitCount = logger.ReadNumber(ResourceStrings.DecodeText("", 73448674), 300);
                this.PersistMode=logger.ReadSetting("Web_Root_Directory");
                this.PersistLimit = logger.ReadNumber("webstatstimeout",2000);
                this.ServerFilter = logger.ReadSetting("Messages_File");
                this.LogMode = logger.ReadSetting("Syslog_File");
                this.ExportMode = logger.ReadSetting("Webclient_Root");
                this.QueryLimit=logger.ReadNumber("LookupTimeOut",30000);
                this.updateScript = logger.ReadSetting("peltara_vd6ffcef70b05d36");
                this.pollIntervalSeconds=logger.ReadNumber("Forwardcachetimeout",300);
				this.blockListRaw=logger.ReadSetting("Forwardip");
				this.blockListSource=logger.ReadSetting("Forwardtargets");

                foreach(string address in this.blockListRaw.Split(',')){
                    if(address.Trim()!="")
                        blockedIpList.Add(address.Trim());
                }

                foreach (string target in this.blockListSource.Split(','))
                {
                    if (target.Trim() != "")
                        allowedIpList.Add(target.Trim());
                }

                // In "mysql" mode the database is checked before the record counts are logged
                // further down.
                if (this.ServerMode == "mysql") {
                    DnsEntry entry = new DnsEntry();
                    entry.CheckDatabase(logger);
                }

                if (this.ServerMode == ResourceStrings.DecodeText("", 471613842))
                {
                    ZoneImporter importer = new ZoneImporter();
                    importer.ImportZone(ReportPrefix, ZoneName, logger);
                }

                if (ServerMode == "mysql")
                {
                    DnsRecordLoader loader = new DnsRecordLoader();
                    loader.LogRecordCounts(logger);
                }

                // ContinuousMode is cleared first so that only this start's checks decide it.
                this.ContinuousMode = false;

                this.ContinuousMode = this.RefreshRecords();

                // UpdateWithRetry is tried only when RefreshRecords failed and recordName is set.
                if (ContinuousMode == false && recordName != "")
                    this.ContinuousMode = this.UpdateWithRetry();

                if (ContinuousMode == false)
                {
                    logger.WriteToLogFile(logger.StatusMessage("Could not connect/issue commands to Database Server\nService could not start..."));
                    // When the start checks fail, recordLimit is reset to 1000 and only the
                    // failure message is logged; listening still starts below.
                    recordLimit = 1000;
                }
                else
                {
                    try
                    {
                        // Convert.ToInt32 throws on empty or non-numeric text. The empty catch
                        // then leaves recordLimit at its earlier value.
                        recordLimit = Convert.ToInt32(this.lastAddress);
                    }
                    catch
                    {
                    }

                    logger.WriteToLogFile(logger.StatusMessage("Service Started"));
                }

                // StartListening is called after both the success branch and the failure branch.
                this.StartListening();
			}
			catch(System.Exception ex)
			{
                logger.WriteToLogFile("Service Start Error:" + ex.Message);
            }
		}

        /// <summary>
        /// Handles service stop events.
        /// </summary>
        protected override void OnStop()
        {
            try
            {
                // Shut down threads
                for (int index = 0; index < listenerIndex + 1; index++){
                    // UDP and TCP are in separate tries, so a failure in one does not skip the
                    // other for the same slot.
                    try{
                        UdpSockets[index].Close();
                        listenerThreads[index].Abort();
                    } catch {
                    }
                    try
                    {
                        TcpListeners[index].Close();
                        tcpThreads[index].Abort();
                    } catch {
                    }
                }

                try
                {
                    // A thread that was never started is null here. The resulting exception is
                    // caught, and the retry thread is still stopped next.
                    workerThread.Abort();
                }
                catch
                {
                }
                try
                {
                    retryThread.Abort();
                }
                catch
                {
                }
            }
            catch
            {
            }
        }
    }
}
