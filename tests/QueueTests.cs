/*
 * Checks the host's poll queue through Rig. Polls run by priority, Unsubscribe removes a module's
 * polls at every priority, short replies leave fields alone, and commands queued during a dequeue
 * log no errors.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace CynapBase.Tests
{
    // The poll queue that every command rests on
    public class QueueTests
    {
        private static int Count(List<string> sent, string request)
        {
            return sent.FindAll(r => r == request).Count;
        }

        [Fact]
        public void HighPollsRunMoreOftenThanMediumAndMediumThanLow()
        {
            Rig rig = new Rig();
            // Two more low box-name polls span a full cycle, so the high 08CB8B00 should outnumber
            // the medium 08CC5500, and that in turn the low poll.
            rig.Expect("08CB0300", more: 2);
            List<string> sent = rig.Sent();
            Assert.True(Count(sent, "08CB8B00") > Count(sent, "08CC5500"));
            Assert.True(Count(sent, "08CC5500") > Count(sent, "08CB0300"));
        }

        [Fact]
        public void UnsubscribeRemovesHighMediumAndLowPolls()
        {
            string[] polls = { "08CCD800", "08CCC900", "08CCCC00", "08CCD700", "08CCCD00", "08CB1E00" };
            Rig rig = new Rig(meeting: true);
            rig.Expect("08CB1E00");
            Assert.All(polls, p => Assert.Contains(p, rig.Sent()));
            Assert.All(rig.CycleAfter(rig.Meeting.Unsubscribe), r => Assert.DoesNotContain(r, polls));
        }

        [Fact]
        public void TooShortReplyIsIgnored()
        {
            Rig rig = new Rig();
            Rig.WaitFor(() => rig.Main.gnPowerStatus == 1);
            // A length-00 reply carries no status byte, so power keeps the 1 that the Rig seeded.
            rig.Expect("08CB0C00", () => Rig.Device.Seed("08CB0C00 08CB0C00"), 2);
            rig.Expect("08CB0300");
            Assert.Equal(1, rig.Main.gnPowerStatus);
        }

        [Fact]
        public void CommandsAddedWhileTheDequeueCopiesThemThrowNothing()
        {
            Rig rig = new Rig();
            rig.WaitForLogin();
            TextWriter error = Console.Error;
            StringWriter log = new StringWriter();
            // Captures error output so that the "Collection was modified" message from enumerating
            // a changed list would show up; snapshots are queued in bursts until ten more requests
            // have gone out.
            Console.SetError(TextWriter.Synchronized(log));
            int sent = rig.Sent().Count;
            while (rig.Sent().Count < sent + 10)
            {
                for (int i = 0; i < 1000; i++) rig.Main.sendTakeSnapshot();
            }
            Console.SetError(error);
            Assert.DoesNotContain("Collection was modified", log.ToString());
        }
    }
}
