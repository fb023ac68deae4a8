using Calrefen.EPass.Certificates;
using Calrefen.EPass.Types;
using System;
using System.Collections.Generic;

namespace Calrefen.EPass
{
    /// <summary>
    /// This class represents a connection to an ePassport. It can be used to read DataGroups, images and other information from the ePassport chip.
    /// </summary>
    public class Passport
    {
        /// <summary>
        /// Serialises Release, which can run on a caller's thread and on the finalizer thread at
        /// once, so the native handle is freed at most once.
        /// </summary>
        private object lockRelease = new object();
        private IntPtr handle = IntPtr.Zero;
        private string identifier;
        private string readerName;
        /// <summary>
        /// Starts as Shared until Initialize stores the requested mode. default(ShareMode) would be
        /// Exclusive, so this initializer sets the effective default.
        /// </summary>
        private ShareMode shareMode = ShareMode.Shared;

        private bool useShortIdentifiers = true;

        private PassportInformation passportinformation = null;

        /// <summary>
        /// Each cache below is filled by the first call that returns without throwing. This class
        /// never clears it, neither in Release nor after a later authentication, so a result read
        /// before authentication is kept for the life of the object.
        /// </summary>
        private Dictionary<FileType, int[]> datagroupListCache;

        /// <summary>
        /// Values are the arrays handed out to callers, not copies.
        /// </summary>
        private Dictionary<int, byte[]> datagroupDataCache;

        private Dictionary<FileType, byte[]> fileDataCache;

        private Dictionary<FileType, FileAuthenticationResults> fileAuthenticationResultsCache;

        private Dictionary<FileType, RawCertificate> documentCertificatesCache;

        private Dictionary<int, AuthenticationResult> datagroupHashResultsCache;

        private Dictionary<int, string> mrzCache;

        private Dictionary<int, BiometricImage[]> imagesCache;

        internal Passport(string Id, string ReaderName)
        {
            readerName = ReaderName;
            // A null or empty Id becomes the four-character string "null", so ToString never
            // returns null or an empty string. For example, Id "" yields "null".
            identifier = Id != null && Id != "" ? Id : "null";

            documentCertificatesCache = new Dictionary<FileType, RawCertificate>();
            datagroupListCache = new Dictionary<FileType, int[]>();
            datagroupDataCache = new Dictionary<int, byte[]>();
            fileDataCache = new Dictionary<FileType, byte[]>();
            fileAuthenticationResultsCache = new Dictionary<FileType, FileAuthenticationResults>();

            datagroupHashResultsCache = new Dictionary<int, AuthenticationResult>();
            mrzCache = new Dictionary<int, string>();
            imagesCache = new Dictionary<int, BiometricImage[]>();

            passportinformation = null;
        }

        /// <summary>
        /// Finalizes an instance of the <see cref="Passport"/> class.
        /// </summary>
        ~Passport()
        {
            // Nothing may escape here, because an unhandled exception on the finalizer thread ends
            // the process.
            try
            {
                Release();
            }
            catch (Exception)
            { }
        }

        internal IntPtr Handle
        {
            get { return handle; }
            set { handle = value; }
        }

        #region public properties
        internal string Identifier
        {
            get { return this.identifier; }
        }

        /// <summary>
        /// Gets the share mode.
        /// </summary>
        /// <value>The share mode.</value>
        public ShareMode ShareMode
        {
            get { return shareMode; }
        }

        internal bool UseShortIdentifiers
        {
            get { return useShortIdentifiers; }
        }
        #endregion

        #region public methods

        /// <summary>
        /// Initialize the passport with the specified <see cref="ShareMode"/>.
        /// </summary>
        /// <param name="shareMode">The share mode.</param>
        public void Initialize(ShareMode shareMode)
        {
            // Set before the native call, so the object passed to InitializePassport already
            // carries the requested mode.
            this.shareMode = shareMode;
            EPassFunctions.Instance.InitializePassport(this);
        }

        /// <summary>
        /// Release the passport.
        /// </summary>
        public void Release()
        {
            Release(DisconnectMode.LeaveCard);
        }

        /// <summary>
        /// Release the passport and disconnect the chip with the given mode.
        /// </summary>
        /// <param name="disconnectMode">What happens to the card on disconnect.</param>
        public void Release(DisconnectMode disconnectMode)
        {
            try
            {
                lock (lockRelease)
                {
                    // Zero means nothing is open or it was already freed. Skipping Free then makes
                    // repeated Release calls, including the one from the finalizer, do nothing.
                    if (this.Handle != IntPtr.Zero)
                    {
                        EPassFunctions.Instance.FreePassport(this.Handle, disconnectMode);
                    }

                    // Cleared inside the lock so a later Release cannot free the same handle
                    // again.
                    Handle = IntPtr.Zero;
                }
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Gets the <see cref="PassportInformation"/> of the passport
        /// </summary>
        /// <value>The passport information.</value>
        public PassportInformation PassportInformation
        {
            get
            {
                // Only a non-null result is kept. If GetPassportInformation returns null, the next
                // access calls it again.
                if (passportinformation == null)
                {
                    passportinformation = EPassFunctions.Instance.GetPassportInformation(this);
                }
                return passportinformation;
            }
        }

        /// <summary>
        /// Gets the Answert To Reset (ATR) from the passport chip.
        /// </summary>
        /// <returns>The answer to reset as hex string representation.</returns>
        public string GetATR()
        {
            return EPassFunctions.Instance.GetATR(this);
        }

        /// <summary>
        /// Sets the maximum APDU size that is used for communication with the chip. Be aware that not all readers or chips are able to communicate with any size,
        /// so it might be you have to set it to the max size of your reader or the chip.
        /// </summary>
        /// <param name="size">The size.</param>
        public void SetMaxAPDUSize(int size)
        {
            EPassFunctions.Instance.SetMaxAPDUSize(this, size);
        }

        /// <summary>
        /// Gets the maximum APDU size. Maximum size is determined by the reader and the chip. The size returned by this method might be lower than the internal buffer of the API.
        /// </summary>
        /// <returns></returns>
        public int GetMaxAPDUSize()
        {
            return EPassFunctions.Instance.GetMaxAPDUSize(this);
        }

        /// <summary>
        /// Gets the datagroups that are contained in the given file.
        /// <note>This method may fail if no authentication where performed before and the datagroup list is stored within the common data file (EF.COM).</note>
        /// </summary>
        /// <param name="file">The file.</param>
        /// <returns>The datagroup numbers.</returns>
        public int[] GetDatagroups(FileType file)
        {
            // If the read throws, nothing is cached and a later call tries again. A list that was
            // returned, empty or not, is kept.
            if (!datagroupListCache.TryGetValue(file, out int[] datagroupList))
            {
                datagroupList = EPassFunctions.Instance.GetDataGroups(this, file);
                datagroupListCache.Add(file, datagroupList);
            }

            return datagroupList;
        }

        /// <summary>
        /// Reads the data of the given datagroup.
        /// </summary>
        /// <param name="datagroupNumber">The datagroup number.</param>
        /// <returns>The data from the chip.</returns>
        public byte[] ReadDatagroup(int datagroupNumber)
        {
            byte[] data = null;

            // Every call for the same number returns the same array instance. A caller that
            // changes it alters what later reads, GetPersonalDetails and GetDocumentDetails see.
            if (!datagroupDataCache.TryGetValue(datagroupNumber, out data))
            {
                data = EPassFunctions.Instance.ReadDataGroup(this, datagroupNumber);
                datagroupDataCache.Add(datagroupNumber, data);
            }

            return data;
        }

        /// <summary>
        /// Reads the data of a file, e.g. CardSecurity, ChipSecurity or CardAccess.
        /// </summary>
        /// <param name="file">The file.</param>
        /// <returns>The binary data.</returns>
        public byte[] ReadFile(FileType file)
        {
            if(!fileDataCache.TryGetValue(file, out byte[] data))
            {
                data = EPassFunctions.Instance.ReadFile(this, file);
                fileDataCache.Add(file, data);
            }

            return data;
        }

        /// <summary>
        /// Gets the MRZ of the given DataGroup. Other DataGroups than DG1, DG6+ and DG11-DG15 won't contain any MRZ information.
        /// <note>If DG11 to DG15 are given the MRZ will only be available if the first line of the document detail fields equals "IDDEU".</note>
        /// </summary>
        /// <param name="datagroupNumber">The datagroup number.</param>
        /// <returns>The MRZ.</returns>
        public string GetMrz(int datagroupNumber)
        {
            // Whatever GetMrz returns, null included, is cached and returned from then on.
            if(!mrzCache.TryGetValue(datagroupNumber, out string mrz))
            {
                mrz = EPassFunctions.Instance.GetMrz(this, datagroupNumber);
                mrzCache.Add(datagroupNumber, mrz);
            }
            return mrz;
        }

        /// <summary>
        /// Gets the images for a given datagroup. Only DG2 and DG6+ will contain images.
        /// </summary>
        /// <param name="datagroupNumber">The datagroup number.</param>
        /// <returns>An array containing all Images of the datagroup.</returns>
        public BiometricImage[] GetImages(int datagroupNumber)
        {
            // The same array and the same image objects are returned on each call for this number.
            if(!imagesCache.TryGetValue(datagroupNumber, out BiometricImage[] images))
            {
                images = EPassFunctions.Instance.GetImages(this, datagroupNumber);
                imagesCache.Add(datagroupNumber, images);
            }

            return images;
        }

        /// <summary>
        /// Gets the images for a given datagroup of the driving licence application.
        /// </summary>
        /// <param name="datagroupNumber">The datagroup number.</param>
        /// <returns>An array containing all Images of the datagroup.</returns>
        public BiometricImage[] GetIDLImages(int datagroupNumber)
        {
            return EPassFunctions.Instance.GetIDLImages(this, datagroupNumber);
        }

        /// <summary>
        /// Performs the a given authentication.
        /// </summary>
        /// <param name="authType">Type of the authentication.</param>
        /// <param name="secret">The secret.</param>
        /// <param name="secretType">Type of the secret.</param>
        public void Authenticate(AuthenticationType authType, string secret, SecretType secretType)
        {
            Authenticate(authType, secret, secretType, false);
        }

        /// <summary>
        /// Performs the a given authentication.
        /// </summary>
        /// <param name="authType">Type of the authentication.</param>
        /// <param name="secret">The secret.</param>
        /// <param name="secretType">Type of the secret.</param>
        /// <param name="euIdl">With BAP: authenticate to the EU driving licence application.</param>
        public void Authenticate(AuthenticationType authType, string secret, SecretType secretType, bool euIdl)
        {
            // Any other type, Plain included, falls through all three checks and returns without
            // authenticating or signalling anything.
            if (authType == AuthenticationType.BAC)
            {
                PerformBacAuthentication(secret);
                return;
            }

            if (authType == AuthenticationType.PACE)
            {
                PerformPaceAuthentication(secret, secretType);
                return;
            }

            if (authType == AuthenticationType.BAP)
            {
                EPassFunctions.Instance.PerformBapAuthentication(this, secret, euIdl);
                return;
            }
        }

        private void PerformBacAuthentication(string secret)
        {
            EPassFunctions.Instance.PerformBacAuthentication(this, secret);
        }

        private void PerformPaceAuthentication(string secret, SecretType secretType)
        {
            EPassFunctions.Instance.PerformPaceAuthentication(this, secret, secretType);
        }
        /// <summary>
        /// Performs the chip-authentication. Needed for DG14 and DG8.
        /// <note>Passport private keys are required for that operation.</note>
        /// </summary>
        public void PerformChipAuthentication()
        {
            EPassFunctions.Instance.PerformChipAuthentication(this);
        }

        /// <summary>
        /// Performs the terminal-authentication. Needed for DG5, DG6+, DG7, DG11, DG12 and DG13.
        /// </summary>
        public void PerformTerminalAuthentication()
        {
            EPassFunctions.Instance.PerformTerminalAuthentication(this);
        }

        /// <summary>
        /// Performs the active authentication. Can be used if other Auth types are not supported or available.
        /// <note>Authentication only succeeds for passports that contain DG15, but the API does not recognize this currently and it will always be regarded as successful.</note>
        /// </summary>
        public void PerformActiveAuthentication()
        {
            EPassFunctions.Instance.PerformActiveAuthentication(this);
        }

        /// <summary>
        /// Checks the file signatures of the given file.
        /// </summary>
        /// <param name="file">The file.</param>
        /// <returns>The authentication results.</returns>
        public FileAuthenticationResults CheckFileSignature(FileType file)
        {
            // A result is cached per file, so later calls return the first outcome without
            // checking again.
            if(!fileAuthenticationResultsCache.TryGetValue(file, out FileAuthenticationResults results))
            {
                results = EPassFunctions.Instance.CheckFileSignature(this, file);
                fileAuthenticationResultsCache.Add(file, results);
            }

            return results;
        }

        /// <summary>
        /// Checks the file signatures of the given file.
        /// </summary>
        /// <param name="file">The description.</param>
        /// <param name="certificates">The certificates.</param>
        /// <returns>The authentication results.</returns>
        public FileAuthenticationResults CheckFileSignature(FileType file, RawCertificate[] certificates)
        {
            // Checked on each call and not cached, since the result depends on the certificates
            // given.
            return EPassFunctions.Instance.CheckFileSignature(this, file, certificates);
        }

        /// <summary>
        /// Gets the certificate from the passport/binary.
        /// </summary>
        /// <param name="file">The description.</param>
        /// <returns>Returns the document signer (DS) certificate.</returns>
        public RawCertificate GetDocumentSignerCertificate(FileType file)
        {
            // Whatever GetDocumentSignerCertificate returns, null included, is kept for this file.
            if(!documentCertificatesCache.TryGetValue(file, out RawCertificate certificate))
            {
                certificate = EPassFunctions.Instance.GetDocumentSignerCertificate(this, file);
                documentCertificatesCache.Add(file, certificate);
            }

            return certificate;
        }


        /// <summary>
        /// Checks the datagroup hash.
        /// </summary>
        /// <param name="datagroupNumber">The datagroup number.</param>
        /// <returns><see cref="AuthenticationResult.Valid" /> the hash is correct, <see cref="AuthenticationResult.Invalid"/> the hash is false.</returns>
        public AuthenticationResult CheckDatagroupHash(int datagroupNumber)
        {
            // Once stored, Valid, Invalid or NotChecked is returned for this datagroup without a
            // new check, even after authentication.
            if(!datagroupHashResultsCache.TryGetValue(datagroupNumber, out AuthenticationResult results))
            {
                results = EPassFunctions.Instance.CheckDataGroupHash(this, datagroupNumber);
                datagroupHashResultsCache.Add(datagroupNumber, results);
            }
            return results;
        }

        /// <summary>
        /// Gets detailed personal information such as other names or place of birth from the chip.
        /// <note>Some information might only be available after a successful authentication was performed (i.e. chip-authentication or terminal-authentication).</note>
        /// Data will be read from datagroup 11.
        /// </summary>
        /// <returns><see cref="PersonalDetails"/> object containing the personal information.</returns>
        public PersonalDetails GetPersonalDetails()
        {
            // Always datagroup 11, because the overload taking a number is private.
            return GetPersonalDetails((int)DataGroup.DG11);
        }

        private PersonalDetails GetPersonalDetails(int datagroupnumber)
        {
            // Only the raw datagroup bytes are cached. The parsed object is rebuilt on each call.
            return EPassFunctions.Instance.GetAdditionalPersonalDetails(ReadDatagroup(datagroupnumber));
        }

        /// <summary>
        /// Gets detailed document information such as document number or proof of citizenship.
        /// <note>Some information might only be available after a successful authentication was performed (i.e. chip-authentication or terminal-authentication).</note>
        /// Data will be read from datagroup 12.
        /// </summary>
        /// <returns>An instance of <see cref="DocumentDetails"/>.</returns>
        public DocumentDetails GetDocumentDetails()
        {
            return GetDocumentDetails((int)DataGroup.DG12);
        }

        private DocumentDetails GetDocumentDetails(int datagroupnumber)
        {
            return EPassFunctions.Instance.GetAdditionalDocumentDetails(ReadDatagroup(datagroupnumber));
        }

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            return identifier;
        }
        #endregion
    }
}
