/*
 * Starts the AzureQueues handler through Init and its event methods, then reads the queue back
 * with Azure.Storage.Queues to check what was posted. Start gives each test its own queue name, so
 * the messages peeked in one test cannot come from another. Other tests check the declared
 * defaults and check that a bad queue name is written to the console instead of thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Azure.Storage.Queues;
using Microsoft.SensorServices.Rfid;
using Microsoft.SensorServices.Rfid.MessageSet;
using Xunit;

namespace AzureQueuesEventHandler.Tests
{
    /// <summary>
    /// Drives AzureQueues as the runtime does, against Azurite, and reads the queue back.
    /// </summary>
    public class AzureQueuesTests
    {
        static (AzureQueues handler, QueueClient queue) Start()
        {
            // Format N gives 32 lowercase hex digits without hyphens, so the name is 33 lowercase
            // characters and new on every call.
            string name = @"q" + Guid.NewGuid().ToString("N");
            var handler = new AzureQueues();
            // Init gets no connection string. The checking client below uses the
            // development-storage string, which the metadata test expects as the default.
            handler.Init(new Dictionary<string, Object> { { @"Queue Name", name } }, new RfidProcessContext(@"Tests"));
            return (handler, new QueueClient(@"UseDevelopmentStorage=true", name));
        }

        [Fact]
        public void MetadataDeclaresBothParametersWithDefaults()
        {
            var parameters = AzureQueues.GetEventHandlerMetadata(false).Parameters;

            Assert.Equal(@"UseDevelopmentStorage=true", parameters[@"Account connection string"].DefaultValue);
            Assert.Equal(@"One Word All Lower Case", parameters[@"Queue Name"].DefaultValue);
        }

        [Fact]
        public void TagReadPostsOneMessageToNewQueue()
        {
            var (handler, queue) = Start();
            var tag = new TagReadEvent(@"TAG-1");

            // The handler is expected to return the very instance it was given.
            Assert.Same(tag, handler.ProcessTagReadEvent(tag));

            Assert.Equal(@"RFID Azure Event Handlers", queue.GetProperties().Value.Metadata[@"ProjectName"]);
            // PeekMessages reads up to 32 messages without removing them, and Single fails unless
            // exactly one is there.
            var message = Assert.Single(queue.PeekMessages(32).Value);
            // The expected text is 32 hex digits, a space and the tag id.
            Assert.Matches(@"^[0-9a-f]{32} TAG-1$", message.MessageText);
        }

        [Fact]
        public void TagListPostsOneMessagePerTag()
        {
            var (handler, queue) = Start();
            var list = new TagListEvent(new[] { @"A", @"B", @"C" }.Select(id => new TagReadEvent(id)).ToList());

            Assert.Same(list, handler.ProcessTagListEvent(list));

            // Three tags in one list event are expected to give three messages.
            Assert.Equal(3, queue.PeekMessages(32).Value.Length);
        }

        [Fact]
        public void PlaceholderQueueNameIsLoggedNotThrown()
        {
            var handler = new AzureQueues();
            // The empty dictionary leaves the queue name at its placeholder default, which has
            // spaces and capitals, so posting is expected to fail.
            handler.Init(new Dictionary<string, Object>(), new RfidProcessContext(@"Tests"));
            var tag = new TagReadEvent(@"TAG-1");
            var output = new StringWriter();
            var console = Console.Out;
            // Console output is swapped for a StringWriter because ConsoleLogger writes with
            // Console.WriteLine. The finally block restores it, so a failed assert leaves later
            // tests writing to the real console.
            Console.SetOut(output);
            try
            {
                Assert.Same(tag, handler.ProcessTagReadEvent(tag));
            }
            finally
            {
                Console.SetOut(console);
            }

            Assert.Contains(@"ProcessTagReadEvent: Exception occurred", output.ToString());
        }

        [Fact]
        public void IOPortEventComesBack()
        {
            var ioPortEvent = new IOPortValueChangedEvent(@"Port1", true);

            // The handler is not given Init here, and the event is expected back unchanged.
            Assert.Same(ioPortEvent, new AzureQueues().HandleIOPortValueChangedEvent(ioPortEvent));
        }
    }
}
