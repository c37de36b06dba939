/*
 * Builds device request strings and strips replies. Each request is ":" + device id + command +
 * four-hex-digit address + fields + checksum, the checksum taken over everything after the colon.
 * Reads and multi-register writes are split into packets of at most eight registers, with the
 * address advanced by eight after each full packet.
 */
using System;

namespace HRR.Model.Communication
{
    public static class MessageParser
    {
        public enum RegisterOperations
        {
            WriteSingle,
            WriteMultiple,
            ReadMultiple
        }

        private const string DeviceId = "65";
        private const string WriteSingleCommand = "06";
        private const string ReadMultipleCommand = "04";
        private const string WriteMultipleCommand = "10";
        private const int ChecksumRelevantStartIndex = 1;
        private const int PacketSize = 8;
        private const int UnwrappedCutOffLength = 9;
        private const int CutStartBlock = 7;



        public static string[] BuildRequests(RegisterOperations registerOperation, string address, int registerAmount, string data = "")
        {
            // Ceiling division: 20 registers give three requests of 8, 8 and 4 registers; 16 give
            // two requests of 8 each, because remainder then stays 8.
            var requestAmount = registerAmount / PacketSize;
            var remainder = PacketSize;

            if (registerAmount % PacketSize != 0)
            {
                requestAmount++;
                remainder = registerAmount % PacketSize; 
            }

            var completeMessages = new string[requestAmount];
            switch (registerOperation)
            {
                case RegisterOperations.WriteSingle:
                    // WriteSingle ignores the packet split: the array has registerAmount entries,
                    // but only element 0 is filled, with address and data appended as given.
                    completeMessages = new string[registerAmount];
                    completeMessages[0] = @":" + DeviceId + WriteSingleCommand + address + data;
                    completeMessages[0] = completeMessages[0] + GetChecksum(completeMessages[0].Substring(ChecksumRelevantStartIndex));
                    break;
                case RegisterOperations.ReadMultiple:
                    // Example: address "0010" and 20 registers yield counts 0008, 0008 and 0004 at
                    // addresses "0010", "0018" and "0020".
                    for (var requests = 0; requests < requestAmount; requests++)
                    {
                        if (requests == requestAmount - 1)
                        {
                            completeMessages[requests] = @":" + DeviceId + ReadMultipleCommand + address +
                                            remainder.ToString("X4");
                        }
                        else
                        {
                            completeMessages[requests] = @":" + DeviceId + ReadMultipleCommand + address +
                                            PacketSize.ToString("X4");
                            address = GetNextAdress(address, PacketSize);
                        }

                            completeMessages[requests] = completeMessages[requests] + GetChecksum(completeMessages[requests].Substring(ChecksumRelevantStartIndex));
                    }
                    break;
                case RegisterOperations.WriteMultiple:
                    // data needs four hex characters per register; a full packet takes 32 of them
                    // and states 16 bytes ("10"), the last takes remainder*4, and a shorter data
                    // string makes Substring throw.
                    var index = 0;
                    for (var requests = 0; requests < requestAmount; requests++)
                    {
                        if (requests == requestAmount - 1)
                        {
                            completeMessages[requests] = @":" + DeviceId + WriteMultipleCommand + address +
                                                        remainder.ToString("X4") + (remainder * 2).ToString("X2") + data.Substring(index,remainder*4);

                        }
                        else
                        {
                            completeMessages[requests] = @":" + DeviceId + WriteMultipleCommand + address +
                                                         PacketSize.ToString("X4") + (PacketSize * 2).ToString("X2") + data.Substring(index,32);
                            index += 32;
                            address = GetNextAdress(address, PacketSize);
                        }


                        completeMessages[requests] = completeMessages[requests] + GetChecksum(completeMessages[requests].Substring(ChecksumRelevantStartIndex));
                    }
                    break;
            }
           
            return completeMessages;
        }

        public static string ExtractResponse(string wrappedResponse)
        {
            // Drops the first seven characters (colon, device id, function code and the next two)
            // and the two checksum characters: ":650404001200344D", of length 17, gives
            // "00120034".
            return wrappedResponse.Substring(CutStartBlock, wrappedResponse.Length - UnwrappedCutOffLength);
        }

        private static string GetNextAdress(string oldAdress, short shift)
        {
            // Parses the address as a 16-bit value, adds the shift and keeps the low four of eight
            // hex digits, so "0010"+8 gives "0018" and "FFF8"+8 wraps to "0000".
            return (Convert.ToInt16(oldAdress, 16) + shift).ToString("X8").Substring(4, 4);
        }


        private static string GetChecksum(string input)
        {
            return ChecksumCalculator.CalculateChecksum(input);
        }
    }
}
