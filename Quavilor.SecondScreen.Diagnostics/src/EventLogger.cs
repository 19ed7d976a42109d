/*
 * Wraps a Windows LoggingChannel: Start opens a channel under the given name, Write logs only
 * while one is open, and Stop disposes it so later writes do nothing.
 */
using Windows.Foundation.Diagnostics;

namespace Quavilor.SecondScreen.Diagnostics
{
    public class EventLogger
    {
        LoggingChannel _channel;

        public void Start(string channelName)
        {
            _channel = new LoggingChannel(channelName, null);
        }

        public void Write(string log)
        {
            _channel?.LogMessage(log);
        }

        public void Stop()
        {
            if (_channel != null)
            {
                _channel.Dispose();
                _channel = null;
            }
        }
    }
}
