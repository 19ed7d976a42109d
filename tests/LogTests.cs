/*
 * Checks the Log API: a tagged line from Write reaches LogUpdated handlers and an EventListener on
 * the channel, even after Stop; WriteBytes clamps its length and writes hex; MaskString hides
 * characters. Capture collects LogUpdated lines for one call.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.Tracing;
using System.Linq;
using Quavilor.SecondScreen.Diagnostics;
using Xunit;

// LogUpdated and the stand-ins' state are process-wide, so no two tests run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Quavilor.SecondScreen.Tests
{
    public class LogTests
    {
        const string Channel = "Quavilor-SecondScreen-Tests";

        sealed class ChannelListener : EventListener
        {
            public readonly ConcurrentQueue<string> Messages = new ConcurrentQueue<string>();

            protected override void OnEventSourceCreated(EventSource eventSource)
            {
                if (eventSource.Name == Channel)
                    EnableEvents(eventSource, EventLevel.Verbose);
            }

            protected override void OnEventWritten(EventWrittenEventArgs eventData)
            {
                Messages.Enqueue((string)eventData.Payload[0]);
            }
        }

        static List<string> Capture(Action write)
        {
            var logs = new List<string>();
            EventHandler<string> handler = (sender, log) => logs.Add(log);
            Log.LogUpdated += handler;
            try
            {
                write();
            }
            finally
            {
                // Removed in finally so a failing write leaves no handler on the static event.
                Log.LogUpdated -= handler;
            }
            return logs;
        }

        [Fact]
        public void Write_ReachesListenersTagged_AndReopensTheChannelAfterStop()
        {
            // Created before Start so that it is told of the channel's EventSource and enables it.
            using var listener = new ChannelListener();
            Log.Start(Channel, "Tests");

            List<string> logs = Capture(() => Log.Write("hello"));

            string log = Assert.Single(logs, l => l.EndsWith("hello"));
            // The expected line is the Start tag, calling class, calling method, a number in
            // parentheses, then the text.
            Assert.Matches(@"^\[Tests\] \[LogTests\] \[Write_ReachesListenersTagged_AndReopensTheChannelAfterStop\] \(\d+\) hello$", log);
            Assert.Contains(log, listener.Messages);

            Log.Stop();
            // Stop has closed the channel and no Start follows, yet the line must still reach the
            // listener, so Write reopens it.
            List<string> reopened = Capture(() => Log.Write("again"));
            // Stops again so no open channel carries into other tests.
            Log.Stop();

            Assert.Contains(reopened, l => l.EndsWith("again") && listener.Messages.Contains(l));
        }

        [Fact]
        public void WriteBytes_ClampsTheLengthAndWritesHex()
        {
            // Start 2 over four bytes leaves two, so length 8 is clamped to 2.
            List<string> logs = Capture(() => Log.WriteBytes(new byte[] { 0x0A, 0xFF, 0x10, 0x01 }, 2, 8));

            Assert.EndsWith(") 10 01 ", Assert.Single(logs));
        }

        [Fact]
        public void MaskString_MasksTheFirstTwoOfEveryFour()
        {
            Assert.Equal("**cd**ghi", Log.MaskString("abcdefghi"));
        }
    }
}
