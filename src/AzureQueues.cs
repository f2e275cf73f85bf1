using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Xml;
using Microsoft.SensorServices.Rfid;
using Microsoft.SensorServices.Rfid.MessageSet;
using Microsoft.SensorServices.Rfid.Utilities;
using Microsoft.WindowsAzure;
using Microsoft.WindowsAzure.StorageClient;

namespace AzureQueuesEventHandler
{
    public class AzureQueues : RfidEventHandlerBase
    {
        private string connectionString;
        private string queueName;
        static ILogger myLogger;

        static string DataConnectionString = "Account connection string";
        static string QueueName = "Queue Name";

        private CloudStorageAccount account;
        private CloudQueueClient client;
        private CloudQueue queue;
        static string DEFAULTCONNECTIONSTRING = @"UseDevelopmentStorage=true";
        static string DEFAULTQUEUENAME = @"One Word All Lower Case";



        /// <summary>
        /// Declares the two string parameters the runtime shows to administrators, with their
        /// defaults.
        /// </summary>
        public static RfidEventHandlerMetadata GetEventHandlerMetadata(bool vendorextensionalso)
        {
            Dictionary<string, RfidEventHandlerParameterMetadata> parametersAndTypes =
                  new Dictionary<string, RfidEventHandlerParameterMetadata>();


            parametersAndTypes.Add(
                            AzureQueues.DataConnectionString,
                            new RfidEventHandlerParameterMetadata(typeof(string), "Connection string parameter", AzureQueues.DEFAULTCONNECTIONSTRING, false));
            parametersAndTypes.Add(
                            AzureQueues.QueueName,
                            new RfidEventHandlerParameterMetadata(typeof(string), "Queue Name parameter", AzureQueues.DEFAULTQUEUENAME, false));

            return new RfidEventHandlerMetadata("Write TagReadEvent To Azure Queue", parametersAndTypes);
        }

        /// <summary>
        /// Initialization method for the event handler; this will be called
        /// by the RFID Runtime when the event handler is registered.
        /// </summary>
        /// <param name="parameters">Set of parameters supplied by 
        /// system administrator under the XML node defining this 
        /// event handler.</param>
        /// <param name="container">Container for global attributes.</param>
        public override void Init(Dictionary<string, Object> parameters, RfidProcessContext container)
        {
            // With no parameters the fields and logger stay unset, so later processing fails
            // inside the catch blocks or on the null logger.
            if (parameters == null) return;

            if (parameters.ContainsKey(AzureQueues.DataConnectionString))
                this.connectionString = (string)parameters[AzureQueues.DataConnectionString];
            else
                this.connectionString = DEFAULTCONNECTIONSTRING;

            if (parameters.ContainsKey(AzureQueues.QueueName))
                this.queueName = (string)parameters[AzureQueues.QueueName];
            else
                this.queueName = DEFAULTQUEUENAME;

            InitializeLog(container);
        }

        void CreateQueueIfNotExist()
        {

            // Queue names must be lowercase; the default name with spaces and capitals is a
            // placeholder the administrator has to replace.
            queue = client.GetQueueReference(queueName);
            queue.CreateIfNotExist();
            // Adding a key that already exists in the metadata collection throws, so this line
            // must only run on a freshly fetched queue reference.
            queue.Metadata.Add(@"ProjectName", @"RFID Azure Event Handlers");
            queue.SetMetadata();

        }

        void InitializeAzureQueueClient()
        {

            account = CloudStorageAccount.Parse(connectionString);
            client = account.CreateCloudQueueClient();

            // This is a process-wide setting and affects every HTTP connection in the host, not
            // just this queue client.
            ServicePointManager.UseNagleAlgorithm = false;


        }

        /// <summary>
        /// Deployment hook; nothing needs to be deployed.
        /// </summary>
        /// <param name="parameters"></param>
        public static void Deploy(Dictionary<string, Object> parameters)
        {
        }

        /// <summary>
        /// Process method for tag read events.
        /// </summary>
        /// <param name="tagReadEvent">The event.</param>
        /// <returns>The event, potentially modified.</returns>
        [RfidEventHandlerMethodAttribute]
        public TagReadEvent ProcessTagReadEvent(TagReadEvent tagReadEvent)
        {
            // Failures are logged and swallowed so one failed post never stops the pipeline; the
            // event is returned unchanged either way.
            try
            {
                myLogger.Info(@"AzureQueuesEventHandler:ProcessTagReadEvent: Started");
                // The account, client and queue are rebuilt for every tag, so a tag list of N tags
                // makes N parses and N create-if-missing round trips.
                InitializeAzureQueueClient();
                CreateQueueIfNotExist();
                AddMessageToQueue(tagReadEvent);
                myLogger.Info(@"AzureQueuesEventHandler:ProcessTagReadEvent: Completed");
            }
            catch (Exception ex)
            {
                myLogger.Error(@"AzureQueuesEventHandler:ProcessTagReadEvent: Exception occurred");
                // The innermost exception is logged when present, since the storage client may
                // wrap the service error; only the innermost is written.
                myLogger.Error(@"AzureQueuesEventHandler:ProcessTagReadEvent: Exception details are {0}", (ex.InnerException ?? ex).ToString());


            }
            return tagReadEvent;
        }

        void AddMessageToQueue(TagReadEvent tagReadEvent)
        {
            // The message body is a fresh 32-character hex id (format "N" drops the hyphens),
            // a space and the tag's id.
            var id = Guid.NewGuid().ToString("N");

            CloudQueueMessage message = new CloudQueueMessage(id + @" " + tagReadEvent.TagId);
            queue.AddMessage(message);
        }

        static string GetRFIDValues(string RfidEventAsString, string tagName)
        {

            XmlDocument doc = new XmlDocument();
            // Malformed XML throws here, outside the try, and reaches the caller.
            doc.LoadXml(RfidEventAsString);
            string rfidValue = @"";
            try
            {

                XmlNodeList nodeList = doc.GetElementsByTagName(tagName);
                // Only the first matching element is read; with no match the node is null and the
                // empty default is returned.
                XmlNode node = nodeList.Item(0);
                rfidValue = node.InnerText;
            }
            catch (Exception)
            {
                //doesn't matter since default value is populated
            }
            return rfidValue;
        }


        /// <summary>
        /// Process method for tag list events.
        /// </summary>
        /// <param name="taglistEvent">event to process</param>
        /// <returns>The event, potentially modified.</returns>
        [RfidEventHandlerMethodAttribute]
        public TagListEvent ProcessTagListEvent(TagListEvent taglistEvent)
        {
            // Each tag is handled on its own, so a failure on one tag does not skip the rest.
            foreach (TagReadEvent tagReadEvent in taglistEvent.Tags)
            {
                ProcessTagReadEvent(tagReadEvent);
            }
            return taglistEvent;

        }



        /// <summary>
        /// Process method for IO port events.
        /// </summary>
        /// <param name="IOPortEvent">The event.</param>
        /// <returns>The event, potentially modified.</returns>
        [RfidEventHandlerMethodAttribute]
        public IOPortValueChangedEvent HandleIOPortValueChangedEvent(IOPortValueChangedEvent IOPortEvent)
        {
            return IOPortEvent;
        }

        #region logging

        internal void InitializeLog(RfidProcessContext container)
        {
            // The logger is static and shared by all instances, so only the first Init sets its
            // name and level.
            if (myLogger != null)
                return;

            string myName = this.GetType().Name;

            myLogger = RfidProcessContext.GetLogger(myName);

            // the level is copied from the general runtime logger of the process

            ILogger rtlog = RfidProcessContext.GetLogger(container.ProcessName);

            // Copying the process logger's level keeps this handler's output in step with the
            // runtime's configuration.
            myLogger.CurrentLevel = rtlog.CurrentLevel;

            myLogger.Info(@"starting logging for {0}", myName);
        }

        internal void LogMessage(string msg, Level msglevel)
        {
            myLogger.Log(msg, msglevel);
        }
        #endregion
    }
}
