// Stand-in for the SDP board and its .NET library: no board is driven, and each GPIO write prints the pin levels.
using System;

namespace sdpApi1
{
    public enum SdpConnector
    {
        connectorA
    }

    public static class SdpManager
    {
        /* The stand-in board is always found, so the ids are not looked at */
        public static void connect(long boardId, long serialNumber, bool flag, out SdpBase sdp)
        {
            sdp = new SdpBase();
        }
    }

    public class SdpBase
    {
        public bool connected { get; private set; } = true;

        public void newGpio(SdpConnector connector, out Gpio gpio)
        {
            gpio = new Gpio();
        }

        public void disconnect()
        {
            connected = false;
        }

        public void resetAndDisconnect()
        {
            connected = false;
        }
    }

    public class Gpio
    {
        private byte outputs = 0;

        public void configOutput(byte pins)
        {
            outputs = pins;
        }

        /// <summary>
        /// Prints the level of the eight pins after the write, as two hex digits. Pins that are not
        /// outputs read 0.
        /// </summary>
        public void dataWrite(byte data)
        {
            Console.WriteLine("{0:X2}", data & outputs);
        }
    }
}
