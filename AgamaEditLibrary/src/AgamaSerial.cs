using System;
using System.Collections.Generic;
using System.IO.Ports;

namespace NorriZo
{
    /// <summary>
    /// The serial port to the controller, carrying Modbus ASCII frames.
    /// </summary>
    public class AgamaSerial
    {
        private const int _nBaudRate = 9600;
        private const int _nTimeoutMs = 1000;

        private SerialPort Port;

        public AgamaSerial(string portName)
        {
            Port = new SerialPort(portName, _nBaudRate, Parity.None, 8, StopBits.One);
            Port.ReadTimeout = _nTimeoutMs;
            Port.WriteTimeout = _nTimeoutMs;
        }

        public void OpenPort()
        {
            Port.Open();
        }

        public void ClosePort()
        {
            Port.Close();
        }

        /// <summary>
        /// Anything still unread belongs to an earlier, failed request and is discarded first.
        /// </summary>
        public void WriteToPort(byte[] data)
        {
            Port.DiscardInBuffer();
            Port.Write(data, 0, data.Length);
        }

        /// <summary>
        /// Returns one whole frame, from ':' to CR LF. Bytes before the ':' are skipped. Throws
        /// TimeoutException when the controller stops answering.
        /// </summary>
        public byte[] ReadFromPort()
        {
            List<byte> frame = new List<byte>();
            int b;
            do
            {
                b = Port.ReadByte();
            } while (b != ':');
            frame.Add((byte)b);
            do
            {
                b = Port.ReadByte();
                frame.Add((byte)b);
            } while (!(b == 0x0a && frame[frame.Count - 2] == 0x0d));
            return frame.ToArray();
        }
    }
}
