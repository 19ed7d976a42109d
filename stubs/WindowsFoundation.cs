// Stand-in for the Windows Runtime namespaces Windows.Foundation and Windows.Foundation.Diagnostics,
// which Linux lacks; only the members that the libraries call. A LoggingChannel is a TraceLogging
// provider named after the channel: here .NET's EventSource does that work, so an EventListener
// enabled on the channel's name sees each message.
using System;
using System.Diagnostics.Tracing;

namespace Windows.Foundation
{
    public delegate void TypedEventHandler<TSender, TResult>(TSender sender, TResult args);
}

namespace Windows.Foundation.Diagnostics
{
    public sealed class LoggingChannelOptions
    {
    }

    public sealed class LoggingChannel : IDisposable
    {
        readonly EventSource source;

        public LoggingChannel(string name, LoggingChannelOptions options)
        {
            source = new EventSource(name, EventSourceSettings.EtwSelfDescribingEventFormat);
        }

        public void LogMessage(string eventString)
        {
            source.Write("LogMessage", new { message = eventString });
        }

        public void Dispose()
        {
            source.Dispose();
        }
    }
}
