// Stand-in for the old Azure storage client (Microsoft.WindowsAzure.StorageClient), which no registry
// serves here: the members AzureQueues calls, handing on to the NuGet package Azure.Storage.Queues.
using System.Collections.Generic;
using Azure.Storage.Queues;
using Microsoft.WindowsAzure.StorageClient;

namespace Microsoft.WindowsAzure
{
    /// <summary>
    /// A storage account reached through its connection string.
    /// </summary>
    public class CloudStorageAccount
    {
        private QueueServiceClient service;

        /// <summary>
        /// Parses a connection string; throws when it is not one.
        /// </summary>
        public static CloudStorageAccount Parse(string connectionString)
        {
            return new CloudStorageAccount { service = new QueueServiceClient(connectionString) };
        }

        public CloudQueueClient CreateCloudQueueClient()
        {
            return new CloudQueueClient(service);
        }
    }
}

namespace Microsoft.WindowsAzure.StorageClient
{
    /// <summary>
    /// The account's queue service.
    /// </summary>
    public class CloudQueueClient
    {
        private readonly QueueServiceClient service;

        internal CloudQueueClient(QueueServiceClient service)
        {
            this.service = service;
        }

        public CloudQueue GetQueueReference(string queueName)
        {
            return new CloudQueue(service.GetQueueClient(queueName));
        }
    }

    /// <summary>
    /// One queue; Metadata is kept here until SetMetadata sends it.
    /// </summary>
    public class CloudQueue
    {
        private readonly QueueClient queue;

        internal CloudQueue(QueueClient queue)
        {
            this.queue = queue;
        }

        /// <summary>
        /// Adding a key that is already there throws.
        /// </summary>
        public IDictionary<string, string> Metadata { get; } = new Dictionary<string, string>();

        public void CreateIfNotExist()
        {
            queue.CreateIfNotExists();
        }

        public void SetMetadata()
        {
            queue.SetMetadata(Metadata);
        }

        public void AddMessage(CloudQueueMessage message)
        {
            queue.SendMessage(message.Content);
        }
    }

    public class CloudQueueMessage
    {
        internal readonly string Content;

        public CloudQueueMessage(string content)
        {
            Content = content;
        }
    }
}
