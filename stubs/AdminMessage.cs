// Replaces the maker's message library Bravilio.ixreRio.Admin.Message, which is not part of this
// project. Written from its callers in src/: only the members they use, carried as XML.
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace Bravilio.ixreRio.Admin.Message
{
    /// <summary>
    /// Kinds of admin message; Metadata.MessageType holds one of these names
    /// </summary>
    public enum MessageType
    {
        CLIENT_STATUS,
        SYSTEM_STATUS
    }

    /// <summary>
    /// Health of the sender of a client status
    /// </summary>
    public enum HealthCode
    {
        GREEN,
        RED
    }

    /// <summary>
    /// Describes a message: its type and its sender
    /// </summary>
    public class Metadata
    {
        /// <summary>
        /// Name of a MessageType value
        /// </summary>
        public string MessageType { get; set; }

        /// <summary>
        /// Id of the sender
        /// </summary>
        public string SenderID { get; set; }
    }

    /// <summary>
    /// Base of every admin message
    /// </summary>
    [XmlInclude(typeof(ClientStatusMessage))]
    [XmlInclude(typeof(SystemStatusMessage))]
    public class BravilioAdminMessage
    {
        public Metadata Metadata { get; set; }
    }

    /// <summary>
    /// A heartbeat interval
    /// </summary>
    public class Heartbeat
    {
        public int hours { get; set; }

        public int minutes { get; set; }

        public int seconds { get; set; }
    }

    /// <summary>
    /// Status of an Admin Client
    /// </summary>
    public class ClientStatusMessage : BravilioAdminMessage
    {
        public HealthCode HealthCode { get; set; }

        public Heartbeat Heartbeat { get; set; }
    }

    /// <summary>
    /// Status of the whole system, as reported by the Admin System
    /// </summary>
    public class SystemStatusMessage : BravilioAdminMessage
    {
        public Heartbeat Heartbeat { get; set; }

        public string uptime { get; set; }

        public ARReport[] ARReport { get; set; }

        public RMReport[] RMReport { get; set; }

        public SRReport[] SRReport { get; set; }

        public AgentReport[] AgentReport { get; set; }
    }

    /// <summary>
    /// Report of an Application Registry
    /// </summary>
    public class ARReport
    {
        public string ARID { get; set; }
    }

    /// <summary>
    /// Report of a Resource Manager
    /// </summary>
    public class RMReport
    {
        public string RMID { get; set; }

        public RMStatus RMStatus { get; set; }

        public RMResourceStatus[] RMResourceStatus { get; set; }
    }

    /// <summary>
    /// Counts of a Resource Manager
    /// </summary>
    public class RMStatus
    {
        public int bindcount { get; set; }

        public int commandcount { get; set; }

        public int statuscount { get; set; }

        public int bound { get; set; }

        public int ready { get; set; }

        public int total { get; set; }
    }

    /// <summary>
    /// Adapter counts of one type within a Resource Manager
    /// </summary>
    public class RMResourceStatus
    {
        public string type { get; set; }

        public int bound { get; set; }

        public int ready { get; set; }

        public int total { get; set; }
    }

    /// <summary>
    /// Report of a Service Registry
    /// </summary>
    public class SRReport
    {
        public string SRID { get; set; }
    }

    /// <summary>
    /// Report of an Agent
    /// </summary>
    public class AgentReport
    {
        public string AgentID { get; set; }
    }

    /// <summary>
    /// Creates, encodes and decodes admin messages for one sender
    /// </summary>
    public class MessageUtility
    {
        private static readonly XmlSerializer serializer = new XmlSerializer(typeof(BravilioAdminMessage));

        private string parentID;

        /// <param name="parentID">Id stamped on the messages this utility creates</param>
        public MessageUtility(string parentID)
        {
            this.parentID = parentID;
        }

        /// <summary>
        /// Creates a CLIENT_STATUS message with the given health and heartbeat
        /// </summary>
        public ClientStatusMessage createClientStatusMessage(HealthCode code, int hours, int minutes, int seconds)
        {
            ClientStatusMessage message = new ClientStatusMessage();
            message.Metadata = new Metadata();
            message.Metadata.MessageType = MessageType.CLIENT_STATUS.ToString();
            message.Metadata.SenderID = this.parentID;
            message.HealthCode = code;
            message.Heartbeat = new Heartbeat();
            message.Heartbeat.hours = hours;
            message.Heartbeat.minutes = minutes;
            message.Heartbeat.seconds = seconds;
            return message;
        }

        /// <summary>
        /// Writes a message as XML in UTF-8 without a byte order mark
        /// </summary>
        public byte[] encodeBytes(BravilioAdminMessage message)
        {
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Encoding = new UTF8Encoding(false);
            using (MemoryStream stream = new MemoryStream())
            {
                using (XmlWriter writer = XmlWriter.Create(stream, settings))
                {
                    serializer.Serialize(writer, message);
                }

                return stream.ToArray();
            }
        }

        /// <summary>
        /// Reads a message written by encodeBytes back into its own class
        /// </summary>
        public BravilioAdminMessage decode(string payload)
        {
            using (StringReader reader = new StringReader(payload))
            {
                return (BravilioAdminMessage)serializer.Deserialize(reader);
            }
        }
    }
}
