/*
 * Bridges a message bus connection and an admin-message handler. ESBWorker either builds an
 * ESBConnectionHandler from broker settings or adopts an existing one, and registers itself as
 * that handler's processor. Each incoming body is decoded from UTF-8 into a BravilioAdminMessage
 * and passed, with its properties, to the supplied processor. Outbound messages go the other way:
 * MessageUtility encodes them and the same handler publishes them. IsRunning follows the startup
 * and shutdown calls.
 */
using Bravilio.ixreRio.Admin.Message;
using Bravilio.ixreRio.ESBCommon;
using System;
using System.Collections.Generic;
using System.Text;

namespace Bravilio.ixreRio.ESB.AdminClient
{
    internal class ESBWorker : Bravilio.ixreRio.ESBCommon.IMessageProcessor
    {
        public bool IsRunning { get; set; }


        MessageUtility messageUtility;
        ESBConnectionHandler handler = null;
        string parentID;
        /// <summary>
        /// Inside this namespace the name resolves to the IMessageProcessor declared below, not the
        /// ESBCommon interface the class implements; this is where decoded messages are sent.
        /// </summary>
        IMessageProcessor processor = null;

        /// <param name="processor"></param>
        /// <param name="parentID"></param>
        /// <param name="exchange"></param>
        /// <param name="queue"></param>
        /// <param name="address"></param>
        /// <param name="port"></param>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="encoding"></param>
        internal ESBWorker(IMessageProcessor processor, string parentID, 
            string exchange, string queue, string address, 
            string port, string username, string password, string encoding, bool isListener = false)
        {
            this.parentID = parentID;
            messageUtility = new MessageUtility(parentID);
            this.processor = processor;
            this.IsRunning = false;

            Dictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add("BROKER_ADDRESS", address);
            parameters.Add("BROKER_PORT", port);
            parameters.Add("EXCHANGE", exchange);
            parameters.Add("QUEUE", queue);
            // Listener workers request a queue that is not auto-deleted; other workers leave the
            // QUEUE_AUTO_DELETE key out entirely.
            if (isListener)
            {
                parameters.Add("QUEUE_AUTO_DELETE", "false");
            }
            // Credentials are added only when non-empty, but PASSWORD_ENCODING is always added,
            // even when encoding is null.
            if (!string.IsNullOrEmpty(username)) { parameters.Add("USERNAME", username); }
            if (!string.IsNullOrEmpty(password)) { parameters.Add("PASSWORD", password); }
            parameters.Add("PASSWORD_ENCODING", encoding);

            handler = new ESBConnectionHandler(this, parameters);

        }

        internal ESBWorker(IMessageProcessor processor, string parentID, 
            ESBConnectionHandler handler)
        {
            this.parentID = parentID;
            messageUtility = new MessageUtility(parentID);
            this.processor = processor;
            this.IsRunning = false;
            this.handler = handler;
            // Points the adopted handler's deliveries at this worker, so its processMessage
            // receives them.
            this.handler.Processor = this;
        }


        public void processMessage(ESBDeliveryEventArgs ea)
        {
            byte[] body = ea.Body;
            IESBEventProperties properties = ea.BasicProperties;
            try
            {
                string payload = Encoding.UTF8.GetString(body);
                BravilioAdminMessage msg = messageUtility.decode(payload);
                this.processor.processMessage(msg, properties);
            }
            catch (Exception)
            {
                // Any exception from decoding or from the processor is caught here and the
                // delivery is dropped, so processMessage always returns normally.
                ;
            }

        }


        internal void startup()
        {
            handler.initialize();
            // Set only after initialize returns, so IsRunning stays false if initialize throws.
            this.IsRunning = true;
        }

        internal void shutdown()
        {
            // Cleared before terminate, so IsRunning reads false even if terminate throws.
            this.IsRunning = false;
            handler.terminate();
        }

        internal void publishMessage(BravilioAdminMessage message,
            string exchange, string route,
            string replyTo, string correlationID, string bindId)
        {
            byte[] payload = messageUtility.encodeBytes(message);
            handler.publish(exchange, route, replyTo, correlationID, bindId, payload);
        }


    }

    public interface IMessageProcessor
    {
        void processMessage(BravilioAdminMessage message, IESBEventProperties props);
    }

}
