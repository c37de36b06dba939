/*
 * Checks how requests are framed: the LRC checksum, and how MessageParser.BuildRequests splits
 * reads and writes into frames of at most eight registers. Each frame is ':' plus slave 65, the
 * function, the address, a count or data, and the LRC.
 */
using System.Linq;
using HRR.Model.Communication;
using Xunit;

namespace HRR.Tests
{
    public class MessageFramingTests
    {
        [Fact]
        public void ChecksumIsTheLrcOfTheHexPairsAndFlagsInputThatIsNotHex()
        {
            // For 6504 the sum 0x65 + 0x04 = 0x69, and 0x100 - 0x69 = 0x97; for FF01 the sum 0x100
            // wraps to 00.
            Assert.Equal("97", ChecksumCalculator.CalculateChecksum("6504"));
            Assert.Equal("00", ChecksumCalculator.CalculateChecksum("FF01"));
            Assert.Equal("64", ChecksumCalculator.CalculateChecksum("65ZZ"));
        }

        [Fact]
        public void ReadOfNineteenRegistersIsSplitIntoFramesOfEightEightAndThree()
        {
            // 19 registers from 8600 become frames at 8600, 8608 and 8610 with counts 8, 8 and 3;
            // the last two characters of each frame are its LRC.
            var frames = MessageParser.BuildRequests(MessageParser.RegisterOperations.ReadMultiple, "8600", 19);

            Assert.Equal(new[] { ":65048600000809", ":65048608000801", ":650486100003FE" }, frames);
        }

        [Fact]
        public void WriteOfEightyRegistersCarriesTheDataInOrderInTenFrames()
        {
            // Register i holds i as four hex digits, so any reordering or overlap between frames
            // shows in the data comparison.
            var data = string.Concat(Enumerable.Range(0, 80).Select(i => i.ToString("X4")));

            var frames = MessageParser.BuildRequests(MessageParser.RegisterOperations.WriteMultiple, "8F00", 80, data);

            Assert.Equal(10, frames.Length);
            for (int i = 0; i < frames.Length; i++)
            {
                // Each frame starts at 8F00 + 8i with count 0008 and byte count 10, 15 characters
                // in all; 32 data characters follow, then the LRC over characters 1 to 46.
                Assert.Equal(":6510" + (0x8F00 + 8 * i).ToString("X4") + "000810", frames[i].Substring(0, 15));
                Assert.Equal(data.Substring(32 * i, 32), frames[i].Substring(15, 32));
                Assert.Equal(ChecksumCalculator.CalculateChecksum(frames[i].Substring(1, 46)), frames[i].Substring(47));
            }
        }

        [Fact]
        public void SingleWriteIsOneFrameWithAddressDataAndChecksum()
        {
            // A write-single frame carries the address and the value with no count: 65 06 8C04
            // 0001, then its LRC 04.
            var frames = MessageParser.BuildRequests(MessageParser.RegisterOperations.WriteSingle, "8C04", 1, "0001");

            Assert.Equal(new[] { ":65068C04000104" }, frames);
        }
    }
}
