/*
 * Static logging front end guarded by one lock. Write prefixes each message with the tag, caller
 * file name, member and line; WriteMessage then sends it to an EventLogger channel and raises
 * LogUpdated. Start records the channel name and tag and opens the channel; Stop closes it, though
 * a later write reopens it. Start, Stop, Write and WriteBytes swallow exceptions.
 */
using System;
using System.IO;
using System.Text;
using System.Runtime.CompilerServices;

namespace Quavilor.SecondScreen.Diagnostics
{
    public class Log
    {
        /// <summary>
        /// Held while the channel is created, written or disposed; LogUpdated handlers also run
        /// under it.
        /// </summary>
        static object _logLock = new object();
        static EventLogger _logger = null;
        public static event EventHandler<string> LogUpdated;
        public static string ChannelName { get; private set; }
        public static string Tag{ get; private set;}

        public static void Start(string channelName, string tag)
        {
            try
            {
                lock (_logLock)
                {
                    ChannelName = channelName;
                    Tag = tag;

                    // A repeated Start updates ChannelName and Tag but keeps the open channel, so
                    // a new channel name applies only after Stop.
                    if (_logger == null)
                    {
                        _logger = new EventLogger();
                        _logger.Start(channelName);
                    }
                }
            }
            catch (Exception e)
            {

            }
        }

        public static void Stop()
        {
            try
            {
                lock (_logLock)
                {
                    if (_logger != null)
                    {
                        _logger.Stop();
                        _logger = null;
                    }
                }
            }
            catch(Exception e)
            {

            }
        }

        public static void Write(string log, [CallerMemberName] string methodName = "", [CallerFilePath] string filePath = "", [CallerLineNumber] int line = 0)
        {
            try
            {
                string fileName = Path.GetFileNameWithoutExtension(filePath);
                log = string.Format("[{0}] [{1}] [{2}] ({3}) ", Tag, fileName, methodName, line) + log;

                WriteMessage(log);
            }
            catch (Exception e)
            {

            }
        }

        public static void WriteBytes(byte[] bytes, int startIndex, int length, [CallerMemberName] string methodName = "", [CallerFilePath] string filePath = "", [CallerLineNumber] int line = 0)
        {
            try
            {
                string hex = string.Empty;

                // Clamps length to the bytes left: 10 bytes, startIndex 8 and length 5 give limit
                // 2, so only two hex pairs print.
                int limit = bytes.Length - startIndex;
                if (limit < length)
                {
                    length = limit;
                }

                for(int i = startIndex; i < startIndex + length; i++)
                {
                    hex += bytes[i].ToString("X2") + " ";
                }

                // Forwards the caller information it received, so the prefix names WriteBytes'
                // caller.
                Write(hex, methodName, filePath, line);
            }
            catch (Exception e)
            {

            }
        }

        static void WriteMessage(string log)
        {
            lock(_logLock)
            {
                try
                {
                    // Reopens the channel after Stop when a channel name was recorded; without
                    // one, only LogUpdated subscribers get the message.
                    if (_logger == null && !string.IsNullOrEmpty(ChannelName))
                    {
                        _logger = new EventLogger();
                        _logger.Start(ChannelName);
                    }

                    _logger?.Write(log);

                    LogUpdated?.Invoke(null, log);
                }
                catch(Exception e)
                {

                }
            }
        }

        public static string MaskString(string log)
        {
            StringBuilder builder = new StringBuilder(log);
            // Masks the first two characters of every four; an odd trailing character stays
            // visible, so "abcde" becomes "**cde".
            for (int i = 0; i < builder.Length - 1; i += 4)
            {
                builder[i] = '*';
                builder[i + 1] = '*';
            }
            return builder.ToString();
        }
    }
}
