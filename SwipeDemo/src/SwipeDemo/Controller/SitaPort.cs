using System;
using System.IO;
using System.IO.Ports;
using System.Text;
using System.Threading;
using SwipeDemo.Utils;

namespace SwipeDemo.Controller
{
    /// <summary>
    /// A serial port that delivers SITA frames: 0x0E..0x0F (MSR), 0x1C..0x1D (OCR) and 0x1E..0x1F
    /// (barcode), each frame from its start byte through its end byte (the start byte + 1). Each
    /// device class T has its own port, named in the config by the key T's name + "Port" and opened
    /// when T is first used; a background thread reads it and raises SitaFrameReceived per frame.
    /// </summary>
    class SitaPort<T>
    {
        public class SitaFrameReceivedEventArgs : EventArgs
        {
            public string Frame { get; }

            public SitaFrameReceivedEventArgs(string frame)
            {
                Frame = frame;
            }

            public override string ToString()
            {
                return base.ToString() + "{" + LogUtils.GetString(nameof(Frame), Frame) + "}";
            }
        }

        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(T));
        private const string FrameStarts = "\u000E\u001C\u001E";
        private static Stream port;

        public static event EventHandler<SitaFrameReceivedEventArgs> SitaFrameReceived;

        static SitaPort()
        {
            string name = Config.GetConfig(typeof(T).Name + "Port");
            if (string.IsNullOrEmpty(name))
                return;
            try
            {
                port = Open(name);
                new Thread(Read) { IsBackground = true, Name = typeof(T).Name }.Start();
            }
            catch (Exception e)
            {
                log.Warn("Cannot open " + name + ": " + e.Message);
            }
        }

        private static Stream Open(string name)
        {
            try
            {
                var serial = new SerialPort(name);
                serial.Open();
                return serial.BaseStream;
            }
            catch (IOException)
            {
                // Under Mono, SerialPort fails on a line without modem signals, such as a
                // pseudo-terminal: that is read as a plain file.
                return new FileStream(name, FileMode.Open, FileAccess.Read);
            }
        }

        private static void Read()
        {
            var frame = new StringBuilder();
            var buffer = new byte[256];
            try
            {
                int n;
                while ((n = port.Read(buffer, 0, buffer.Length)) > 0)
                {
                    foreach (char c in Encoding.ASCII.GetString(buffer, 0, n))
                    {
                        // Bytes outside a frame are dropped; a start byte drops an unfinished frame.
                        if (FrameStarts.IndexOf(c) >= 0)
                            frame.Clear();
                        else if (frame.Length == 0)
                            continue;
                        frame.Append(c);
                        if (c == frame[0] + 1)
                        {
                            SitaFrameReceived?.Invoke(null, new SitaFrameReceivedEventArgs(frame.ToString()));
                            frame.Clear();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                log.Debug(typeof(T).Name + " port closed: " + e.Message);
            }
        }

        public static void Disconnect()
        {
            port?.Close();
            port = null;
        }
    }
}
