using Calrefen.ePassInternal;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Calrefen.ePass
{

	internal class ePassEventArgs : EventArgs
	{
		private PropertyObject _obj;

		internal ePassEventArgs(IntPtr handle)
		{
			// Wraps the native map handle passed with a callback; the false flag is handed to
			// PropertyObject together with a handle that this class does not create.
			_obj = new PropertyObject(handle, ItemType.Map, false);
		}

		public PropertyObject Object { get { return _obj; } }
  }

	/// <summary>
	/// Static class containing all API functions as static member
	/// of the ePass API.
	/// </summary>
	public sealed class Api
	{
		#region "Members & Constructors"
		public const string READER_ANY = "Any";
		public const string READER_ANYCL = "AnyCL";
		public const string READER_ANYCT = "AnyCT";
		public const string READER_NONE = "None";
		#endregion

		#region "Functional methods"

		/// <summary>
		/// Initialize the ePasslet suite . Call this method to start a session enabling to use
		/// the ePasslet suite. Further calls to Initialize are ignored until a call to Terminate()
		/// </summary>
		/// <exception cref="ePassException">An <see cref="ePassException"/> is thrown when an API error occurs</exception>
		public static void Initialize()
		{
			// Preload runs before the first native entry point is called.
			ePassNative.Preload();
			ePassNative.AssertApi3(ePassNative.ePassInitialize());
		}

		/// <summary>
		/// Terminates the ePasslet suite.
		/// </summary>
		public static void Terminate()
		{
			// Custom callback proxies are disposed and dropped before the suite shuts down, so
			// none stay registered once it terminates.
			foreach(var pItem in _CustInterfaceStore)
			{
				if (pItem.Value != null) pItem.Value.Dispose();
			}
			_CustInterfaceStore.Clear();
			ePassNative.AssertApi3(ePassNative.ePassTerminate());
		}

		/// <summary>
		/// Set rules to identify the type of the documen (ID1,ID2,ID3,MRP) from
		/// the MRZ. Normally this is set automatically with the first call to ePass::Api::Initialize()
		/// depending on the settings of the master app (LanguageRestriction). This is useful when
		/// using a different language or the master app does not specify the
		/// correct language settings.
		/// If the MRZ doesn't satisfy all the constraints defined by the <paramref name="mrzrules"/>,
		/// detection ends with an error.
		/// The <paramref name="mrzrules"/> can either be a path to either a *.mrz-file or
		/// the contents of an *.mrz-file itself. The mrz-file contains key value pairs
		/// and the values are checked against regular epressions.
		/// <list type="table">
		/// <listheader>
		///		<description>Key</description>
		///		<description>Value</description>
		/// </listheader>
		/// <item>
		///		<term>ID1Line1Regex</term>
		///		<description>Regex for the first line of an ID1 MRZ</description>
		/// </item>
		/// <item>
		///		<term>ID1Line2Regex</term>
		///		<description>Regex for the second line of an ID1 MRZ</description>
		/// </item>
		/// <item>
		///		<term>ID1Line3Regex</term>
		///		<description>Regex for the third line of an ID1 MRZ</description>
		/// </item>
		/// <item>
		///		<term>ID2Line1Regex</term>
		///		<description>Regex for the first line of an ID2 MRZ</description>
		/// </item>
		/// <item>
		///		<term>ID2Line2Regex</term>
		///		<description>Regex for the second line of an ID2 MRZ</description>
		/// </item>
		/// <item>
		///		<term>ID3Line1Regex</term>
		///		<description>Regex for the first line of an ID3 MRZ</description>
		/// </item>
		/// <item>
		///		<term>ID3Line2Regex</term>
		///		<description>Regex for the second line of an ID3 MRZ</description>
		/// </item>
		/// <item>
		///		<term>MRPLine1Regex</term>
		///		<description>Regex for the first line of an MRP</description>
		/// </item>
		/// <item>
		///		<term>MRPLine2Regex</term>
		///		<description>Regex for the second line of an MRP</description>
		/// </item>
		/// </list>
		/// Lines should always consist of capital characters A to Z, <,< 0-9 and italic 7. Unknown values are represented as ?.
		///  Specify all possible number or character combinations
		/// in the regular expression (even 'a' to 'z' mustn't be defined) to have
		/// rules for wrongly inserted character. Misguided zeros instead of upper 'O's
		/// should be accepted by all variants since the reader can't
		/// distinguish between them (look similar), same for italic sevens ('7') instead of 'L's and vice-versa.
		/// </summary>
		public static void SetMrzRules(string mrzrules)
		{
			ePassNative.AssertApi3(ePassNative.ePassSetMrzRules(mrzrules));
		}

		/// <summary>
		/// Waits until the state of the reader changes or a specified timespan has elapsed.
		/// </summary>
		/// <param name="readername">The reader to watch for state changes</param>
		/// <param name="oldstate">The oldstate to compare against the actual state</param>
		/// <param name="timeout">The time in <b>milliseconds</b> to wait for the state to change</param>
		/// <returns>The new <see cref="ReaderState"/> of the reader</returns>
		/// <exception cref="InvalidOperationException">If a GetCardReaderState is already running in another thread</exception>
		/// <exception cref="ePassException">If an error occured</exception>
		public static ReaderState GetReaderState(string readername, ReaderState oldstate, int timeout)
		{
			// Blocks the calling thread for up to timeout milliseconds.
			return ePassNative.ePassGetReaderStateChanged(readername, oldstate, timeout);
		}

		/// <summary>
		/// Waits until a passport gets placed or a specified timespan has elapsed.
		/// </summary>
		/// <param name="readername">The reader to watch for passports placed</param>
		/// <param name="timeout">The time in <b>milliseconds</b> to wait for a passport to be placed</param>
		/// <returns>The name of the reader on which the passport was detected</returns>
		public static string WaitForPassport(string readername, int timeout)
		{
			// Caller-side buffer of 255 characters; length is passed by reference so the native
			// side can report the size it needs or used.
			int length = 255;
			StringBuilder sb = new StringBuilder(length);
			ePassNative.AssertApi3(ePassNative.ePassWaitForPassport(readername, timeout, sb, ref length));
			return sb.ToString();
		}

		/// <summary>
		/// Enumerates all connected reader connections
		/// </summary>
		/// <param name="filter">Readername filter which names should match or a static readername filter type</param>
		/// <returns>A list of names which are matched by the filter</returns>
		public static IEnumerable<string> Readers(string filter = READER_ANY)
		{
			List<string> list = new List<string>();

			// The native enumerator runs the callback synchronously once per reader and fills the
			// list before it returns.
			ePassNative.AssertApi3(
			ePassNative.ePassEnumerateReader(
						filter,
						(ctx, reader) => { list.Add(reader); },
						IntPtr.Zero)
			);
			// Because this is an iterator, nothing is enumerated until the caller starts
			// iterating, and a native error surfaces at that point rather than at the call.
			foreach (string pItem in list) yield return pItem;
		}

		/// <summary>
		/// Provides access to the settings interface of the ePasslet suite.
		/// </summary>
		public static SettingsObject Settings
		{
			get
			{
				// Created on first access and then reused.
				if (_settings == null)
					_settings = new SettingsObject();
				return _settings;
			}
		}
		#endregion

		#region "Reader Sending/Receiving methods"

		/// <summary>
		/// Activates the antenna field on the specified card reader.
		/// </summary>
		/// <param name="reader">A valid readername</param>
		/// <returns>false if the antenna is already activated, else true</returns>
		public static bool ActivateAntenna(string reader)

		{
			// Any non-zero native code becomes false; it is never raised as an exception.
			return ePassNative.EPassActivateAntenna(reader) == 0;
		}

		/// <summary>
		/// Deactivates the antenna field on the specified card reader.
		/// </summary>
		/// <param name="reader">A valid readername</param>
		/// <returns>false if the antenna is already deactivated, else true</returns>
		public static bool DeactivateAntenna(string reader)
		{
			return ePassNative.EPassDeactivateAntenna(reader) == 0;
		}

		/// <summary>
		/// Sends a binary passport specific command on the specified reader The card has to be activated before using <see cref="ActivateAntenna"/>
		/// </summary>
		/// <param name="reader">A valid readername</param>
		/// <param name="apdu">ISO7816 apdu command</param>
		/// <returns>ISO7816 rapdu result</returns>
		public static string SendAPDU(string reader, byte[] apdu)
		{
			IntPtr ptr = new IntPtr();
			// Throws NullReferenceException on a null apdu because Length is read here.
			int res = ePassNative.EPassSendAPDU(reader, apdu, apdu.Length, out ptr);
			string response = null;
			// On a native failure null is returned; on success with no response pointer an empty
			// string is returned.
			if (res == 0)
			{
				response = ptr != IntPtr.Zero ? System.Runtime.InteropServices.Marshal.PtrToStringAnsi(ptr) : "";
			}
			// The native buffer is released whether or not the call succeeded; the return code of
			// this release is ignored.
			ePassNative.EPassFree(ptr);
			return response;
		}
		#endregion

		#region "Logging"
		private static SettingsObject _settings = null;
		private static CustomLogging _UserLogFunc = null;
		/// <summary>
		/// Held in a static field so the delegate handed to native code stays reachable and is not
		/// collected while native code still holds it.
		/// </summary>
		private static ePassNative.ePassLoggingFunction _proxyLogging = _proxyLoggingFunc;

		/// <summary>
		/// "C native" proxy logging function to wrap user supplied <see cref="CustomLogging"/>
		/// object which is used to pass the given <b>logmessage</b> to the delegate of the corresponding
		/// <b>logLevel</b>.
		/// </summary>
		/// <param name="level">log level</param>
		/// <param name="logmessage">log message</param>
		private static void _proxyLoggingFunc(LogLevel level, string logmessage)
		{
			// Forwards to the user delegate only while one is set, so a message that arrives
			// during reset is dropped.
			if (_UserLogFunc != null)
				_UserLogFunc(level, logmessage);
		}

		/// <summary>
		/// Set a custom logging object by passing a <see cref="CustomLogging"/> and a <see cref="LogLevel"/> to
		/// this function. The given log level is calculated on every logging event to call the correct
		/// delegate. Pass null to reset the custom logging object and turn logging off.
		/// </summary>
		/// <param name="level">log level</param>
		public static void SetCustomLogging(LogLevel level, CustomLogging customLogging)
		{
			if (customLogging == null)
			{
				// Native logging is unregistered before the managed delegate is cleared, so the
				// proxy never runs against a half-reset state.
				ePassNative.AssertApi3(ePassNative.ePassRegisterLogging(LogLevel.None, null));
				_UserLogFunc = null;
			}
			else
			{
				// The user delegate is stored before registration so that the first native log
				// message already finds it.
				_UserLogFunc = customLogging;
				ePassNative.AssertApi3(ePassNative.ePassRegisterLogging(level, _proxyLogging));
			}
		}

		/// <summary>
		/// Start logging into a per thread string with log level <paramref name="level"/>
		/// If a logging object is present, this function has no effect.
		/// </summary>
		/// <param name="level">log level</param>
		public static void ThreadStartLogging(LogLevel level, bool prettystr = false)
		{
			ePassNative.AssertApi3(ePassNative.ePassThreadStartLogging(level, prettystr ? 1 : 0));
		}

		/// <summary>
		/// Stop logging into the threads string buffer an return the log as a string.
		/// </summary>
		/// <returns>the logging output</returns>
		public static string ThreadGetLoggingText()
		{
			int length = 0;

			// The first call passes no buffer to ask for the needed length; PropertyNotFound means
			// no per-thread log exists, and null is returned.
			if (ePassNative.AssertApi3(ePassNative.ePassThreadGetLoggingText(null, ref length), Result.PropertyNotFound))
				return null;
			// Second call fills a buffer sized from the length reported by the first call.
			StringBuilder sb = new StringBuilder(length);
			ePassNative.AssertApi3(ePassNative.ePassThreadGetLoggingText(sb, ref length));
			return sb.ToString();
		}
		#endregion

		#region "Custom Interface"

		private static CustomInterfaceStore _CustInterfaceStore = new CustomInterfaceStore(IntPtr.Zero);

		public static void SetCustomFunction(CustomInterfaceType type, CustomFunction function)
		{
			// Any existing proxy for this type is disposed before it is replaced or removed, so at
			// most one live proxy exists per type.
			if (_CustInterfaceStore.ContainsKey(type)) _CustInterfaceStore[type].Dispose();
			if (function == null)
			{
				if (_CustInterfaceStore.ContainsKey(type)) _CustInterfaceStore.Remove(type);
			}
			else
			{
				_CustInterfaceStore[type] = new ProxyItem(IntPtr.Zero, type, function);
			}
		}

		/// <summary>
		/// Clears a callback type: disposes and removes its proxy, and does nothing when none is
		/// set.
		/// </summary>
		private static void _SetCustomInterface(CustomInterfaceType type)
		{
			if (_CustInterfaceStore.ContainsKey(type))
			{
				_CustInterfaceStore[type].Dispose();
				_CustInterfaceStore.Remove(type);
			}
		}

		private static void _SetCustomInterface(CustomInterfaceType type, ProxyItemBase proxyitem)
		{
			// Sets a callback type; the Set methods clear it first, since a new proxy registers
			// itself natively when it is made and the old one's Dispose would clear that.
			if (_CustInterfaceStore.ContainsKey(type)) _CustInterfaceStore[type].Dispose();
			_CustInterfaceStore[type] = proxyitem;
		}

		public static void SetCustomDataGrabber(CustomDataGrabber function)
		{
			_SetCustomInterface(CustomInterfaceType.Grabber_Data);
			if (function != null) _SetCustomInterface(CustomInterfaceType.Grabber_Data, new DataGrabberProxyItem(IntPtr.Zero, function));
		}

		public static void SetCustomValidationGrabber(CustomValidationGrabber function)
		{
			_SetCustomInterface(CustomInterfaceType.Grabber_Validation);
			if (function != null) _SetCustomInterface(CustomInterfaceType.Grabber_Validation, new ValidationGrabberProxyItem(IntPtr.Zero, function));
		}

		public static void SetCustomProgressReporter(CustomProgressReporter function)
		{
			_SetCustomInterface(CustomInterfaceType.Perform_Progress);
			if (function != null) _SetCustomInterface(CustomInterfaceType.Perform_Progress, new PerformProgressProxyItem(IntPtr.Zero, function));
		}

		public static void SetCustomPACESelectHandler(CustomPACESelectHandler function)
		{
			_SetCustomInterface(CustomInterfaceType.PACE_Select);
			if (function != null) _SetCustomInterface(CustomInterfaceType.PACE_Select, new PACESelectProxyItem(IntPtr.Zero, function));
		}

		public static void SetCustomCASelectHandler(CustomCASelectHandler function)
		{
			_SetCustomInterface(CustomInterfaceType.CA_Select);
			if (function != null) _SetCustomInterface(CustomInterfaceType.CA_Select, new CASelectProxyItem(IntPtr.Zero, function));
		}

		public static void SetCustomTAGetCertChainHandler(CustomTAGetCertChainHandler function)
		{
			_SetCustomInterface(CustomInterfaceType.TA_GetCertChain);
			if (function != null) _SetCustomInterface(CustomInterfaceType.TA_GetCertChain, new TAGetCertChainProxyItem(IntPtr.Zero, function));
		}

		public static void SetCustomTASignChallengeHandler(CustomTASignChallengeHandler function)
		{
			_SetCustomInterface(CustomInterfaceType.TA_SignChallenge);
			if (function != null) _SetCustomInterface(CustomInterfaceType.TA_SignChallenge, new TASignChallengeProxyItem(IntPtr.Zero, function));
		}

		public static bool HasCustomFunction(CustomInterfaceType type)
		{
			return _CustInterfaceStore.ContainsKey(type);
		}
		#endregion
		#region "Vendor legacy"
		/// <summary>
		/// Sends a vendor command to all connected readers in the one single parameter version
		/// </summary>
		/// <param name="cmd">Vendor Command Identifier</param>
		/// <returns>Returns false if one of the connected devices does not support this command</returns>
		public static bool SendVendorCommand(VendorCommand cmd)
		{
			// The reader list is taken once up front, so readers attached mid-loop are not
			// included.
			var devices = Readers(READER_ANY).ToList();
			bool supported = true;
			foreach (var device in devices)
			{
				// Each reader gets a fresh 256-byte buffer; any response data is discarded.
				int bufferCap = 256;
				byte[] buffer = new byte[bufferCap];
				// A reader reporting NoSupportedDevice makes the result false; the remaining
				// readers still receive the command.
				if (ePassNative.AssertApi3(ePassNative.ePassSendVendorCommand(device, cmd, buffer, ref bufferCap), Result.NoSupportedDevice))
				{
					supported = false;
				}
			}
			return supported;
		}

		/// <summary>
		/// Sends a vendor command to all connected readers in the two
		/// parameter version.
		/// </summary>
		/// <param name="identifier">Card reader name or identifier</param>
		/// <param name="cmd">Vendor Command Identifier</param>
		/// <returns>Returns true whether the vendor comand is supported or not</returns>
		public static bool SendVendorCommand(string identifier, VendorCommand cmd)
		{
			// A zero capacity and null buffer send the command while expecting no response data.
			int bufferCap = 0;
			return !ePassNative.AssertApi3(ePassNative.ePassSendVendorCommand(identifier, cmd, null, ref bufferCap), Result.NoSupportedDevice);
		}

		/// <summary>
		/// Sends a vendor command to all connected readers in the two
		/// parameter version. Returns an array containing the result of the vendor command
		/// </summary>
		/// <param name="identifier">Card reader name or identifier</param>
		/// <param name="cmd">Vendor Command Identifier</param>
		/// <returns>Returns an array containing the result or null if not supported</returns>
		public static byte[] SendVendorCommandResult(string identifier, VendorCommand cmd)
		{
			int bufferCap = 256;
			byte[] buffer = new byte[bufferCap];
			if (ePassNative.AssertApi3(ePassNative.ePassSendVendorCommand(identifier, cmd, buffer, ref bufferCap), Result.NoSupportedDevice))
				return null;
			// bufferCap comes back as the byte count written; only that prefix is returned, for
			// example 4 bytes out of the 256 allocated.
			return buffer.Take(bufferCap).ToArray();
		}

		/// <summary>
		/// Sends a vendor command to all connected readers in the two
		/// parameter version. Returns the result of a vendor command as a string
		/// </summary>
		/// <param name="identifier">Card reader name or identifier</param>
		/// <param name="cmd">Vendor Command Identifier</param>
		/// <returns>Returns the result as a string, whether the vendor command is supported or not</returns>
		public static string SendVendorCommandResultString(string identifier, VendorCommand cmd)
		{
			byte[] buffer = SendVendorCommandResult(identifier, cmd);
			// An unsupported command gives a null buffer, and so null.
			return buffer == null ? null : Encoding.ASCII.GetString(buffer);
		}

		/// <summary>
		/// Sends a vendor command to all connected readers in the two
		/// parameter version. Returns the result of a vendor command as an int
		/// </summary>
		/// <param name="identifier">Card reader name or identifier</param>
		/// <param name="cmd">Vendor Command Identifier</param>
		/// <returns>Returns the result as an int, whether the vendor command is supported or not</returns>
		public static int SendVendorCommandResultInt(string identifier, VendorCommand cmd)
		{
			byte[] buffer = SendVendorCommandResult(identifier, cmd);
			int value = 0;
			// Decodes big-endian: bytes 01 02 give 258. Anything past four bytes shifts the high
			// bytes out of the int, and a null buffer (unsupported command) gives 0.
			for (var i = 0; i < buffer?.Length; i++)
			{
				value = (value << 8) + buffer[i];
			}
			return value;
		}

		/// <summary>
		/// Gets the firmware version of a card reader
		/// </summary>
		/// <param name="identifier">Card reader name or identifier</param>
		/// <returns>Returns the firmware version as a string</returns>
		public static string GetFirmwareVersion(string identifier)
		{
			return SendVendorCommandResultString(identifier, VendorCommand.GetFirmwareVersion);
		}

		/// <summary>
		/// Gets the bitrate on which the cards will be connected
		/// </summary>
		/// <param name="identifier">Card reader name or identifier</param>
		/// <returns>the bitrate</returns>
		public static Bitrate GetBitrate(string identifier)
		{
			return (Bitrate)SendVendorCommandResultInt(identifier, VendorCommand.BitrateGet);
		}

		/// <summary>
		/// Sets the bitrate on which the cards will be connected.
		/// </summary>
		/// <param name="identifier">Card reader name or identifier</param>
		public static void SetBitrate(string identifier, Bitrate bitrate)
		{
			// Values not covered by these cases are ignored, and support failures from
			// SendVendorCommand are not reported.
			switch (bitrate)
			{
				case Bitrate.B106:
					SendVendorCommand(identifier, VendorCommand.BitrateSet106);
					break;
				case Bitrate.B212:
					SendVendorCommand(identifier, VendorCommand.BitrateSet212);
					break;
				case Bitrate.B424:
					SendVendorCommand(identifier, VendorCommand.BitrateSet424);
					break;
				case Bitrate.B848:
					SendVendorCommand(identifier, VendorCommand.BitrateSet848);
					break;
			}
		}

		/// <summary>
		/// Activates or Deactivates the antenna
		/// </summary>
		/// <param name="identifier">Card reader name or identifier</param>
		public static void SetAntennaStatus(string identifier, bool activate)
		{
			if (activate) SendVendorCommand(identifier, VendorCommand.AntennaActivate);
			else SendVendorCommand(identifier, VendorCommand.AntennaDeactivate);
		}

		/// <summary>
		/// Activates or Deactivates the antenna of all card readers.
		/// </summary>
		public static void SetAntennaStatus(bool activate)
		{
			if (activate) SendVendorCommand(VendorCommand.AntennaActivate);
			else SendVendorCommand(VendorCommand.AntennaDeactivate);
		}


		/// <summary>
		/// Gets the antennas field status
		/// </summary>
		/// <param name="identifier">Card reader name or identifier</param>
		/// <returns>true if the antennas field ist activated otherwise false</returns>
		public static bool GetAntennaStatus(string identifier)
		{
			int value = SendVendorCommandResultInt(identifier, VendorCommand.AntennaGet);
			// Only 0 to 3 are accepted; anything else is raised as a failure, and any non-zero
			// value counts as active.
			if (value < 0 || value > 3)
				ePassNative.AssertApi3(Result.Failed);
			return value > 0;
		}
		
		#endregion
	}
}
