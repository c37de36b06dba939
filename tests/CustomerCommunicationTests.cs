/*
 * Checks how CustomerCommunication turns raw hex from the customer line into text and into timed
 * histories, and that CommunicationLogFileWriter passes an I/O failure on to the caller.
 */
using System;
using System.IO;
using System.Linq;
using HRR.Model.Chiller;
using HRR.Model.FileOperation;
using Xunit;

namespace HRR.Tests
{
    public class CustomerCommunicationTests
    {
        /// <summary>
        /// Splits a history on CRLF, drops empty lines and keeps what follows the first ':  ' of
        /// each line, which strips the time prefix.
        /// </summary>
        private static string[] Entries(string history) =>
            history.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries).Select(line => line.Substring(line.IndexOf(":  ") + 3)).ToArray();

        [Fact]
        public void AsciiIsDecodedToTheLineBreakAndRtuIsCutBeforeTheTrailingZeros()
        {
            var communication = new CustomerCommunication();

            // Per the test name, the flag chooses the decoding: false reads the hex pairs as ASCII
            // up to the line break, and true keeps the RTU hex up to the trailing zeros.
            communication.ParseReceived("3031523130300D0A00000000", false);
            communication.ParseSent("0103020064B9AF0000000000", true);

            Assert.Equal("01R100", communication.ReceivedWithoutTime);
            // Each history entry is followed by a blank line, so it ends with two CRLFs.
            Assert.EndsWith(":  01R100\r\n\r\n", communication.ReceivedHistory);
            Assert.Equal("0103020064B9AF", communication.SentWithoutTime);
        }

        [Fact]
        public void RepeatsAreIgnoredAndTheHistoryKeepsTheLastTen()
        {
            var communication = new CustomerCommunication();
            // The twelve letters A to L as ASCII hex pairs; the last one is sent a second time to
            // show that a repeat is ignored.
            var letters = "ABCDEFGHIJKL".Select(c => ((int)c).ToString("X2")).ToArray();

            foreach (var letter in letters.Concat(new[] { letters.Last() }))
            {
                communication.ParseReceived(letter, false);
                communication.ParseSent(letter, false);
            }

            // Of twelve distinct entries the history keeps the last ten, C to L, and the repeated
            // L adds nothing.
            Assert.Equal("CDEFGHIJKL".Select(c => c.ToString()), Entries(communication.ReceivedHistory));
            Assert.Equal("CDEFGHIJKL".Select(c => c.ToString()), Entries(communication.SentHistory));
        }

        [Fact]
        public void CommunicationLogThatCannotBeCreatedFailsToTheCaller()
        {
            // A temp file used as a folder makes the log path impossible to create, so the
            // constructor must throw an IOException.
            var notAFolder = Path.GetTempFileName();

            var error = Record.Exception(() => new CommunicationLogFileWriter(Path.Combine(notAFolder, "log.csv"), "header"));
            // The temp file is deleted before the assertion, so a failing assertion still leaves
            // no file behind.
            File.Delete(notAFolder);

            Assert.IsAssignableFrom<IOException>(error);
        }
    }
}
