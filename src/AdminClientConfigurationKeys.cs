using System.Text;

namespace Bravilio.ixreRio.ESB.AdminClient
{
    /// <summary>
    /// Defines the configuration keys that the Admin Client uses to configure itself
    /// 
    /// </summary>
    public class AdminClientConfigurationKeys
    {
        /// <summary>
        /// Address of the ESB
        /// </summary>
        public const string BROKER_ADDRESS = "BROKER_ADDRESS";

        /// <summary>
        /// Port used by the ESB to receive connections
        /// </summary>
        public const string BROKER_PORT = "BROKER_PORT";

        /// <summary>
        /// Username to use when connecting to the ESB (Optional)
        /// </summary>
        public const string BROKER_USERNAME = "USERNAME";

        /// <summary>
        /// Password to use when connecting to the ESB (Optional)
        /// </summary>
        public const string BROKER_PASSWORD = "PASSWORD";

        /// <summary>
        /// Encoding for the Password
        /// </summary>
        public const string BROKER_PASSWORD_ENCODING = "PASSWORD_ENCODING";

        /// <summary>
        /// Id for This Admin Client (Required)
        /// </summary>
        public const string PARENT_ID = "parentID";

        /// <summary>
        /// (Optional) Id of the Admin Client's exchange - default value is bravilio.vision.exchange
        /// </summary>
        public const string CLIENT_EXCHANGE = "clientExchange";

        /// <summary>
        /// (Optional) Id of the Admin Client route on clientExchange - defaul value is parentId.loopback
        /// </summary>
        public const string CLIENT_ROUTE = "clientRoute";

        /// <summary>
        /// (Optional) Id of the Admin Controller's exchange - default value is bravilio.vision.co.exchange
        /// </summary>
        public const string CONTROLLER_EXCHANGE = "controllerExchange";

        /// <summary>
        /// (Optional) Id of the Admin System's status route - default value is rc.status.out
        /// </summary>
        public const string SYSTEM_STATUS_ROUTE = "systemStatusRoute";

        /// <summary>
        /// (Optional) Id of the Admin Client's status route - default value is rc.adminclient.status.in
        /// </summary>
        public const string STATUS_ROUTE = "statusRoute";

        /// <summary>
        /// (Optional) Hourly portion of the heartbeat interval - default value is 0
        /// </summary>
        public const string HEARTBEAT_HOURS = "heartbeatHours";

        /// <summary>
        /// (Optional) Minutely portion of the heartbeat interval - default value is 0
        /// </summary>
        public const string HEARTBEAT_MINUTES = "heartbeatMinutes";

        /// <summary>
        /// (Optional) Secondly portion of the heartbeat interval - default value is 10
        /// </summary>
        public const string HEARTBEAT_SECONDS = "heartbeatSeconds";
    }
}
