using Calrefen.ePassInternal;

namespace Calrefen.ePass
{
	public class SessionInfo : MapObject
	{
		internal SessionInfo(PropertyInfo info)
			: base(info)
		{
		}

		/// <summary>
		/// Returns the ePasslet suite application selected.
		/// </summary>
		public ApplicationType AppSelected
		{
			get
			{
				// Value is read unconditionally, so this getter throws InvalidOperationException
				// when the session map has no "AppSelected" entry; the stored integer is cast
				// straight to ApplicationType without range checking.
				return (ApplicationType)GetInt("AppSelected").Value;
			}
		}

		/// <summary>
		/// Returns the authentication type that failed
		/// </summary>
		public AuthenticationType AuthFailed
		{
			get
			{
				// Same as AppSelected: a missing "AuthFailed" entry throws instead of mapping to a
				// default enum value.
				return (AuthenticationType)GetInt("AuthFailed").Value;
			}
		}

		/// <summary>
		/// Returns the last supported authentication type that has been successfully performed
		/// </summary>
		public AuthenticationType AuthSucceeded
		{
			get
			{
				// A missing "AuthSucceeded" entry throws here; any integer, even one with no
				// matching AuthenticationType member, is cast through unchanged.
				return (AuthenticationType)GetInt("AuthSucceeded").Value;
			}
		}

		/// <summary>
		/// returns the number of present datagroups
		/// </summary>
		public int? PresentDatagroups
		{
			// Stays nullable, so an absent entry reads as null rather than zero.
			get { return GetInt("PresentDatagroups"); }
		}

		/// <summary>
		/// returns the list of dg numbers that are present
		/// </summary>
		public string PresentDatagroupList
		{
			get { return GetString("PresentDatagroupList"); }
		}

		public string ReaderConnected
		{
			get { return GetString("ReaderConnected"); }
		}

		public string UsedKey
		{
			get { return GetString("UsedKey"); }
		}

		/// <summary>
		/// Maps the suite's status text onto PerformResult: null or empty means the step never ran,
		/// only the exact, case-sensitive "Succeeded" and "Failed" are recognised, and any other
		/// text becomes Unknown.
		/// </summary>
		private PerformResult _to_PerformResult(string result)
		{
			if (string.IsNullOrEmpty(result)) return PerformResult.NotPerformed;
			else if (result == "Succeeded") return PerformResult.Succeeded;
			else if (result == "Failed") return PerformResult.Failed;
			else return PerformResult.Unknown;
		}

		/// <summary>
		/// returns the status of chip authentication
		/// </summary>
		public PerformResult ChipAuthentication
		{
			get { return _to_PerformResult(GetString("CA")); }
		}

		/// <summary>
		/// returns the status of active authentication
		/// </summary>
		public PerformResult ActiveAuthentication
		{
			get { return _to_PerformResult(GetString("AA")); }
		}

		/// <summary>
		/// returns the status of terminal authentication
		/// </summary>
		public PerformResult TerminalAuthentication
		{
			get { return _to_PerformResult(GetString("TA")); }
		}

		/// <summary>
		/// returns the status of passive authentication (SOD verification)
		/// </summary>
		public PerformResult PassiveAuthentication
		{
			get { return _to_PerformResult(GetString("PA")); }
		}

		/// <summary>
		/// returns the status of PACE
		/// </summary>
		public PerformResult PACE
		{
			get { return _to_PerformResult(GetString("PACE")); }
		}

		/// <summary>
		/// returns the status of BAC
		/// </summary>
		public PerformResult BAC
		{
			get { return _to_PerformResult(GetString("BAC")); }
		}

		/// <summary>
		/// returns the status of BAP
		/// </summary>
		public PerformResult BAP
		{
			get { return _to_PerformResult(GetString("BAP")); }
		}

		/// <summary>
		/// returns the status of PACE-CAM
		/// </summary>
		public PerformResult PACECAM
		{
			get { return _to_PerformResult(GetString("PACECAM")); }
		}

		/// <summary>
		/// returns the raw rapdu of a cryptographic operation
		/// </summary>
		public int? CryptographicError
		{
			// Null when the suite recorded no cryptographic error.
			get { return GetInt("CryptographicError"); }
		}

		/// <summary>
		/// returns the number of lost/retryied connections
		/// </summary>
		public int? Reconnections
		{
			get { return GetInt("Reconnections"); }
		}

		/// <summary>
		/// returns the list of readers tried
		/// </summary>
		public ListObject TriedReaders
		{
			get { return GetListObject("TriedReaders"); }
		}
	}
}
