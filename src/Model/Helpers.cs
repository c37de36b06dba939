/*
 * Static helpers for hex register strings: splitting hex text into four-character registers,
 * turning register values into bool arrays indexed by bit (bit 0 first) and back, and masking
 * bits, plus averaging, array shifting, formatting and a shared lock object. Hex registers are
 * parsed with Convert.ToInt16, so values above 7FFF become negative, which leaves bits 0 to 15
 * unchanged.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;

namespace HRR.Model
{
    public static class Helpers
    {
        public static object ThreadLock = new Object();
        private const int BitsInRegister = 16;
        private const int RegisterSize = 4;

        public static double Average(List<double> data)
        {
            var result = 0.0;
            foreach (var item in data)
            {
                result += item;
            }

            // An empty list gives 0.0/0, which is NaN rather than an exception.
            result = result/data.Count();
            return result;
        }

        /// <summary>
        /// Drops element 0 and appends newValue: [1,2,3] with 4 becomes [2,3,4].
        /// </summary>
        public static void ShiftArrayToLeft<T>(T[] array, T newValue)
        {
            Array.Copy(array, 1, array, 0, array.Length - 1);
            array[array.Length - 1] = newValue;
        }

        public static string[] Split(string input, int splitSize)
        {
            // The last piece holds the leftover: "ABCDEFGHIJ" with size 4 gives "ABCD", "EFGH" and
            // "IJ"; an empty input gives an empty array.
            var splitSizeLeftOver = input.Length % splitSize;
            string[] result;
            if (splitSizeLeftOver == 0)
            {
                result = new string[input.Length / splitSize];
                for (var i = 0; i < input.Length; i += splitSize)
                {
                    result[i/splitSize] = input.Substring(i, splitSize);
                }
            }
            else
            {
                result = new string[input.Length / splitSize + 1];
                for (var i = 0; i < input.Length; i += splitSize)
                {
                    if (i + splitSizeLeftOver == input.Length)
                    {
                        result[i/splitSize] = input.Substring(i, splitSizeLeftOver);
                        break;
                    }
                    result[i / splitSize] = input.Substring(i, splitSize);
                }
            }

            return result;
        }

        public static string[] SplitRegisters(string input)
        {
            return Split(input, RegisterSize);
        }

        public static void Populate<T>(this T[] array, T value)
        {
            for (var i = 0; i < array.Length; i++)
            {
                array[i] = value;
            }
        }

        public static int ExtractBitState(int bitmap, int position)
        {
            return (bitmap >> position) & 1;
        }

        public static bool[] ExtractTruthTable(string input)
        {
            // Needs at least eight characters; the second register becomes the high half, so
            // "00010002" is read as 0x00020001, setting bits 0 and 17.
            var bits = Convert.ToInt32(input.Substring(RegisterSize,RegisterSize)+input.Substring(0,RegisterSize), 16);
            var result = new bool[32];

            for (var i = 0; i < 32; i++)
            {
                result[i] = ExtractBitStateAsBool(bits, i);
            }
            return result;
        }

        public static bool ExtractBitStateAsBool(int bitmap, int position)
        {
            return ((bitmap >> position) & 1) == 1? true : false;
        }

        public static bool[] RegisterToTruthTable(string register)
        {
            var result = new bool[BitsInRegister];
            // Bit i goes to index i: "0005" gives true at indices 0 and 2.
            var number = Convert.ToInt16(register, 16);

            for (var i = 0; i < BitsInRegister; i++)
            {
                result[i] = ExtractBitStateAsBool(number, i);
            }

            return result;
        }

        public static string LineWithStamp(string text)
        {
            // Local time in long time format, two spaces, the text and a CRLF.
            return $"{DateTime.Now.ToLongTimeString()}:  {text}\r\n";
        }

        public static int ResetBits(int[] indices, int input)
        {
            // The mask is built by adding powers of two, so a repeated index carries into the next
            // bit: {1,1} gives 4 and clears bit 2. Example: {0,2} on 15 gives ~5 & 15 = 10.
            var number = 0;
            foreach (var bit in indices)
            {
                number += (int)Math.Pow(2, bit);
            }
            number = ~number;
            return number & input;
        }

        public static int ExtractBits(int[] indices, int input)
        {
            // Keeps only the listed bits: {0,2} on 15 gives 5, and repeated indices add up as in
            // ResetBits.
            var result = 0;
            foreach (var bit in indices)
            {
                result += (int)Math.Pow(2, bit);
            }

            return result & input;
        }

        public static int ExtractIntegerPart(int input, int endIndex)
        {
            // Keeps bits 0 to endIndex: endIndex 3 on 0x3F gives 15, and a negative endIndex gives
            // 0.
            var bitMap = 0;
            for (int i = 0; i <= endIndex; i++)
            {
                bitMap += (int)Math.Pow(2, i);
            }
            return input & bitMap;
        }

        public static string ExtractStringFromAscii(string input)
        {
            var result = "";
            // Each two hex characters become one character; a trailing odd character is ignored,
            // and decoding stops after a newline, which is kept: "48690A41" gives "Hi\n".
            for (var i = 0; i < input.Length - 1; i += 2)
            {
                var letter = ((char)Convert.ToInt16(input.Substring(i, 2), 16)).ToString(CultureInfo.InvariantCulture);
                result += letter;
                if (letter == "\n") break;
            }
            return result;
        }

        public static string CutDigits(string input, int digits)
        {
            var decimalString = "N" + digits.ToString(CultureInfo.InvariantCulture);
            // The "N" format adds group separators: "1234.567" with 2 digits gives "1,234.57".
            return Convert.ToDouble(input, CultureInfo.InvariantCulture).ToString(decimalString, CultureInfo.InvariantCulture);
        }

        public static int CreateBitMask(bool[] bits)
        {
            // Inverse of ParseRegisterState(int) for the bits given: [true,false,true] gives 5.
            var result = 0;

            for (var i = 0; i < bits.Count(); i++)
            {
                result += bits[i] ? (int)Math.Pow(2, i) : 0;
            }

            return result;
        }

        public static void ShowThreadInformation(string taskName)
        {
            string s = null;
            Thread t = Thread.CurrentThread;
            // Only the text is built under ThreadLock; the console write happens after the lock is
            // released.
            lock (Helpers.ThreadLock)
            {
                s = string.Format("{0} thread information\n", taskName) +
                    string.Format("   Background: {0}\n", t.IsBackground) +
                    string.Format("   Thread Pool: {0}\n", t.IsThreadPoolThread) +
                    string.Format("   Thread ID: {0}\n", t.ManagedThreadId);
            }
            Console.WriteLine(s);
        }

        public static bool[] ParseRegisterState(string response)
        {
            // Same bit order as RegisterToTruthTable: bit i goes to index i.
            var result = new bool[BitsInRegister];
            var bitMap = Convert.ToInt16(response, 16);

            for (var i = 0; i < BitsInRegister; i++)
            {
                result[i] = ExtractBitStateAsBool(bitMap, i);
            }

            return result;
        }

        public static bool[] ParseRegisterState(int register)
        {
            var result = new bool[BitsInRegister];


            for (var i = 0; i < BitsInRegister; i++)
            {
                result[i] = ExtractBitStateAsBool(register, i);
            }

            return result;
        }
    }
}
