using System;

using Calrefen.EPass.Types;

namespace Calrefen.EPass
{
	public class Framework
	{
		/// <summary>
		/// single shared instance
		/// </summary>
		private static Framework instance;
		/// <summary>
		/// Created on first access and then kept, so every caller shares the same cached
		/// authentication modes and the same logging event.
		/// </summary>
		public static Framework Instance
		{
			get
			{
				if( instance == null )
				{
					instance = new Framework();
				}
				return instance;
			}
		}

        /// <summary>
        /// event notification for logging
        /// </summary>
        [Obsolete("Logging is handled API internally")]
        public event LoggingHandler logEvent;

        /// <summary>
        /// This method should no longer be used, please use InitializeFramework() instead.
        /// </summary>
        [Obsolete("This method should no longer be used, please use InitializeFramework() instead.")]
		public void InitializeFramework(LoggingOptions loggingOptions)
		{
			EPassFunctions.Instance.InitializeFramework(OnLogging, new LoggingOptions(), null);
			// Re-applies the modes cached by the properties, since modes set before initialization
			// only reach the native side here.
			EPassFunctions.Instance.SetTerminalAuthenticationMode(this.terminalAuthenticationMode);
			EPassFunctions.Instance.SetPassiveAuthenticationMode(this.passiveAuthenticationMode);
		}

        /// <summary>
        /// This method should no longer be used, please use InitializeFramework() instead.
        /// </summary>
        [Obsolete("This method should no longer be used, please use InitializeFramework() instead.")]
        public void InitializeFramework(LoggingOptions loggingOptions, ApiSettings settings)
        {
            EPassFunctions.Instance.InitializeFramework(OnLogging, new LoggingOptions(), settings);
            // Same re-application of the cached modes as in the other overloads.
            EPassFunctions.Instance.SetTerminalAuthenticationMode(this.terminalAuthenticationMode);
            EPassFunctions.Instance.SetPassiveAuthenticationMode(this.passiveAuthenticationMode);
        }

		/// <summary>
		/// initializes the framework
		/// </summary>
		public void InitializeFramework()
		{
			// Logging output arrives through OnLogging and is raised as logEvent.
			EPassFunctions.Instance.InitializeFramework(OnLogging ,new LoggingOptions(), null);
			// Re-applies the cached modes after initialization; the property setters skip
			// unchanged values, so this is where those values are sent.
			EPassFunctions.Instance.SetTerminalAuthenticationMode(this.terminalAuthenticationMode);
			EPassFunctions.Instance.SetPassiveAuthenticationMode(this.passiveAuthenticationMode);
		}

        public void InitializeFramework(ApiSettings settings)
        {
            EPassFunctions.Instance.InitializeFramework(OnLogging, new LoggingOptions(), settings);
            // Same re-application of the cached modes as above.
            EPassFunctions.Instance.SetTerminalAuthenticationMode(this.terminalAuthenticationMode);
            EPassFunctions.Instance.SetPassiveAuthenticationMode(this.passiveAuthenticationMode);
        }
		/// <summary>
		/// frees all resources after use
		/// </summary>
		public void FinalizeFramework()
		{
			EPassFunctions.Instance.FinalizeFramework();
		}

		public string[] GetPassportReaderList()
		{
			return EPassFunctions.Instance.GetPassportReaders();
		}

        /// <summary>
        /// Get an instance to operate with a passport object
        /// </summary>
		public Passport[] GetPassports(string Reader, ShareMode ShareMode)
		{
			// The third argument is always true for passports opened through this class.
			return EPassFunctions.Instance.GetPassports(Reader, ShareMode, true);
		}

		/// <summary>
		/// Get first passport of reader
		/// </summary>
		public Passport GetPassport(string Reader, ShareMode ShareMode)
		{
			Passport[] passports = GetPassports(Reader, ShareMode);
			// A null or empty result gives null; when several passports are found, only the first
			// is returned.
			if (passports != null && passports.Length > 0)
				return passports[0];
			return null;
		}

		/// <summary>
		/// Converts image to specified format.
		/// turns sourceImage into targetImage
		/// </summary>
		public BiometricImage ConvertImage( BiometricImage sourceImage, ImageFormat targetFormat )
		{
			// When the format already matches, the same instance is returned, not a copy. A null
			// sourceImage throws here.
			if (targetFormat == sourceImage.Format)
				return sourceImage;

			return EPassFunctions.Instance.ConvertImage(sourceImage, targetFormat);
		}

		/// <summary>
		/// Activates the antenna field of the reader.
		/// </summary>
		/// <returns>false if the antenna is already activated, else true</returns>
		public bool ActivateAntenna(string reader)
		{
			return ePass.Api.ActivateAntenna(reader);
		}

		/// <summary>
		/// Deactivates the antenna field of the reader.
		/// </summary>
		/// <returns>false if the antenna is already deactivated, else true</returns>
		public bool DeactivateAntenna(string reader)
		{
			return ePass.Api.DeactivateAntenna(reader);
		}

		/// <summary>
        /// event arguments for logging
        /// </summary>
		public class LoggingEventArgs : System.EventArgs
		{
			public readonly string LogMessage;
			internal LoggingEventArgs(string LogMessage)
			{
				this.LogMessage = LogMessage;
			}
		}

        /// <summary>
        /// delegate for logging events
        /// </summary>
        public delegate void LoggingHandler( object sender, LoggingEventArgs e );

        /// <summary>
        /// Overall PassiveAuthentication Mode. (Online/Offline, LDAP/CertificateStore)
        /// </summary>
        public PassiveAuthenticationMode PassiveAuthenticationMode
        {
            get { return this.passiveAuthenticationMode; }
            set
            {
                // Unchanged values are not forwarded. The call comes before the field update, so a
                // throwing call leaves the old mode cached.
                if (this.passiveAuthenticationMode != value)
                {
                    EPassFunctions.Instance.SetPassiveAuthenticationMode(value);
                    this.passiveAuthenticationMode = value;
                }
            }
        }

        private PassiveAuthenticationMode passiveAuthenticationMode;

        /// <summary>
        /// Overall TerminalAuthentication Mode. (Online/Offline, LDAP/CertificateStore)
        /// </summary>
        public TerminalAuthenticationMode TerminalAuthenticationMode
        {
            get { return this.terminalAuthenticationMode; }
            set
            {
                // Same order as the passive mode setter: forward first, then store.
                if (this.terminalAuthenticationMode != value)
                {
                    EPassFunctions.Instance.SetTerminalAuthenticationMode(value);
                    terminalAuthenticationMode = value;
                }
            }
        }

        private TerminalAuthenticationMode terminalAuthenticationMode;
        
        /// <summary>
        /// provides access to certificate store
        /// </summary>
        public CertificateStore CertStore
        {
            get { return CertificateStore.Instance; }
        }

		private void OnLogging(string message)
		{
			// Without subscribers, log messages are dropped.
			if (logEvent != null)
				logEvent(this, new LoggingEventArgs(message));
		}
    }
}
