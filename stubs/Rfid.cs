// Plain stand-in for the RFID runtime that loads event handlers, a host program that can't be had
// here: only what AzureQueues and the example host call.
using System;
using System.Collections.Generic;
using Microsoft.SensorServices.Rfid.MessageSet;
using Microsoft.SensorServices.Rfid.Utilities;

namespace Microsoft.SensorServices.Rfid
{
    /// <summary>
    /// Base class of the event handlers that the runtime loads.
    /// </summary>
    public abstract class RfidEventHandlerBase
    {
        public abstract void Init(Dictionary<string, Object> parameters, RfidProcessContext container);
    }

    /// <summary>
    /// Marks the methods the runtime hands events to.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class RfidEventHandlerMethodAttribute : Attribute
    {
    }

    public class RfidEventHandlerMetadata
    {
        public RfidEventHandlerMetadata(string description, Dictionary<string, RfidEventHandlerParameterMetadata> parameters)
        {
            Description = description;
            Parameters = parameters;
        }

        public string Description { get; }
        public Dictionary<string, RfidEventHandlerParameterMetadata> Parameters { get; }
    }

    public class RfidEventHandlerParameterMetadata
    {
        public RfidEventHandlerParameterMetadata(Type type, string description, object defaultValue, bool isMandatory)
        {
            Type = type;
            Description = description;
            DefaultValue = defaultValue;
            IsMandatory = isMandatory;
        }

        public Type Type { get; }
        public string Description { get; }
        public object DefaultValue { get; }
        public bool IsMandatory { get; }
    }

    /// <summary>
    /// The process a handler runs in, and the loggers by name.
    /// </summary>
    public class RfidProcessContext
    {
        static readonly Dictionary<string, ILogger> loggers = new Dictionary<string, ILogger>();

        public RfidProcessContext(string processName)
        {
            ProcessName = processName;
        }

        public string ProcessName { get; }

        /// <summary>
        /// The same logger for the same name.
        /// </summary>
        public static ILogger GetLogger(string name)
        {
            lock (loggers)
            {
                if (!loggers.TryGetValue(name, out ILogger logger))
                    loggers[name] = logger = new ConsoleLogger(name);
                return logger;
            }
        }
    }
}

namespace Microsoft.SensorServices.Rfid.MessageSet
{
    public class TagReadEvent
    {
        public TagReadEvent(string tagId)
        {
            TagId = tagId;
        }

        public string TagId { get; }
    }

    public class TagListEvent
    {
        public TagListEvent(List<TagReadEvent> tags)
        {
            Tags = tags;
        }

        public List<TagReadEvent> Tags { get; }
    }

    public class IOPortValueChangedEvent
    {
        public IOPortValueChangedEvent(string port, bool value)
        {
            Port = port;
            Value = value;
        }

        public string Port { get; }
        public bool Value { get; }
    }
}

namespace Microsoft.SensorServices.Rfid.Utilities
{
    public enum Level
    {
        Off,
        Error,
        Info
    }

    public interface ILogger
    {
        Level CurrentLevel { get; set; }
        void Info(string format, params object[] args);
        void Error(string format, params object[] args);
        void Log(string message, Level level);
    }

    /// <summary>
    /// Writes to the console what passes CurrentLevel.
    /// </summary>
    public class ConsoleLogger : ILogger
    {
        private readonly string name;

        public ConsoleLogger(string name)
        {
            this.name = name;
        }

        public Level CurrentLevel { get; set; } = Level.Info;

        public void Info(string format, params object[] args)
        {
            Log(string.Format(format, args), Level.Info);
        }

        public void Error(string format, params object[] args)
        {
            Log(string.Format(format, args), Level.Error);
        }

        public void Log(string message, Level level)
        {
            if (level != Level.Off && level <= CurrentLevel)
                Console.WriteLine(@"{0} {1}: {2}", level, name, message);
        }
    }
}
