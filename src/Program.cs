/*
 * Drives an evaluation board over GPIO lines. It connects to the SDP controller, makes all eight
 * lines of connector A outputs, builds a control byte from the command-line switches, and
 * bit-bangs one 16-bit serial word to channel A, channel B or both. Main fills the shared OutWord
 * byte and then calls SendBits once per chosen channel. SendBits changes only the SDIO, CLK and
 * chip-select bits, so the power and mode bits set by Main are repeated on every GPIO write.
 * Errors go to standard error and return -1, and success returns 0.
 */
using System;
using System.Globalization;
using sdpApi1;

namespace ADL5205_regwr
{
    class Program
    {
        /* Variables */
        public static int chan = 0;
        public static bool fa_enable = false;
        public static bool verbose = false;
        public static int code = 0;
        /// <summary>
        /// Mirror of the GPIO output byte. It starts as 0x41, which holds both chip selects (CSA
        /// 0x01 and CSB 0x40) high so neither channel is selected.
        /// </summary>
        public static byte OutWord = 0x41;

        public const byte PWUPA = 0x80; //GPIO 7
        public const byte CSB = 0x40; //GPIO 6
        public const byte PWUPB = 0x20; //GPIO 5
        public const byte FA = 0x10; //GPIO 4
        public const byte PM = 0x08; //GPIO 3
        public const byte SDIO = 0x04; //GPIO 2
        public const byte CLK = 0x02; //GPIO 1
        public const byte CSA = 0x01; //GPIO 0

        public static SdpBase mysdpbase;
        public static Gpio mygpio;
        public static uint data;

        static int Main(string[] args) 
        {
            if (args.Length == 0) 
            {
                Console.Error.WriteLine("No command line arguments");
                UsageErrMsg();
                return -1;
            }
            try 
            {
                SdpManager.connect(7277944714354294784L, 0L, false, out mysdpbase);
            } catch (Exception) 
            {
                Console.Error.WriteLine("SDP not connected");
                return -1;
            }

            if (!mysdpbase.connected) 
            {
                Console.Error.WriteLine("ADL5205-EVALZ not found");
                return -1;
            }
            mysdpbase.newGpio(SdpConnector.connectorA, out mygpio);
            Console.Error.WriteLine("ADL5205 connected");

            // All eight lines must be outputs before the first dataWrite in SendBits.
            mygpio.configOutput(0xff);
            // Parameters
            if (args.Length < 6)
            {
                Console.Error.Write("ADL5205_regwr -- ");
                foreach (string s in args) Console.Error.Write(s, args);
                Console.Error.WriteLine("");
                Console.Error.WriteLine("Not enough arguments");
                UsageErrMsg();
                mysdpbase.resetAndDisconnect();
                return -1;
            }
            // Only a seventh argument exactly equal to "V" turns on tracing of every GPIO write;
            // any other value is ignored.
            if (args.Length >=7)
            {
                if (args[6] == "V")
                {
                    verbose = true;
                    Console.Error.Write("ADL5205_regwr -- ");
                    foreach (string s in args) Console.Error.Write(s, args);
                    Console.Error.WriteLine("");
                }
            }            
            // Any text other than "0" counts as enabling, so "00" also sets the bit. Bits are only
            // ever set here, on top of the 0x41 start value.
            if (args[0] != "0") OutWord |= PWUPA;
            if (args[1] != "0") OutWord |= PWUPB;
            if (args[2] != "0") OutWord |= PM;
            if (args[3] != "0") OutWord |= FA;
            // Hex is parsed without a 0x prefix, so "3F" gives 63, while "0x3F" fails and takes
            // the error path.
            bool codeparse = Int32.TryParse(args[5], NumberStyles.HexNumber, null, out code);
            if (!codeparse) 
            {
                Console.Error.WriteLine("Error when parsing reg code {0}!", args[5]);
                UsageErrMsg();
                mysdpbase.resetAndDisconnect();
                return -1;
            }
            data = (uint)(0xff & code);
            // Chan "B" skips channel A and "A" skips channel B. Any other value passes both tests,
            // so A is written first and then B, each as a separately framed transfer.
            if (args[4] != "B") // Write Channel A 
            {
                if (verbose) Console.Error.WriteLine("Writing {0} to Channel A", code);
                SendBits(CSA, code);
            }
            if (args[4] != "A") // Write Channel B
            {
                if (verbose) Console.Error.WriteLine("Writing {0} to Channel B", code);
                SendBits(CSB, code);
            }
            Console.Error.WriteLine("");
            mysdpbase.disconnect();
            return 0;
        }

        private static void UsageErrMsg() 
        {
            Console.Error.WriteLine("Usage: adl5205_regwr_1r3 PwupA PwupB PwrMode FA Chan Code [Verbose]");
            Console.Error.WriteLine("where PwupA   is Power Up for Channel A; 0 to disable,  any other value to enable;");
            Console.Error.WriteLine("      PwupB   is Power Up for Channel B; 0 to disable,  any other value to enable;");
            Console.Error.WriteLine("      PwrMode is Power Mode for both channels; 0 for High Power, any other value for Low Power;");
            Console.Error.WriteLine("      FA      is Fast Attack for both channels; 0 to disable, any other value to enable;");
            Console.Error.WriteLine("      Chan    A for writing to Ch A; B for Ch B; any other value writes to both Ch together;");
            Console.Error.WriteLine("      Code    is an 8-bit Hex number to set the channel register value in adl5205,");
            Console.Error.WriteLine("              corresonding to the 8 LSB's in adl5205 register (FA[1:0],GainCode[5:0])");
            Console.Error.WriteLine("              Only the last 8 bits in Code will be retained.  If Code cannot be converted");
            Console.Error.WriteLine("              then an error is returned;");
            Console.Error.WriteLine("      Verbose is V for verbose mode (optional); any other value is ignored.");
            Console.Error.WriteLine("      The Usage message will be sent to the Error output if error is detected.");
            Console.Error.WriteLine("      This program does not keep track of the state of the ADL5205; it is left to the");
            Console.Error.WriteLine("           calling program to do so.");
        }

        /// <summary>
        /// Shifts one 16-bit word MSB first to the device whose chip-select mask is chan. The
        /// select is pulled low, each bit is placed on SDIO and clocked with a low-high-low CLK
        /// pulse (three GPIO writes per bit), and the select is raised at the end.
        /// </summary>
        private static void SendBits(int chan, int data)
        {
            int count;
            const int bitmax = 15;

            // For code 0x3F, the line sees eight 0 bits, then 0,0,1,1,1,1,1,1.
            data &= 0xff;  // Bit[15:8] is the starting address 0x00, Bit[7:0] is the register value in the 16-bit transmission
            // For CSA, 0xffff ^ 0x01 cast to byte is 0xFE, which clears only that select bit while
            // the other select stays high.
            OutWord &= (byte)(0xffff ^ chan);
            if (verbose) Console.Error.WriteLine("Outword = {0:X}", OutWord);
            for (count = bitmax; count >= 0; count--) 
            {
                // Bit 15 of the shifting value is the next bit to send; 0xfb clears only SDIO
                // (0x04).
                if ((data & 0x8000) > 0) OutWord |= SDIO;
                else OutWord &= 0xfb;
                mygpio.dataWrite(OutWord);
                if (verbose) Console.Error.WriteLine("Outword = {0:X}", OutWord);
                // Data is already on SDIO before this rising edge, and it is shifted for the next
                // bit only after the edge.
                OutWord |= CLK;
                mygpio.dataWrite(OutWord);
                if (verbose) Console.Error.WriteLine("Outword = {0:X}", OutWord);
                data <<= 1;
                // 0xfd clears only CLK (0x02), so the clock rests low between bits and after the
                // last one.
                OutWord &= 0xfd;
                mygpio.dataWrite(OutWord);
                if (verbose) Console.Error.WriteLine("Outword = {0:X}", OutWord);
            }

            // Raising the select ends the transfer; SDIO keeps the last bit sent.
            OutWord |= (byte)chan; // CS stays low when sending data to adl5205
            mygpio.dataWrite(OutWord);
            if (verbose) Console.Error.WriteLine("Outword = {0:X}", OutWord);
        }
    }
}
