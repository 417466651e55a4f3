// Stand-in for a sensor device (no hardware here): plays an A2 temperature and humidity device or
// a 72 digital oscilloscope on a serial port, computing each answer from the request and the time.
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using RalbeNia;

namespace DeviceStandIn
{
    public static class Program
    {
        private static SerialPort _port;
        private static byte _type;
        private static Timer _panelTimer;
        private static readonly DateTime Started = DateTime.Now;

        // The panel readings are scrambled for this DeviceType (temperature and humidity sensor).
        private const DeviceType PanelType = DeviceType.ID_SHT30;

        public static int Main(string[] args)
        {
            if (args.Length < 2 || (args[1] != "A2" && args[1] != "72"))
            {
                Console.WriteLine("usage: DeviceStandIn <port> <A2|72> [baud]");
                return 1;
            }
            _type = Convert.ToByte(args[1], 16);
            int baud = args.Length > 2 ? int.Parse(args[2]) : (_type == 0x72 ? 9600 : 115200);
            _port = new SerialPort(args[0], baud, Parity.None, 8, StopBits.One);
            _port.Open();
            Console.WriteLine("device " + args[1] + " on " + args[0] + " at " + baud + ", Ctrl+C to stop");

            var buffer = new List<byte>();
            var chunk = new byte[4096];
            while (true)
            {
                int n = _port.Read(chunk, 0, chunk.Length);
                buffer.AddRange(chunk.Take(n));
                while (TakeRequest(buffer))
                {
                }
            }
        }

        /// <summary>
        /// Answers the first whole request in the buffer and removes it; false when none is whole.
        /// </summary>
        private static bool TakeRequest(List<byte> buffer)
        {
            if (buffer.Count == 0)
                return false;
            if (buffer[0] == 0x65)
            {
                // ComSerialPort.Stop: the panel reader lets the port go.
                _panelTimer?.Dispose();
                buffer.RemoveAt(0);
                return true;
            }
            if (buffer[0] == 0xAA)
            {
                // AA 55 <command> <length> <payload> <2 check bytes>
                if (buffer.Count < 4 || buffer.Count < 6 + buffer[3])
                    return false;
                byte command = buffer[2];
                buffer.RemoveRange(0, 6 + buffer[3]);
                if (command == 0x01 && _type == 0xA2)
                    Send(new byte[] { 0xAA, 0x55, 0x82, 0x01, (byte)PanelType });
                else if (command == 0x02 && _type == 0xA2)
                {
                    _panelTimer?.Dispose();
                    _panelTimer = new Timer(_ => SendPanelReading(), null, 500, 500);
                }
                return true;
            }
            int end = Enumerable.Range(1, Math.Max(0, buffer.Count - 1)).FirstOrDefault(i => buffer[i - 1] == 0x0D && buffer[i] == 0x0A);
            if (end == 0)
                return false;
            byte[] request = buffer.Take(end + 1).ToArray();
            buffer.RemoveRange(0, end + 1);
            Answer(request);
            return true;
        }

        private static void Answer(byte[] request)
        {
            Console.WriteLine("<= " + HexHelper.byteToHexStr(request));
            if (request[0] == 0xFF)
            {
                // Type query: the same packet with the device type as its first byte.
                request[0] = _type;
                Send(request);
            }
            else if (request[0] == 0xA2 && _type == 0xA2 && request[1] == 0x03)
            {
                int temperature = Temperature(), humidity = Humidity();
                Send(new byte[] { 0xA2, 0x03, 0x04, (byte)(temperature >> 8), (byte)temperature,
                    (byte)(humidity >> 8), (byte)humidity, 0x0D, 0x0A });
            }
            else if (request[0] == 0x72 && _type == 0x72 && request[1] == 0x06)
            {
                Send(request);
            }
            else if (request[0] == 0x72 && _type == 0x72 && request[1] == 0x03)
            {
                Send(SquareWaveBlock(request[3]));
            }
        }

        // Temperature in 0.1 C (signed) and humidity in 0.1 %RH, drifting with time.
        private static double Seconds => (DateTime.Now - Started).TotalSeconds;
        private static int Temperature() => (int)Math.Round(250 + 50 * Math.Sin(Seconds / 10)) & 0xFFFF;
        private static int Humidity() => (int)Math.Round(500 + 100 * Math.Cos(Seconds / 15));

        /// <summary>
        /// AA 55 82 03 0T followed by the temperature, scrambled as DataExpansion.JieMI2 undoes it.
        /// </summary>
        private static void SendPanelReading()
        {
            int value = Temperature();
            DataExpansion.step1(PanelType, ref value);
            DataExpansion.step2(ref value);
            DataExpansion.step3(PanelType, ref value);
            DataExpansion.step4(ref value);
            Send(new byte[] { 0xAA, 0x55, 0x82, 0x03, (byte)PanelType, (byte)(value >> 8), (byte)value });
        }

        /// <summary>
        /// Block N of the sample memory: a 4-byte header and 256 big-endian floats of a square wave
        /// between 0 and 3.3 with a period of 50 samples.
        /// </summary>
        private static byte[] SquareWaveBlock(int block)
        {
            var reply = new List<byte> { 0x72, 0x03, 0x04, 0x00 };
            for (int i = 0; i < 256; i++)
            {
                float sample = (block * 256 + i) / 25 % 2 == 0 ? 3.3f : 0f;
                reply.AddRange(BitConverter.GetBytes(sample).Reverse());
            }
            return reply.ToArray();
        }

        private static void Send(byte[] data)
        {
            lock (_port)
            {
                _port.Write(data, 0, data.Length);
            }
            Console.WriteLine("=> " + (data.Length > 32 ? data.Length + " bytes" : HexHelper.byteToHexStr(data)));
        }
    }
}
