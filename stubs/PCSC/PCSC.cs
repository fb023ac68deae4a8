// Stand-in for the PC/SC wrapper package `PCSC` (not served here), with only the members that SwipeDemo's
// ChipCardReader uses. It calls Debian's pcsc-lite client library, libpcsclite.so.1, whose DWORD and
// handle types are as wide as a pointer on Linux (hence IntPtr below).
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace PCSC
{
    public enum SCardScope { System = 2 }

    public enum SCardShareMode { Shared = 2 }

    public enum SCardProtocol { T0 = 1, T1 = 2, Any = 3 }

    /// <summary>
    /// Only these three codes have names here, while the library's SCardError names many more, so
    /// any other return code becomes an unnamed value of this enum.
    /// </summary>
    public enum SCardError
    {
        Success = 0,
        ProtocolMismatch = unchecked((int)0x8010000F),
        NoReadersAvailable = unchecked((int)0x8010002E),
    }

    public class PCSCException : Exception
    {
        public SCardError SCardError { get; }

        public PCSCException(SCardError error, string message) : base(message)
        {
            SCardError = error;
        }

        internal static void Check(int rc, string what)
        {
            if (rc != 0)
                throw new PCSCException((SCardError)rc, string.Format("{0} failed: 0x{1:X8}", what, rc));
        }
    }

    /// <summary>The protocol control blocks of pcsc-lite (SCARD_PCI_T0/T1) for Transmit.</summary>
    public static class SCardPCI
    {
        public static readonly IntPtr T0 = Symbol("g_rgSCardT0Pci");
        public static readonly IntPtr T1 = Symbol("g_rgSCardT1Pci");

        private static IntPtr Symbol(string name) => Native.dlsym(Native.dlopen(Native.Library, 1), name);
    }

    public class ReaderStatus
    {
        public byte[] Atr { get; internal set; }
    }

    public class SCardContext
    {
        public IntPtr Handle { get; private set; }

        public void Establish(SCardScope scope)
        {
            PCSCException.Check(Native.SCardEstablishContext((IntPtr)scope, IntPtr.Zero, IntPtr.Zero, out IntPtr handle), "SCardEstablishContext");
            Handle = handle;
        }

        public void Release()
        {
            PCSCException.Check(Native.SCardReleaseContext(Handle), "SCardReleaseContext");
        }

        /// <summary>The names of the connected readers; empty when there is none.</summary>
        public string[] GetReaders()
        {
            IntPtr length = IntPtr.Zero;
            int rc = Native.SCardListReaders(Handle, null, null, ref length);
            if (rc == (int)SCardError.NoReadersAvailable)
                return new string[0];
            PCSCException.Check(rc, "SCardListReaders");
            byte[] names = new byte[(long)length];
            PCSCException.Check(Native.SCardListReaders(Handle, null, names, ref length), "SCardListReaders");
            return Encoding.UTF8.GetString(names, 0, (int)length).Split(new[] { '\0' }, StringSplitOptions.RemoveEmptyEntries);
        }

        public ReaderStatus GetReaderStatus(string readerName)
        {
            var states = new[] { new Native.ReaderState { Reader = readerName, Atr = new byte[Native.MaxAtrSize] } };
            PCSCException.Check(Native.SCardGetStatusChange(Handle, IntPtr.Zero, states, (IntPtr)1), "SCardGetStatusChange");
            byte[] atr = new byte[(long)states[0].AtrLength];
            Array.Copy(states[0].Atr, atr, atr.Length);
            return new ReaderStatus { Atr = atr };
        }
    }

    public class SCardReader
    {
        private readonly SCardContext context;
        private IntPtr card;

        public SCardProtocol ActiveProtocol { get; private set; }

        public SCardReader(SCardContext context)
        {
            this.context = context;
        }

        /// <summary>Connects to the card in the reader, leaving any card connected before.</summary>
        public SCardError Connect(string readerName, SCardShareMode mode, SCardProtocol preferredProtocols)
        {
            if (card != IntPtr.Zero)
                Native.SCardDisconnect(card, IntPtr.Zero);
            int rc = Native.SCardConnect(context.Handle, readerName, (IntPtr)mode, (IntPtr)preferredProtocols, out card, out IntPtr protocol);
            ActiveProtocol = (SCardProtocol)(int)protocol;
            return (SCardError)rc;
        }

        /// <summary>Sends an APDU; receiveBuffer is cut to the length of the answer.</summary>
        public SCardError Transmit(IntPtr sendPci, byte[] sendBuffer, ref byte[] receiveBuffer)
        {
            IntPtr length = (IntPtr)receiveBuffer.Length;
            int rc = Native.SCardTransmit(card, sendPci, sendBuffer, (IntPtr)sendBuffer.Length, IntPtr.Zero, receiveBuffer, ref length);
            if (rc == 0)
                Array.Resize(ref receiveBuffer, (int)length);
            return (SCardError)rc;
        }
    }

    internal static class Native
    {
        internal const string Library = "libpcsclite.so.1";
        internal const int MaxAtrSize = 33;

        [StructLayout(LayoutKind.Sequential)]
        internal struct ReaderState
        {
            [MarshalAs(UnmanagedType.LPStr)] public string Reader;
            public IntPtr UserData, CurrentState, EventState, AtrLength;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = MaxAtrSize)] public byte[] Atr;
        }

        [DllImport(Library)] internal static extern int SCardEstablishContext(IntPtr scope, IntPtr reserved1, IntPtr reserved2, out IntPtr context);
        [DllImport(Library)] internal static extern int SCardReleaseContext(IntPtr context);
        [DllImport(Library)] internal static extern int SCardListReaders(IntPtr context, string groups, byte[] readers, ref IntPtr length);
        [DllImport(Library)] internal static extern int SCardGetStatusChange(IntPtr context, IntPtr timeout, [In, Out] ReaderState[] states, IntPtr count);
        [DllImport(Library)] internal static extern int SCardConnect(IntPtr context, string reader, IntPtr shareMode, IntPtr protocols, out IntPtr card, out IntPtr activeProtocol);
        [DllImport(Library)] internal static extern int SCardDisconnect(IntPtr card, IntPtr disposition);
        [DllImport(Library)] internal static extern int SCardTransmit(IntPtr card, IntPtr sendPci, byte[] send, IntPtr sendLength, IntPtr receivePci, byte[] receive, ref IntPtr receiveLength);
        [DllImport("libdl.so.2")] internal static extern IntPtr dlopen(string file, int mode);
        [DllImport("libdl.so.2")] internal static extern IntPtr dlsym(IntPtr handle, string name);
    }
}
