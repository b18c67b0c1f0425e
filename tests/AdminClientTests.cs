/*
 * Runs a real ixreRioAdminClient against a RabbitMQ broker on localhost, with the test class
 * playing the Admin Controller. It consumes the client's status route and publishes system
 * statuses on the controller exchange. Each test instance builds names suffixed with a fresh GUID,
 * so tests never share exchanges or queues. A test calls start, publishes encoded
 * SystemStatusMessages, then polls the client with waitFor. Dispose needs start to have run, since
 * it disposes the client.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using Bravilio.ixreRio.Admin.Message;
using Bravilio.ixreRio.ESBCommon;
using Xunit;

namespace Bravilio.ixreRio.ESB.AdminClient.Tests
{
    /// <summary>
    /// Drives a real ixreRioAdminClient through the local RabbitMQ broker, playing the Admin Controller
    /// with exchanges and routes of each test's own
    /// </summary>
    public class AdminClientTests : Bravilio.ixreRio.ESBCommon.IMessageProcessor, IDisposable
    {
        private MessageUtility messageUtility = new MessageUtility("controller");
        private ConcurrentQueue<ClientStatusMessage> clientStatuses = new ConcurrentQueue<ClientStatusMessage>();
        private ConcurrentQueue<string> changes = new ConcurrentQueue<string>();
        private Dictionary<string, string> configuration;
        private ESBConnectionHandler controller;
        private ixreRioAdminClient client;

        public AdminClientTests()
        {
            // Format "N" gives 32 hex digits without dashes, so the suffix stays one token in
            // exchange and route names.
            string id = Guid.NewGuid().ToString("N");
            this.configuration = new Dictionary<string, string>
            {
                { AdminClientConfigurationKeys.PARENT_ID, "admin." + id },
                { AdminClientConfigurationKeys.BROKER_ADDRESS, "localhost" },
                { AdminClientConfigurationKeys.CLIENT_EXCHANGE, "client.exchange." + id },
                { AdminClientConfigurationKeys.CONTROLLER_EXCHANGE, "controller.exchange." + id },
                { AdminClientConfigurationKeys.SYSTEM_STATUS_ROUTE, "status.out." + id },
                { AdminClientConfigurationKeys.STATUS_ROUTE, "status.in." + id },
            };
            // The handler binds its queue to the exchange using the queue name as routing key.
            // Naming the queue after STATUS_ROUTE therefore receives whatever the client publishes
            // to the controller exchange on that route. With QUEUE_AUTO_DELETE absent, the queue
            // is auto-deleted.
            Dictionary<string, string> parameters = new Dictionary<string, string>
            {
                { "BROKER_ADDRESS", "localhost" },
                { "EXCHANGE", this.configuration[AdminClientConfigurationKeys.CONTROLLER_EXCHANGE] },
                { "QUEUE", this.configuration[AdminClientConfigurationKeys.STATUS_ROUTE] },
            };
            this.controller = new ESBConnectionHandler(this, parameters);
            this.controller.initialize();
        }

        /// <summary>
        /// The controller's status route: keeps each client status
        /// </summary>
        void Bravilio.ixreRio.ESBCommon.IMessageProcessor.processMessage(ESBDeliveryEventArgs ea)
        {
            // Assumes only client statuses arrive on this queue. Any other message class would
            // fail the cast inside the consumer callback.
            this.clientStatuses.Enqueue((ClientStatusMessage)this.messageUtility.decode(Encoding.UTF8.GetString(ea.Body)));
        }

        public void Dispose()
        {
            this.client.Dispose();
            this.controller.terminate();
        }

        [Fact]
        public void InitializeSeesItsLoopbackHeartbeatAndReportsGreen()
        {
            // The test expects this value back in the Heartbeat.seconds of the client's GREEN
            // status.
            this.configuration[AdminClientConfigurationKeys.HEARTBEAT_SECONDS] = "30";
            this.start();

            this.waitFor(() => this.client.ESBActive);
            Assert.Contains("ESBActive", this.changes);
            this.waitFor(() => !this.clientStatuses.IsEmpty);
            ClientStatusMessage status = this.clientStatuses.First();
            Assert.Equal("CLIENT_STATUS", status.Metadata.MessageType);
            Assert.Equal(HealthCode.GREEN, status.HealthCode);
            Assert.Equal(30, status.Heartbeat.seconds);
        }

        /// <summary>
        /// Two resource managers are reported so the client's sums can be checked: BindCount
        /// 1+10=11, up to Total 6+60=66. HYSYS adds across managers to bound 3+4=7, ready 2+4=6 and
        /// total 5+8=13.
        /// </summary>
        [Fact]
        public void SystemStatusIsKeptAndTotalled()
        {
            this.start();
            SystemStatusMessage message = this.systemStatus("01:02:03", 60);
            message.ARReport = new ARReport[] { new ARReport { ARID = "ar1" }, new ARReport { ARID = "ar2" } };
            message.RMReport = new RMReport[]
            {
                new RMReport
                {
                    RMID = "rm1",
                    RMStatus = new RMStatus { bindcount = 1, commandcount = 2, statuscount = 3, bound = 4, ready = 5, total = 6 },
                    RMResourceStatus = new RMResourceStatus[]
                    {
                        new RMResourceStatus { type = "HYSYS", bound = 3, ready = 2, total = 5 },
                        new RMResourceStatus { type = "OPC", bound = 1, ready = 0, total = 1 },
                    },
                },
                new RMReport
                {
                    RMID = "rm2",
                    RMStatus = new RMStatus { bindcount = 10, commandcount = 20, statuscount = 30, bound = 40, ready = 50, total = 60 },
                    RMResourceStatus = new RMResourceStatus[] { new RMResourceStatus { type = "HYSYS", bound = 4, ready = 4, total = 8 } },
                },
            };
            message.SRReport = new SRReport[] { new SRReport { SRID = "sr1" } };
            message.AgentReport = new AgentReport[] { new AgentReport { AgentID = "agent1" } };
            this.publish(message);

            this.waitFor(() => this.client.Uptime == "01:02:03");
            Assert.True(this.client.AgentActive && this.client.ARActive && this.client.RMActive && this.client.SRActive && this.client.SystemActive);
            Assert.Equal(new[] { "ar1", "ar2" }, this.client.ApplicationRegistries);
            Assert.Equal(new[] { "rm1", "rm2" }, this.client.ResourceManagers);
            Assert.Equal(new[] { "sr1" }, this.client.ServiceRegistries);
            Assert.Equal(new[] { "agent1" }, this.client.Agents);
            Assert.Equal("ar2", this.client.getApplicationReport("ar2").ARID);
            Assert.Equal("rm2", this.client.getResourceReport("rm2").RMID);
            Assert.Equal("sr1", this.client.getServiceReport("sr1").SRID);
            Assert.Equal("agent1", this.client.getAgentReport("agent1").AgentID);
            Assert.Equal(new[] { 11, 22, 33, 44, 55, 66 }, new[] { this.client.BindCount, this.client.CommandCount, this.client.StatusCount, this.client.Bound, this.client.Ready, this.client.Total });
            Assert.Equal(new[] { 7, 6, 13 }, new[] { this.client.getRMBoundAdapterCount("HYSYS"), this.client.getRMReadyAdapterCount("HYSYS"), this.client.getRMTotalAdapterCount("HYSYS") });
            Assert.Equal(new[] { 1, 0, 1 }, new[] { this.client.getRMBoundAdapterCount("OPC"), this.client.getRMReadyAdapterCount("OPC"), this.client.getRMTotalAdapterCount("OPC") });
            // OPC's ready count of 0 leaves no OPC key in RMReadyAdapters, yet
            // getRMReadyAdapterCount("OPC") still returns 0.
            Assert.False(this.client.RMReadyAdapters.ContainsKey("OPC"));
            // The two-argument overloads read only rm2's own entry, so HYSYS gives 4, 4, 8 rather
            // than the sums. A type rm2 never reported gives 0.
            Assert.Equal(new[] { 4, 4, 8 }, new[] { this.client.getRMBoundAdapterCount("rm2", "HYSYS"), this.client.getRMReadyAdapterCount("rm2", "HYSYS"), this.client.getRMTotalAdapterCount("rm2", "HYSYS") });
            Assert.Equal(0, this.client.getRMBoundAdapterCount("rm2", "OPC"));

            // These dictionaries are captured before the empty status arrives. The later checks
            // expect them to keep their old contents, so the client must install new dictionaries
            // rather than clear these.
            Dictionary<string, ARReport> arReports = this.client.ApplicationReports;
            Dictionary<string, RMReport> rmReports = this.client.ResourceReports;
            Dictionary<string, SRReport> srReports = this.client.ServiceReports;
            Dictionary<string, AgentReport> agentReports = this.client.AgentReports;
            Dictionary<string, int>[] adapters = { this.client.RMBoundAdapters, this.client.RMReadyAdapters, this.client.RMTotalAdapters };
            SystemStatusMessage empty = this.systemStatus("01:02:13", 60);
            empty.ARReport = new ARReport[0];
            empty.RMReport = new RMReport[0];
            empty.SRReport = new SRReport[0];
            empty.AgentReport = new AgentReport[0];
            this.publish(empty);
            this.waitFor(() => this.client.Uptime == "01:02:13");
            Assert.Empty(this.client.ApplicationRegistries);
            Assert.Empty(this.client.ResourceManagers);
            Assert.Empty(this.client.ServiceRegistries);
            Assert.Empty(this.client.Agents);
            // Empty report arrays switch off the component flags. SystemActive stays true because
            // a status still arrived.
            Assert.False(this.client.AgentActive || this.client.ARActive || this.client.RMActive || this.client.SRActive);
            Assert.True(this.client.SystemActive);
            Assert.Equal(new[] { 2, 2, 1, 1 }, new[] { arReports.Count, rmReports.Count, srReports.Count, agentReports.Count });
            Assert.Equal(new[] { 7, 6, 13 }, adapters.Select(counts => counts["HYSYS"]));
            // Both types are expected as keys with zero counts, BRAVILIO_PLUS included, though no
            // report named it. Otherwise the indexer would throw KeyNotFoundException.
            foreach (string type in new[] { "BRAVILIO_PLUS", "HYSYS" })
            {
                Assert.Equal(new[] { 0, 0, 0 }, new[] { this.client.RMBoundAdapters[type], this.client.RMReadyAdapters[type], this.client.RMTotalAdapters[type] });
            }
        }

        [Fact]
        public void SystemGoesInactiveWhenStatusesStop()
        {
            // A one-second heartbeat lets the missing statuses be noticed within waitFor's
            // 15-second limit.
            this.configuration[AdminClientConfigurationKeys.HEARTBEAT_SECONDS] = "1";
            this.start();
            this.publish(this.systemStatus("05:00:00", 1));
            this.waitFor(() => this.client.SystemActive);

            // Once statuses stop, the client is expected to drop SystemActive and reset Uptime to
            // "00:00:00", while ESBActive stays true.
            this.waitFor(() => !this.client.SystemActive && this.client.Uptime == "00:00:00");
            Assert.True(this.client.ESBActive);
        }

        [Fact]
        public void TerminateReportsRedAndClearsFlags()
        {
            this.start();
            this.publish(this.systemStatus("02:00:00", 60));
            this.waitFor(() => this.client.SystemActive && this.client.ESBActive);

            // terminate is expected to publish a RED client status and clear the flags. The later
            // Dispose, and the class's own Dispose, must then not throw.
            this.client.terminate();
            this.waitFor(() => this.clientStatuses.Any(status => status.HealthCode == HealthCode.RED));
            Assert.False(this.client.ESBActive || this.client.SystemActive);
            Assert.Equal("00:00:00", this.client.Uptime);
            Assert.Null(Record.Exception(() => this.client.Dispose()));
        }

        [Fact]
        public void UnreadableDeliveriesAreDropped()
        {
            this.start();
            List<string> uptimes = new List<string>();
            // Attached after start, so only Uptime changes caused by the publishes below are
            // recorded.
            this.client.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == "Uptime")
                {
                    uptimes.Add(this.client.Uptime);
                }
            };
            string route = this.configuration[AdminClientConfigurationKeys.SYSTEM_STATUS_ROUTE];
            // Raw text that is not XML is sent to the status route, followed by a well-formed
            // message of an unknown type. The valid status goes out last on the same queue. Once
            // its uptime shows, the two earlier deliveries have been consumed, and the single
            // recorded uptime shows they changed nothing.
            this.controller.publish(this.configuration[AdminClientConfigurationKeys.CONTROLLER_EXCHANGE], route, null, null, null, Encoding.UTF8.GetBytes("not a message"));
            SystemStatusMessage unknown = this.systemStatus("09:09:09", 60);
            unknown.Metadata.MessageType = "UNKNOWN_STATUS";
            this.publish(unknown);
            this.publish(this.systemStatus("03:00:00", 60));

            this.waitFor(() => this.client.Uptime == "03:00:00");
            Assert.Equal(new[] { "03:00:00" }, uptimes);
        }

        private void start()
        {
            this.client = new ixreRioAdminClient(this.configuration);
            this.client.PropertyChanged += (sender, e) => this.changes.Enqueue(e.PropertyName);
            this.client.initialize();
        }

        /// <summary>
        /// Metadata carries only the type name and leaves SenderID unset. Only the seconds part of
        /// the heartbeat is filled.
        /// </summary>
        private SystemStatusMessage systemStatus(string uptime, int heartbeatSeconds)
        {
            return new SystemStatusMessage
            {
                Metadata = new Metadata { MessageType = "SYSTEM_STATUS" },
                Heartbeat = new Heartbeat { seconds = heartbeatSeconds },
                uptime = uptime,
            };
        }

        private void publish(SystemStatusMessage message)
        {
            this.controller.publish(this.configuration[AdminClientConfigurationKeys.CONTROLLER_EXCHANGE], this.configuration[AdminClientConfigurationKeys.SYSTEM_STATUS_ROUTE], null, null, null, this.messageUtility.encodeBytes(message));
        }

        /// <summary>
        /// Polls every 20 ms for up to 15 seconds, then asserts the condition once more. A timeout
        /// therefore fails the test, while a condition that turns true at the deadline still
        /// passes.
        /// </summary>
        private void waitFor(Func<bool> condition)
        {
            DateTime deadline = DateTime.Now.AddSeconds(15);
            while (!condition() && DateTime.Now < deadline)
            {
                Thread.Sleep(20);
            }

            Assert.True(condition());
        }
    }
}
