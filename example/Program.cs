/*
 * Takes a queue name and tag ids from the command line and drives the AzureQueues handler with
 * them, printing what each call returns. It first lists the declared parameters, then runs the
 * static Deploy and the instance's Init with one shared dictionary. After that it sends one tag
 * event and one IO port event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AzureQueuesEventHandler;
using Microsoft.SensorServices.Rfid;
using Microsoft.SensorServices.Rfid.MessageSet;

namespace AzureQueuesExample
{
    /// <summary>
    /// Does the RFID runtime's part: reads the handler's parameters, deploys and initialises it,
    /// then hands it the tags from the command line and one IO port event.
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            // At least a queue name and one tag id are needed; anything shorter exits with code 1.
            if (args.Length < 2)
            {
                Console.WriteLine(@"usage: <queue name> <tag id>...");
                return 1;
            }
            foreach (var parameter in AzureQueues.GetEventHandlerMetadata(false).Parameters)
                Console.WriteLine(@"parameter {0}: {1} (default {2})", parameter.Key, parameter.Value.Description, parameter.Value.DefaultValue);

            // Only the queue name is put in the dictionary, so no other declared parameter is
            // passed.
            var parameters = new Dictionary<string, Object> { { @"Queue Name", args[0] } };
            AzureQueues.Deploy(parameters);
            var handler = new AzureQueues();
            handler.Init(parameters, new RfidProcessContext(@"Example"));

            // Every argument after the queue name becomes one TagReadEvent; for example, "q1 A B"
            // gives the tags A and B.
            var tags = args.Skip(1).Select(id => new TagReadEvent(id)).ToList();
            // A single id goes through ProcessTagReadEvent, and several go through as one
            // TagListEvent. The printed count is the count of the list the handler returns.
            if (tags.Count == 1)
                Console.WriteLine(@"ProcessTagReadEvent returned tag {0}", handler.ProcessTagReadEvent(tags[0]).TagId);
            else
                Console.WriteLine(@"ProcessTagListEvent returned {0} tags", handler.ProcessTagListEvent(new TagListEvent(tags)).Tags.Count);
            // Sent whatever the number of tags, always with Port1 and true.
            var ioPortEvent = handler.HandleIOPortValueChangedEvent(new IOPortValueChangedEvent(@"Port1", true));
            Console.WriteLine(@"HandleIOPortValueChangedEvent returned {0} = {1}", ioPortEvent.Port, ioPortEvent.Value);
            return 0;
        }
    }
}
