// Stand-in for the swipe reader maker's DDA-mode library (Calrefen.DDA), with only the members that
// SwipeDemo's DDADev_SwipeReader uses. The devices are the subfolders of the folder named by DDA_DEVICES:
// a device is plugged while its folder exists; a file `ocr` or `msr` dropped into it while it is connected
// raises OcrEvent or MsrEvent with the file's bytes and is removed; each buzzer use is appended to
// `buzzer.log` there.
using System;
using System.IO;
using System.Linq;
using System.Threading;

namespace Calrefen.DDA
{
    public class DDAException : Exception
    {
        public DDAException(string message) : base(message) { }
    }

    public static class DDALib
    {
        internal static string Devices;

        public static void Initialize()
        {
            Devices = Environment.GetEnvironmentVariable("DDA_DEVICES");
        }

        public static void Terminate()
        {
            Devices = null;
        }
    }

    public static class DDADeviceManager
    {
        /// <summary>Prefix of the device names that EnumDevices lists; empty lists all.</summary>
        public static string DeviceFilter { get; set; } = "";

        public static string[] EnumDevices()
        {
            if (DDALib.Devices == null || !Directory.Exists(DDALib.Devices))
                return new string[0];
            return Directory.GetDirectories(DDALib.Devices).Select(Path.GetFileName).Where(name => name.StartsWith(DeviceFilter ?? "")).ToArray();
        }

        public static DDADevice CreateDevice(string name)
        {
            if (DDALib.Devices == null || string.IsNullOrEmpty(name))
                throw new DDAException("no device " + name + " (DDA_DEVICES not set or no name)");
            return new DDADevice(Path.Combine(DDALib.Devices, name));
        }
    }

    public class DDAOcrEventArgs : EventArgs
    {
        public byte[] Content { get; }
        public DDAOcrEventArgs(byte[] content) { Content = content; }
    }

    public class DDAMsrEventArgs : EventArgs
    {
        public byte[] Content { get; }
        public DDAMsrEventArgs(byte[] content) { Content = content; }
    }

    public class DDADeviceAttachStatusEventArgs : EventArgs
    {
        public bool Plugged { get; }
        public DDADeviceAttachStatusEventArgs(bool plugged) { Plugged = plugged; }
    }

    /// <summary>
    /// One device folder, watched every 100 ms by a background thread until Dispose.
    /// </summary>
    public class DDADevice : IDisposable
    {
        internal readonly string Folder;
        private volatile bool connected, disposed;

        public event EventHandler<DDAOcrEventArgs> OcrEvent;
        public event EventHandler<DDAMsrEventArgs> MsrEvent;
        public event EventHandler<DDADeviceAttachStatusEventArgs> PluggedEvent;

        public int NumberOfBuzzers => 1;

        internal DDADevice(string folder)
        {
            Folder = folder;
            new Thread(Watch) { IsBackground = true, Name = "DDA " + Path.GetFileName(folder) }.Start();
        }

        public void Connect()
        {
            if (!Directory.Exists(Folder))
                throw new DDAException("device not plugged: " + Folder);
            connected = true;
        }

        public void Disconnect() => connected = false;

        public bool IsConnected() => connected;

        public void Dispose() => disposed = true;

        private void Watch()
        {
            bool plugged = Directory.Exists(Folder);
            while (!disposed)
            {
                if (plugged != Directory.Exists(Folder))
                {
                    plugged = !plugged;
                    PluggedEvent?.Invoke(this, new DDADeviceAttachStatusEventArgs(plugged));
                }
                if (connected)
                {
                    byte[] ocr = Take("ocr"), msr = Take("msr");
                    if (ocr != null)
                        OcrEvent?.Invoke(this, new DDAOcrEventArgs(ocr));
                    if (msr != null)
                        MsrEvent?.Invoke(this, new DDAMsrEventArgs(msr));
                }
                Thread.Sleep(100);
            }
        }

        /// <summary>The bytes of the dropped file, which is removed; null when there is none.</summary>
        private byte[] Take(string name)
        {
            string path = Path.Combine(Folder, name);
            try
            {
                byte[] content = File.ReadAllBytes(path);
                File.Delete(path);
                return content;
            }
            catch (IOException)
            {
                return null;
            }
        }
    }

    public class DDABuzzer
    {
        private readonly DDADevice device;
        private readonly int index;

        public int HighTime { get; set; }
        public int LowTime { get; set; }
        public int Duration { get; set; }

        public DDABuzzer(DDADevice device, int index)
        {
            this.device = device;
            this.index = index;
        }

        /// <summary>Sounds the buzzer: one line "buzzer N high H low L duration D" in buzzer.log.</summary>
        public void UseBuzzer()
        {
            File.AppendAllText(Path.Combine(device.Folder, "buzzer.log"), $"buzzer {index} high {HighTime} low {LowTime} duration {Duration}\n");
        }
    }
}
