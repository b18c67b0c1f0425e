using System.Collections.Generic;
using System.Threading;
using System.ComponentModel;

using Bravilio.ixreRio.Admin.Message;
using Bravilio.ixreRio.ESBCommon;
using System;
using System.Linq;

namespace Bravilio.ixreRio.ESB.AdminClient
{
    /// <summary>
    /// System monitoring client that listens for system health messages
    /// posted to the Admin Client exchange.
    /// </summary>
    public class ixreRioAdminClient : IMessageProcessor, INotifyPropertyChanged, IDisposable
    {
        private string parentID;
        private string clientExchange = "bravilio.vision.exchange";
        private string controllerExchange = "bravilio.vision.co.exchange";
        private string systemStatusRoute = "rc.status.out";
        private string statusRoute = "rc.adminclient.status.in";
        private string brokerAddress;
        private string brokerPort;
        private string username;
        private string password;
        private string encoding;
        private string clientRoute;
        private int heartbeatHours;
        private int heartbeatMinutes;
        private int heartbeatSeconds = 10;
        private ESBWorker controllerWorker;
        private ESBWorker loopbackWorker;
        private MessageUtility messageUtility;
        private Timer heartbeatTimer;
        private bool gotMessage;
        private object arReportLock = new object();
        private object rmReportLock = new object();
        private object srReportLock = new object();
        private object agentReportLock = new object();
        private Dictionary<string, ARReport> arReports =
            new Dictionary<string, ARReport>();
        private Dictionary<string, RMReport> rmReports =
            new Dictionary<string, RMReport>();
        private Dictionary<string, int> rmBoundAdapters =
            new Dictionary<string, int>();
        private Dictionary<string, int> rmReadyAdapters =
            new Dictionary<string, int>();
        private Dictionary<string, int> rmTotalAdapters =
            new Dictionary<string, int>();
        private Dictionary<string, SRReport> srReports =
            new Dictionary<string, SRReport>();
        private Dictionary<string, AgentReport> agentReports =
            new Dictionary<string, AgentReport>();
        private bool agentActive;
        private bool esbActive;
        private bool arActive;
        private bool rmActive;
        private bool srActive;
        private bool systemActive;
        private DateTime lastStatusTime;
        private string uptime;
        private TimeSpan timeout;
        private int bindCount;
        private int commandCount;
        private int statusCount;
        private int bound;
        private int ready;
        private int total;

        /// <summary>
        /// Indicates that the ixreRio Agent is communicating with the ESB
        /// </summary>
        public bool AgentActive
        {
            get
            {
                return this.agentActive;
            }
        }

        /// <summary>
        /// Indicates that the ixreRio ESB Controller is communicating with the ESB
        /// </summary>
        public bool ESBActive
        {
            get
            {
                return this.esbActive;
            }
        }

        /// <summary>
        /// Indicates that an Application Registry is communicating with the ESB
        /// </summary>
        public bool ARActive
        {
            get
            {
                return this.arActive;
            }
        }

        /// <summary>
        /// Indicates that a Resource Manager is communicating with the ESB
        /// </summary>
        public bool RMActive
        {
            get
            {
                return this.rmActive;
            }
        }

        /// <summary>
        /// Indicates that a Service Container is communicating with the ESB
        /// </summary>
        public bool SRActive
        {
            get
            {
                return this.srActive;
            }
        }

        /// <summary>
        /// Indicates that an Admin System is communicating with the ESB
        /// </summary>
        public bool SystemActive
        {
            get
            {
                return this.systemActive;
            }
        }

        /// <summary>
        /// Length of time in HH:MM:SS the Admin System been online
        /// </summary>
        public string Uptime
        {
            get
            {
                return this.uptime;
            }
        }

        /// <summary>
        /// List of Application Registry Ids
        /// </summary>
        public List<string> ApplicationRegistries
        {
            get
            {
                List<string> list;
                lock (this.arReportLock)
                {
                    // A copy of the keys is taken under the lock, so the caller can enumerate it
                    // while reports are being replaced.
                    list = new List<string>(this.arReports.Keys);
                }

                return list;
            }
        }

        /// <summary>
        /// Map of Application Registry Ids to their respective status
        /// </summary>
        public Dictionary<string, ARReport> ApplicationReports
        {
            get
            {
                Dictionary<string, ARReport> dict;
                lock (this.arReportLock)
                {
                    // A copy is taken under the lock, so the caller can enumerate it while reports
                    // are being replaced.
                    dict = new Dictionary<string, ARReport>(this.arReports);
                }

                return dict;
            }
        }

        /// <summary>
        /// List of Resource Manager Ids
        /// </summary>
        public List<string> ResourceManagers
        {
            get
            {
                List<string> list;
                lock (this.rmReportLock)
                {
                    list = new List<string>(this.rmReports.Keys);
                }

                return list;
            }
        }

        /// <summary>
        /// Dictionary of Resource Manager Ids to their respective status
        /// </summary>
        public Dictionary<string, RMReport> ResourceReports
        {
            get
            {
                Dictionary<string, RMReport> dict;
                lock (this.rmReportLock)
                {
                    dict = new Dictionary<string, RMReport>(this.rmReports);
                }

                return dict;
            }
        }

        /// <summary>
        /// The sum of the bind counts of all the ixreRio Resource Managers
        /// </summary>
        public int BindCount
        {
            get
            {
                lock (this.rmReportLock)
                {
                    return this.bindCount;
                }
            }
        }

        /// <summary>
        /// The sum of the command counts of all the ixreRio Resource Managers
        /// </summary>
        public int CommandCount
        {
            get
            {
                lock (this.rmReportLock)
                {
                    return this.commandCount;
                }
            }
        }

        /// <summary>
        /// The sum of the statuscounts of all the ixreRio Resource Managers
        /// </summary>
        public int StatusCount
        {
            get
            {
                lock (this.rmReportLock)
                {
                    return this.statusCount;
                }
            }
        }

        /// <summary>
        /// The sum of the bound adapters of all the ixreRio Resource Managers
        /// </summary>
        public int Bound
        {
            get
            {
                lock (this.rmReportLock)
                {
                    return this.bound;
                }
            }
        }

        /// <summary>
        /// The sum of the ready adapters of all the ixreRio Resource Managers
        /// </summary>
        public int Ready
        {
            get
            {
                lock (this.rmReportLock)
                {
                    return this.ready;
                }
            }
        }

        /// <summary>
        /// The sum of the total adapters of all the ixreRio Resource Managers
        /// </summary>
        public int Total
        {
            get
            {
                lock (this.rmReportLock)
                {
                    return this.total;
                }
            }
        }


        /// <summary>
        /// A map of Bound counts by adapter type
        /// </summary>
        public Dictionary<string, int> RMBoundAdapters
        {
            get
            {
                Dictionary<string, int> dict;
                lock (this.rmReportLock)
                {
                    dict = new Dictionary<string, int>(this.rmBoundAdapters);
                }

                return dict;
            }
        }

        /// <summary>
        /// A map of Ready counts by adapter type
        /// </summary>
        public Dictionary<string, int> RMReadyAdapters
        {
            get
            {
                Dictionary<string, int> dict;
                lock (this.rmReportLock)
                {
                    dict = new Dictionary<string, int>(this.rmReadyAdapters);
                }

                return dict;
            }
        }

        /// <summary>
        /// A map of Total counts by adapter type
        /// </summary>
        public Dictionary<string, int> RMTotalAdapters
        {
            get
            {
                Dictionary<string, int> dict;
                lock (this.rmReportLock)
                {
                    dict = new Dictionary<string, int>(this.rmTotalAdapters);
                }

                return dict;
            }
        }

        /// <summary>
        /// List of Service Registry Ids
        /// </summary>
        public List<string> ServiceRegistries
        {
            get
            {
                List<string> list;
                lock (this.srReportLock)
                {
                    list = new List<string>(this.srReports.Keys);
                }

                return list;
            }
        }

        /// <summary>
        /// Dictionary of Service Registry Ids to their respective status
        /// </summary>
        public Dictionary<string, SRReport> ServiceReports
        {
            get
            {
                Dictionary<string, SRReport> dict;
                lock (this.srReportLock)
                {
                    dict = new Dictionary<string, SRReport>(this.srReports);
                }

                return dict;
            }

        }

        /// <summary>
        /// List of ixreRio Agent Ids
        /// </summary>
        public List<string> Agents
        {
            get
            {
                List<string> list;
                lock (this.agentReportLock)
                {
                    list = new List<string>(this.agentReports.Keys);
                }

                return list;
            }
        }

        /// <summary>
        /// Dictionary of ixreRio Agent Ids to their respective status
        /// </summary>
        public Dictionary<string, AgentReport> AgentReports
        {
            get
            {
                Dictionary<string, AgentReport> dict;
                lock (this.agentReportLock)
                {
                    dict = new Dictionary<string, AgentReport>(this.agentReports);
                }

                return dict;
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="configuration">Name/Value pairs used to configure this Admin Client</param>
        public ixreRioAdminClient(Dictionary<string, string> configuration)
        {
            configure(configuration);
            // configure must run first, because the workers and the message utility use parentID,
            // the routes and the broker settings it fills in.
            this.messageUtility = new MessageUtility(this.parentID);
            // The controller worker listens on the system status route of the controller exchange.
            // The loopback worker listens on this client's own route.
            this.controllerWorker = new ESBWorker(this, this.parentID, this.controllerExchange, this.systemStatusRoute, this.brokerAddress, this.brokerPort, this.username, this.password, this.encoding, true);
            this.loopbackWorker = new ESBWorker(this, this.parentID, this.clientExchange, this.clientRoute, this.brokerAddress, this.brokerPort, this.username, this.password, this.encoding, false);
            this.gotMessage = false;
            this.esbActive = false;
            this.systemActive = false;
            this.arActive = false;
            this.rmActive = false;
            this.srActive = false;
            this.agentActive = false;
            this.uptime = "00:00:00";
            // These two adapter types are always present with 0. Callers can rely on their keys
            // before any report arrives, and after each report, because handleRMReportUpdate
            // reseeds them.
            this.rmBoundAdapters.Add("BRAVILIO_PLUS", 0);
            this.rmBoundAdapters.Add("HYSYS", 0);
            this.rmReadyAdapters.Add("BRAVILIO_PLUS", 0);
            this.rmReadyAdapters.Add("HYSYS", 0);
            this.rmTotalAdapters.Add("BRAVILIO_PLUS", 0);
            this.rmTotalAdapters.Add("HYSYS", 0);
        }

        /// <summary>
        /// Connects this client to the ESB to monitor the system
        /// </summary>
        public void initialize()
        {
            this.controllerWorker.startup();
            this.loopbackWorker.startup();
            // The first tick comes one full interval after start, and then repeats at the same
            // interval. The TimeSpan is built from the hours, minutes and seconds settings. For
            // example, 0, 1 and 30 give 90 seconds. A total of zero is not guarded against.
            TimeSpan ts = new TimeSpan(this.heartbeatHours, this.heartbeatMinutes, this.heartbeatSeconds);
            this.heartbeatTimer = new Timer(this.HeartbeatCallback, this, ts, ts);
            // One GREEN status goes out at once, so the controller and the loopback learn of this
            // client without waiting for the first tick.
            BravilioAdminMessage msg = this.messageUtility.createClientStatusMessage(HealthCode.GREEN, this.heartbeatHours, this.heartbeatMinutes, this.heartbeatSeconds);
            this.controllerWorker.publishMessage(msg, this.controllerExchange, this.statusRoute, null, null, null);
            // This is published through controllerWorker even though the destination is the client
            // exchange.
            this.controllerWorker.publishMessage(msg, this.clientExchange, this.clientRoute, null, null, null);
        }

        /// <summary>
        /// Disconnects this client from the ESB
        /// </summary>
        public void terminate()
        {
            // The timer is stopped first so no heartbeat is published while the workers are
            // shutting down. Disposing does not wait for a callback that is already running.
            if (this.heartbeatTimer != null)
            {
                this.heartbeatTimer.Dispose();
                this.heartbeatTimer = null;
            }

            // The RED status is sent only while the controller connection is up, so shutdown can
            // go ahead when the broker is unreachable.
            if (this.controllerWorker.IsRunning)
            {
                BravilioAdminMessage msg = this.messageUtility.createClientStatusMessage(HealthCode.RED, this.heartbeatHours, this.heartbeatMinutes, this.heartbeatSeconds);
                this.controllerWorker.publishMessage(msg, this.controllerExchange, this.statusRoute, null, null, null);
                this.controllerWorker.shutdown();
            }

            this.loopbackWorker.shutdown();
            this.gotMessage = false;
            this.esbActive = false;
            this.systemActive = false;
            this.arActive = false;
            this.rmActive = false;
            this.srActive = false;
            this.agentActive = false;
            this.uptime = "00:00:00";
        }

        /// <summary>
        /// Callback method that receives messages from the ESB
        /// </summary>
        /// <param name="message">An BravilioAdminMessage from an ixreRio APP</param>
        /// <param name="props">Associated ESB event properties</param>
        public void processMessage(BravilioAdminMessage message, IESBEventProperties props)
        {
            // Enum.Parse throws on a MessageType name this enum does not define. A message type
            // that parses but is neither status kind is ignored.
            MessageType msgType = (MessageType)Enum.Parse(typeof(MessageType), message.Metadata.MessageType);

            switch (msgType)
            {
                case MessageType.CLIENT_STATUS:
                    // The cast relies on the metadata type matching the concrete message class. A
                    // mismatch throws InvalidCastException.
                    this.handleClientStatus((ClientStatusMessage)message);
                    break;
                case MessageType.SYSTEM_STATUS:
                    this.handleSystemStatus((SystemStatusMessage)message);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Provides query capability to retrieve the current state of an ixreRio Application Registry
        /// </summary>
        /// <param name="registryId">The Id of the ixreRio AR - these Ids are available in the ApplicationRegistries property</param>
        public ARReport getApplicationReport(string registryId)
        {
            ARReport report;
            lock (this.arReportLock)
            {
                this.arReports.TryGetValue(registryId, out report);
            }

            return report;
        }

        /// <summary>
        /// Provides query capability to retrieve the current state of an ixreRio Resource Manager
        /// </summary>
        /// <param name="managerId">The Id of the ixreRio ResourceManager - these Ids are available in the ResourceManagers property</param>
        public RMReport getResourceReport(string managerId)
        {
            RMReport report;
            lock (this.rmReportLock)
            {
                this.rmReports.TryGetValue(managerId, out report);
            }

            return report;
        }

        /// <summary>
        /// Provides query capability to retrieve the current count of bound adapters across all ixreRio Resource Managers
        /// </summary>
        /// <param name="type">The type of adapter tor retrieve status for</param>
        public int getRMBoundAdapterCount(string type)
        {
            int count;
            lock (this.rmReportLock)
            {
                this.rmBoundAdapters.TryGetValue(type, out count);
            }

            return count;
        }

        /// <summary>
        /// Provides query capability to retrieve the current count of ready adapters across all ixreRio Resource Managers
        /// </summary>
        /// <param name="type">The type of adapter tor retrieve status for</param>
        public int getRMReadyAdapterCount(string type)
        {
            int count;
            lock (this.rmReportLock)
            {
                this.rmReadyAdapters.TryGetValue(type, out count);
            }

            return count;
        }

        /// <summary>
        /// Provides query capability to retrieve the current count of total adapters across all ixreRio Resource Managers
        /// </summary>
        /// <param name="type">The type of adapter tor retrieve status for</param>
        public int getRMTotalAdapterCount(string type)
        {
            int count;
            lock (this.rmReportLock)
            {
                this.rmTotalAdapters.TryGetValue(type, out count);
            }

            return count;
        }

        /// <summary>
        /// Provides query capability to retrieve the current count of bound adapters of a particular type for a single ixreRio Resource Manager
        /// </summary>
        /// <param name="managerId">The Id of the ixreRio ResourceManager - these Ids are available in the ResourceManagers property</param>
        /// <param name="type">The type of adapter tor retrieve status for</param>
        public int getRMBoundAdapterCount(string managerId, string type)
        {
            // This returns 0 both for an unknown manager and for a type that manager does not
            // report.
            int count = 0;
            lock (this.rmReportLock)
            {
                RMReport report;
                this.rmReports.TryGetValue(managerId, out report);
                if (report != null && report.RMResourceStatus != null)
                {
                    foreach (RMResourceStatus status in report.RMResourceStatus)
                    {
                        if (status.type == type)
                        {
                            count = status.bound;
                            break;
                        }
                    }
                }
            }

            return count;
        }

        /// <summary>
        /// Provides query capability to retrieve the current count of ready adapters of a particular type for a single ixreRio Resource Manager
        /// </summary>
        /// <param name="managerId">The Id of the ixreRio ResourceManager - these Ids are available in the ResourceManagers property</param>
        /// <param name="type">The type of adapter tor retrieve status for</param>
        public int getRMReadyAdapterCount(string managerId, string type)
        {
            int count = 0;
            lock (this.rmReportLock)
            {
                RMReport report;
                this.rmReports.TryGetValue(managerId, out report);
                if (report != null && report.RMResourceStatus != null)
                {
                    foreach (RMResourceStatus status in report.RMResourceStatus)
                    {
                        if (status.type == type)
                        {
                            count = status.ready;
                            break;
                        }
                    }
                }
            }

            return count;
        }

        /// <summary>
        /// Provides query capability to retrieve the current count of total adapters of a particular type for a single ixreRio Resource Manager
        /// </summary>
        /// <param name="managerId">The Id of the ixreRio ResourceManager - these Ids are available in the ResourceManagers property</param>
        /// <param name="type">The type of adapter tor retrieve status for</param>
        public int getRMTotalAdapterCount(string managerId, string type)
        {
            int count = 0;
            lock (this.rmReportLock)
            {
                RMReport report;
                this.rmReports.TryGetValue(managerId, out report);
                if (report != null && report.RMResourceStatus != null)
                {
                    foreach (RMResourceStatus status in report.RMResourceStatus)
                    {
                        if (status.type == type)
                        {
                            count = status.total;
                            break;
                        }
                    }
                }
            }

            return count;
        }

        /// <summary>
        /// Provides query capability to retrieve the current state of an ixreRio Service Registry
        /// </summary>
        /// <param name="registryId">The Id of the ixreRio SR - these Ids are available in the ServiceRegistries property</param>
        public SRReport getServiceReport(string registryId)
        {
            SRReport report;
            lock (this.srReportLock)
            {
                this.srReports.TryGetValue(registryId, out report);
            }

            return report;
        }

        /// <summary>
        /// Provides query capability to retrieve the current state of an ixreRio Agent
        /// </summary>
        /// <param name="agentId">The Id of the ixreRio Agent - these Ids are available in the Agents property</param>
        public AgentReport getAgentReport(string agentId)
        {
            AgentReport report;
            lock (this.agentReportLock)
            {
                this.agentReports.TryGetValue(agentId, out report);
            }

            return report;
        }

        /// <summary>
        /// Calls terminate to shutdown this monitor
        /// </summary>
        public void Dispose()
        {
            this.terminate();
        }

        #region INotifyPropertyChanged
        /// <summary>
        /// The event handler that clients wire up to receive ixreRio property change notifications
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Method that raises the event that ixreRio APP subscribers have wired in
        /// </summary>
        /// <param name="propName">Name of the property that changed</param>
        private void NotifyChange(string propName)
        {
            // The handler is called on whatever thread delivered the message or ran the timer.
            if (null != this.PropertyChanged)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }
        #endregion

        /// <summary>
        /// Method that configures this Admin Client from name/value pairs in a dictionary
        /// </summary>
        /// <param name="configuration">Name/Value pairs used to configure this Admin Client</param>
        private void configure(Dictionary<string, string> configuration)
        {
            // TryGetValue sets the field to null when the key is absent, so these fields end up
            // null rather than keeping an earlier value.
            configuration.TryGetValue(AdminClientConfigurationKeys.PARENT_ID, out this.parentID);

            configuration.TryGetValue(AdminClientConfigurationKeys.BROKER_ADDRESS, out this.brokerAddress);

            string config;
            configuration.TryGetValue(AdminClientConfigurationKeys.BROKER_PORT, out config);
            // Empty strings are treated as absent, so the default is kept.
            if (!string.IsNullOrEmpty(config))
            {
                this.brokerPort = config;
            }

            configuration.TryGetValue(AdminClientConfigurationKeys.CLIENT_EXCHANGE, out config);
            if (!string.IsNullOrEmpty(config))
            {
                this.clientExchange = config;
            }

            configuration.TryGetValue(AdminClientConfigurationKeys.CLIENT_ROUTE, out config);
            if (!string.IsNullOrEmpty(config))
            {
                this.clientRoute = config;
            }
            else
            {
                // With no parentID given, this route becomes ".loopback".
                this.clientRoute = this.parentID + ".loopback";
            }

            configuration.TryGetValue(AdminClientConfigurationKeys.CONTROLLER_EXCHANGE, out config);
            if (!string.IsNullOrEmpty(config))
            {
                this.controllerExchange = config;
            }

            configuration.TryGetValue(AdminClientConfigurationKeys.SYSTEM_STATUS_ROUTE, out config);
            if (!string.IsNullOrEmpty(config))
            {
                this.systemStatusRoute = config;
            }

            configuration.TryGetValue(AdminClientConfigurationKeys.STATUS_ROUTE, out config);
            if (!string.IsNullOrEmpty(config))
            {
                this.statusRoute = config;
            }

            configuration.TryGetValue(AdminClientConfigurationKeys.BROKER_USERNAME, out this.username);

            configuration.TryGetValue(AdminClientConfigurationKeys.BROKER_PASSWORD, out this.password);

            configuration.TryGetValue(AdminClientConfigurationKeys.BROKER_PASSWORD_ENCODING, out this.encoding);

            configuration.TryGetValue(AdminClientConfigurationKeys.HEARTBEAT_HOURS, out config);
            int hours;
            // An unparsable or missing value keeps the default, which is 0 hours, 0 minutes or 10
            // seconds. Negative numbers are accepted as given.
            if (!string.IsNullOrEmpty(config) && int.TryParse(config, out hours))
            {
                this.heartbeatHours = hours;
            }

            configuration.TryGetValue(AdminClientConfigurationKeys.HEARTBEAT_MINUTES, out config);
            int minutes;
            if (!string.IsNullOrEmpty(config) && int.TryParse(config, out minutes))
            {
                this.heartbeatMinutes = minutes;
            }

            configuration.TryGetValue(AdminClientConfigurationKeys.HEARTBEAT_SECONDS, out config);
            int seconds;
            if (!string.IsNullOrEmpty(config) && int.TryParse(config, out seconds))
            {
                this.heartbeatSeconds = seconds;
            }
        }

        /// <summary>
        /// Method that check if the Admin controller is active
        /// </summary>
        /// <param name="clientStatusMessage">client status message</param>
        private void handleClientStatus(ClientStatusMessage clientStatusMessage)
        {
            this.gotMessage = true;

            // The loopback delivers this client's own heartbeat back to it. Receiving it shows the
            // ESB round trip works, even with no controller present.
            if (!this.esbActive)
            {
                this.esbActive = true;
                this.NotifyChange("ESBActive");
            }
        }

        /// <summary>
        /// Method that is invoked when a system messages is published, updates 
        /// the system status and notifies any event listeners
        /// </summary>
        /// <param name="systemStatusMessage">system status message</param>
        private void handleSystemStatus(SystemStatusMessage systemStatusMessage)
        {
            this.gotMessage = true;
            Heartbeat heartbeat = systemStatusMessage.Heartbeat;
            TimeSpan intervalTs = new TimeSpan(heartbeat.hours, heartbeat.minutes, heartbeat.seconds);
            // The timeout is double the controller's own heartbeat interval, so one late or lost
            // status report does not mark the system inactive.
            this.timeout = intervalTs.Add(intervalTs);
            // DateTime.Now is local time. The timer's elapsed check subtracts DateTime.Now as
            // well, so the two stay consistent, but a clock change shifts the measured age.
            this.lastStatusTime = DateTime.Now;
            this.uptime = systemStatusMessage.uptime;

            // All four collections are rebuilt before any notification is raised. Subscribers
            // reacting to a change therefore see the whole new report.
            ARReport[] ars = this.handleARReportUpdate(systemStatusMessage);
            RMReport[] rms = this.handleRMReportUpdate(systemStatusMessage);
            SRReport[] srs = this.handleSRReportUpdate(systemStatusMessage);
            AgentReport[] agents = this.handleAgentReportUpdate(systemStatusMessage);

            this.handleNotifications(ars, rms, srs, agents);
        }

        /// <summary>
        /// Method that performs notification for remote status from this Admin Client
        /// </summary>
        /// <param name="ars">Array of Application Registry Reports</param>
        /// <param name="rms">Array of Resource Manager Reports</param>
        /// <param name="srs">Array of Service Registry Reports</param>
        /// <param name="agents">Array of Agent Reports</param>
        private void handleNotifications(ARReport[] ars, RMReport[] rms, SRReport[] srs, AgentReport[] agents)
        {
            // Each flag is raised only on an actual transition, so repeated reports with the same
            // membership do not produce repeated events.
            if (agents != null && 0 < agents.Length)
            {
                if (!this.agentActive)
                {
                    this.agentActive = true;
                    this.NotifyChange("AgentActive");
                }
            }

            if (agents == null || agents.Length == 0)
            {
                if (this.agentActive)
                {
                    this.agentActive = false;
                    this.NotifyChange("AgentActive");
                }
            }

            if (ars != null && 0 < ars.Length)
            {
                if (!this.arActive)
                {
                    this.arActive = true;
                    this.NotifyChange("ARActive");
                }
            }

            if (ars == null || ars.Length == 0)
            {
                if (this.arActive)
                {
                    this.arActive = false;
                    this.NotifyChange("ARActive");
                }
            }

            if (rms != null && 0 < rms.Length)
            {
                if (!this.rmActive)
                {
                    this.rmActive = true;
                    this.NotifyChange("RMActive");
                }
            }

            if (rms == null || rms.Length == 0)
            {
                if (this.rmActive)
                {
                    this.rmActive = false;
                    this.NotifyChange("RMActive");
                }
            }

            if (srs != null && 0 < srs.Length)
            {
                if (!this.srActive)
                {
                    this.srActive = true;
                    this.NotifyChange("SRActive");
                }
            }

            if (srs == null || srs.Length == 0)
            {
                if (this.srActive)
                {
                    this.srActive = false;
                    this.NotifyChange("SRActive");
                }
            }

            // A system status also proves the ESB path is alive, so ESBActive is set here as well
            // as by the client status loopback.
            if (!this.esbActive)
            {
                this.esbActive = true;
                this.NotifyChange("ESBActive");
            }

            if (!this.systemActive)
            {
                this.systemActive = true;
                this.NotifyChange("SystemActive");
            }

            // Uptime is announced on every system status, because its value changes with each
            // report even when nothing else does.
            this.NotifyChange("Uptime");
        }

        /// <summary>
        /// Method that updates status for Application Registries
        /// </summary>
        /// <param name="systemStatusMessage">system status message</param>
        private ARReport[] handleARReportUpdate(SystemStatusMessage systemStatusMessage)
        {
            // The array is returned as received, null or empty included. handleNotifications
            // treats both as "none active".
            ARReport[] reports = systemStatusMessage.ARReport;

            lock (this.arReportLock)
            {
                // Every system status replaces the whole set of registries, so a registry missing
                // from the latest report disappears at once rather than aging out.
                this.arReports.Clear();
                if (reports != null && 0 < reports.Length)
                {
                    foreach (ARReport report in reports)
                    {
                        string arid = report.ARID;
                        // Dictionary.Add throws if the same ARID appears twice in one report. The
                        // map has already been cleared, so it is left partly filled.
                        this.arReports.Add(arid, report);
                    }
                }
            }

            return reports;
        }

        /// <summary>
        /// Method that updates status for Resource Managers
        /// </summary>
        /// <param name="systemStatusMessage">system status message</param>
        private RMReport[] handleRMReportUpdate(SystemStatusMessage systemStatusMessage)
        {
            RMReport[] reports = systemStatusMessage.RMReport;

            lock (this.rmReportLock)
            {
                this.rmReports.Clear();
                // The per-type maps are rebuilt from zero on every report. This keeps
                // BRAVILIO_PLUS and HYSYS present with a count of 0 even when no Resource Manager
                // reports them, matching the constructor. A type first seen in a report is added
                // only while it has a nonzero count.
                this.rmBoundAdapters.Clear();
                this.rmBoundAdapters.Add("BRAVILIO_PLUS", 0);
                this.rmBoundAdapters.Add("HYSYS", 0);
                this.rmReadyAdapters.Clear();
                this.rmReadyAdapters.Add("BRAVILIO_PLUS", 0);
                this.rmReadyAdapters.Add("HYSYS", 0);
                this.rmTotalAdapters.Clear();
                this.rmTotalAdapters.Add("BRAVILIO_PLUS", 0);
                this.rmTotalAdapters.Add("HYSYS", 0);
                this.bindCount = 0;
                this.commandCount = 0;
                this.statusCount = 0;
                this.bound = 0;
                this.ready = 0;
                this.total = 0;
                if (reports != null && 0 < reports.Length)
                {
                    foreach (RMReport report in reports)
                    {
                        string rmId = report.RMID;
                        // Dictionary.Add throws on a duplicate RMID within one report. The maps
                        // have already been cleared, so the throw leaves this state partly filled
                        // and skips the remaining updates and the notifications.
                        this.rmReports.Add(rmId, report);

                        RMStatus status = report.RMStatus;
                        if (status != null)
                        {
                            // A report without an RMStatus adds nothing to the system-wide totals,
                            // but it is still listed and its resource statuses still count.
                            this.bindCount += status.bindcount;
                            this.commandCount += status.commandcount;
                            this.statusCount += status.statuscount;
                            this.bound += status.bound;
                            this.ready += status.ready;
                            this.total += status.total;
                        }

                        RMResourceStatus[] resourceStatuses = report.RMResourceStatus;
                        if (resourceStatuses != null)
                        {
                            foreach (RMResourceStatus resourceStatus in resourceStatuses)
                            {
                                string resourceType = resourceStatus.type;
                                int boundAdapters = resourceStatus.bound;
                                int readyAdapters = resourceStatus.ready;
                                int totalAdapters = resourceStatus.total;

                                // Zero counts are skipped, so a type reported only with zeros
                                // never gets a key. getRMBoundAdapterCount(type) still returns 0
                                // for it through TryGetValue's default.
                                if (boundAdapters != 0)
                                {
                                    int currentBound = 0;
                                    // The value is updated by remove and add rather than by the
                                    // indexer. The result is the same: the running sum across all
                                    // Resource Managers. For example, two managers each reporting
                                    // HYSYS bound 3 give HYSYS 6.
                                    if (this.rmBoundAdapters.ContainsKey(resourceType))
                                    {
                                        this.rmBoundAdapters.TryGetValue(resourceType, out currentBound);
                                        this.rmBoundAdapters.Remove(resourceType);
                                    }

                                    this.rmBoundAdapters.Add(resourceType, currentBound + boundAdapters);
                                }

                                if (readyAdapters != 0)
                                {
                                    int currentReady = 0;
                                    if (this.rmReadyAdapters.ContainsKey(resourceType))
                                    {
                                        this.rmReadyAdapters.TryGetValue(resourceType, out currentReady);
                                        this.rmReadyAdapters.Remove(resourceType);
                                    }

                                    this.rmReadyAdapters.Add(resourceType, currentReady + readyAdapters);
                                }

                                if (totalAdapters != 0)
                                {
                                    int currentTotal = 0;
                                    if (this.rmTotalAdapters.ContainsKey(resourceType))
                                    {
                                        this.rmTotalAdapters.TryGetValue(resourceType, out currentTotal);
                                        this.rmTotalAdapters.Remove(resourceType);
                                    }

                                    this.rmTotalAdapters.Add(resourceType, currentTotal + totalAdapters);
                                }
                            }
                        }
                    }
                }
            }

            return reports;
        }

        /// <summary>
        /// Method that updates status for Service Registries
        /// </summary>
        /// <param name="systemStatusMessage">system status message</param>
        private SRReport[] handleSRReportUpdate(SystemStatusMessage systemStatusMessage)
        {
            SRReport[] reports = systemStatusMessage.SRReport;

            lock (this.srReportLock)
            {
                this.srReports.Clear();
                if (reports != null && 0 < reports.Length)
                {
                    foreach (SRReport report in reports)
                    {
                        string srId = report.SRID;
                        this.srReports.Add(srId, report);
                    }
                }
            }

            return reports;
        }

        /// <summary>
        /// Method that updates status for Agents
        /// </summary>
        /// <param name="systemStatusMessage">system status message</param>
        private AgentReport[] handleAgentReportUpdate(SystemStatusMessage systemStatusMessage)
        {
            AgentReport[] reports = systemStatusMessage.AgentReport;

            lock (this.agentReportLock)
            {
                this.agentReports.Clear();
                if (reports != null && 0 < reports.Length)
                {
                    foreach (AgentReport report in reports)
                    {
                        string agentID = report.AgentID;
                        this.agentReports.Add(agentID, report);
                    }
                }
            }

            return reports;
        }

        /// <summary>
        /// Callback method called by timer to publish a configured hearbeat
        /// on both controller and client exchange
        /// </summary>
        /// <param name="state">not used</param>
        private void HeartbeatCallback(object state)
        {
            // gotMessage is set by any client or system status received since the previous tick.
            // If nothing arrived during a whole interval, every flag is cleared and every change
            // is raised, even for flags that were already false. Here, unlike handleNotifications,
            // no old value is compared.
            if (!this.gotMessage)
            {
                this.agentActive = false;
                this.NotifyChange("AgentActive");

                this.arActive = false;
                this.NotifyChange("ARActive");

                this.rmActive = false;
                this.NotifyChange("RMActive");

                this.srActive = false;
                this.NotifyChange("SRActive");

                this.systemActive = false;
                this.NotifyChange("SystemActive");

                this.uptime = "00:00:00";
                this.NotifyChange("Uptime");

                this.esbActive = false;
                this.NotifyChange("ESBActive");
            }

            // The flag is reset before this tick's heartbeat is published, so any reply to it
            // counts toward the next tick and not this one.
            this.gotMessage = false;

            BravilioAdminMessage msg = this.messageUtility.createClientStatusMessage(HealthCode.GREEN, this.heartbeatHours, this.heartbeatMinutes, this.heartbeatSeconds);
            this.controllerWorker.publishMessage(msg, this.controllerExchange, this.statusRoute, null, null, null);
            this.controllerWorker.publishMessage(msg, this.clientExchange, this.clientRoute, null, null, null);

            TimeSpan ts = DateTime.Now.Subtract(this.lastStatusTime);
            // The staleness check runs only while systemActive is true, so the status flags go
            // false at most once per outage. timeout is twice the interval the controller last
            // announced. For example, a 0:0:10 heartbeat gives a 20 second timeout. If no system
            // status has ever arrived, lastStatusTime and timeout keep their defaults, and
            // systemActive stays false, so the check never fires.
            if (ts > this.timeout && this.systemActive)
            {
                this.agentActive = false;
                this.NotifyChange("AgentActive");

                this.arActive = false;
                this.NotifyChange("ARActive");

                this.rmActive = false;
                this.NotifyChange("RMActive");

                this.srActive = false;
                this.NotifyChange("SRActive");

                this.systemActive = false;
                this.NotifyChange("SystemActive");

                this.uptime = "00:00:00";
                this.NotifyChange("Uptime");
            }
        }
    }
}
