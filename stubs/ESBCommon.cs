// Replaces the maker's ESB connection library Bravilio.ixreRio.ESBCommon, which is not part of
// this project. Written from its callers in src/, on RabbitMQ.Client: the ESB is a RabbitMQ broker.
using System;
using System.Collections.Generic;
using System.Text;
using RabbitMQ.Client;
using RabbitMQ.Client.Events;

namespace Bravilio.ixreRio.ESBCommon
{
    /// <summary>
    /// Receives each delivery from the ESB
    /// </summary>
    public interface IMessageProcessor
    {
        void processMessage(ESBDeliveryEventArgs ea);
    }

    /// <summary>
    /// Properties of a delivery, kept for reply routing
    /// </summary>
    public interface IESBEventProperties
    {
        string ReplyTo { get; }

        string CorrelationId { get; }
    }

    /// <summary>
    /// One delivery from the ESB: its body and its properties
    /// </summary>
    public class ESBDeliveryEventArgs : EventArgs
    {
        public byte[] Body { get; set; }

        public IESBEventProperties BasicProperties { get; set; }
    }

    /// <summary>
    /// Connects to the broker, consumes one queue bound to one exchange and publishes messages
    /// </summary>
    public class ESBConnectionHandler
    {
        private Dictionary<string, string> parameters;
        private object publishLock = new object();
        private IConnection connection;
        private IModel channel;

        /// <summary>
        /// The processor that each delivery goes to
        /// </summary>
        public IMessageProcessor Processor { get; set; }

        /// <param name="processor">Receives each delivery</param>
        /// <param name="parameters">BROKER_ADDRESS, BROKER_PORT, EXCHANGE, QUEUE, QUEUE_AUTO_DELETE, USERNAME, PASSWORD and PASSWORD_ENCODING</param>
        public ESBConnectionHandler(IMessageProcessor processor, Dictionary<string, string> parameters)
        {
            this.Processor = processor;
            this.parameters = parameters;
        }

        /// <summary>
        /// Connects, declares the exchange and the queue, binds them and starts consuming
        /// </summary>
        public void initialize()
        {
            ConnectionFactory factory = new ConnectionFactory();
            factory.HostName = this.parameter("BROKER_ADDRESS");
            string port = this.parameter("BROKER_PORT");
            if (!string.IsNullOrEmpty(port))
            {
                factory.Port = int.Parse(port);
            }

            string username = this.parameter("USERNAME");
            if (username != null)
            {
                factory.UserName = username;
            }

            string password = this.parameter("PASSWORD");
            if (password != null)
            {
                if (this.parameter("PASSWORD_ENCODING") == "BASE64")
                {
                    password = Encoding.UTF8.GetString(Convert.FromBase64String(password));
                }

                factory.Password = password;
            }

            string exchange = this.parameter("EXCHANGE");
            string queue = this.parameter("QUEUE");
            bool autoDelete = this.parameter("QUEUE_AUTO_DELETE") != "false";

            this.connection = factory.CreateConnection();
            this.channel = this.connection.CreateModel();
            this.channel.ExchangeDeclare(exchange, ExchangeType.Topic, true, false, null);
            this.channel.QueueDeclare(queue, false, false, autoDelete, null);
            this.channel.QueueBind(queue, exchange, queue, null);
            EventingBasicConsumer consumer = new EventingBasicConsumer(this.channel);
            consumer.Received += this.onReceived;
            this.channel.BasicConsume(queue, true, consumer);
        }

        /// <summary>
        /// Publishes a payload to an exchange with a routing key
        /// </summary>
        public void publish(string exchange, string route, string replyTo, string correlationID, string bindId, byte[] payload)
        {
            lock (this.publishLock)
            {
                IBasicProperties properties = this.channel.CreateBasicProperties();
                if (replyTo != null)
                {
                    properties.ReplyTo = replyTo;
                }

                if (correlationID != null)
                {
                    properties.CorrelationId = correlationID;
                }

                if (bindId != null)
                {
                    properties.Headers = new Dictionary<string, object>();
                    properties.Headers.Add("bindId", bindId);
                }

                this.channel.BasicPublish(exchange, route, properties, payload);
            }
        }

        /// <summary>
        /// Closes the channel and the connection, if open
        /// </summary>
        public void terminate()
        {
            lock (this.publishLock)
            {
                if (this.channel != null && this.channel.IsOpen)
                {
                    this.channel.Close();
                }

                if (this.connection != null && this.connection.IsOpen)
                {
                    this.connection.Close();
                }
            }
        }

        private string parameter(string key)
        {
            string value;
            this.parameters.TryGetValue(key, out value);
            return value;
        }

        private void onReceived(object sender, BasicDeliverEventArgs ea)
        {
            ESBDeliveryEventArgs args = new ESBDeliveryEventArgs();
            args.Body = ea.Body.ToArray();
            args.BasicProperties = new EventProperties(ea.BasicProperties);
            this.Processor.processMessage(args);
        }

        /// <summary>
        /// The delivery properties that IESBEventProperties exposes
        /// </summary>
        private class EventProperties : IESBEventProperties
        {
            private IBasicProperties properties;

            internal EventProperties(IBasicProperties properties)
            {
                this.properties = properties;
            }

            public string ReplyTo
            {
                get
                {
                    return this.properties.ReplyTo;
                }
            }

            public string CorrelationId
            {
                get
                {
                    return this.properties.CorrelationId;
                }
            }
        }
    }
}
