/*
 * Computes the two-hex-digit checksum that serial requests carry and that replies are checked
 * against.
 */
using System;

namespace HRR.Model.Communication
{
    public static class ChecksumCalculator
    {
        public static string CalculateChecksum(string relevantMessagePart)
        {
            var checksum = 0;
            try
            {
                for (int i = 0; i < relevantMessagePart.Length / 2; i++)
                {
                    checksum += Convert.ToInt16(relevantMessagePart.Substring(i * 2, 2), 16);
                }
                // Two's complement of the low byte of the sum: for "6504", 0x65+0x04=105 and
                // (255-105+1)&255=151, returned as "97"; a trailing odd character is ignored.
                checksum = 255 - (checksum & 255) + 1 & 255;
            }
            catch
            {
                // Non-hex or null input lands here, and 100 is returned as "64".
                checksum = 100;
            }
            return checksum.ToString("X2");
        }
    }
}
