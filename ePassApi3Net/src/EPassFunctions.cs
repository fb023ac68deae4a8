/*
 * Wraps the native ePass library for .NET callers through one shared instance that every other
 * part of the API reaches via Instance. Nearly every native call returns an int result that goes
 * through Assert, which throws an EPassException on any nonzero code. Native calls that return
 * data hand back raw pointers, often with a separate block handle. The code copies the data into
 * managed strings or arrays and then passes the block to EPassFree. Passport handles set by
 * InitializePassport and certificate or list references set by the Add and Get methods are stored
 * on the managed objects and passed back on later calls.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Calrefen.EPass.Certificates;
using Calrefen.ePassInternal;

namespace Calrefen.EPass
{
    /// <summary>
    /// Holds no per-passport state of its own: the handles and references live on the Passport,
    /// certificate and list objects passed in, so one instance serves every reader and document.
    /// </summary>
    internal class EPassFunctions
    {
        /// <summary>
        /// Created on the first read of Instance and then reused for every later call, including
        /// the calls Assert makes when it builds error text.
        /// </summary>
        private static EPassFunctions instance;
        /// <summary>
        /// Static so the callback proxy can read it at the moment native code logs. Assigning a new
        /// delegate here changes where messages go without registering anything again with the
        /// native library.
        /// </summary>
        private static OnLogging onLogging;

        /// <summary>
        /// Signature of the caller's log sink: it receives each message the native library reports
        /// through the proxy.
        /// </summary>
        public delegate void OnLogging(string message);

        /// <summary>
        /// Lazily builds the single instance on first use. Because Assert is static but reads error
        /// text through Instance, a failing native call also creates the instance if nothing else
        /// has.
        /// </summary>
        internal static EPassFunctions Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new EPassFunctions();
                }
                return instance;
            }
        }

        /// <summary>
        /// Turns a native result code into an exception. Zero means success and returns silently.
        /// NoSupportedDevice gets a fixed message. Any other code gets a message combining the
        /// number with the native last-error description. For example, result 7 with the
        /// description "timeout" throws with "Error code 7 / timeout" and the code cast to
        /// Types.Result.
        /// </summary>
        internal static void Assert(int result)
        {
            if (result != 0)
            {
                if (result == (int)Types.Result.NoSupportedDevice)
                {
                    throw new EPassException((Types.Result)result, "No supported device found.");
                }

                Instance.GetErrorString(result);
                string lastError = Instance.GetLastErrorMessage();


                string errormessage = "Error code " + result + " / " + lastError;

                throw new EPassException((Types.Result)result, errormessage);
            }
        }

        private static EpassNative.TLoggingCallback loggingCallback;

        /// <summary>
        /// Asks the native library for the text of a result code. A zero pointer becomes an empty
        /// string rather than null.
        /// </summary>
        private string GetErrorString(int resultCode)
        {
            IntPtr pErrorString = default(IntPtr);

            EpassNative.EPassGetErrorString(resultCode, out pErrorString);

            return pErrorString != IntPtr.Zero ? Marshal.PtrToStringAnsi(pErrorString) : "";
        }

        /// <summary>
        /// Reads the description of the most recent native failure, used by Assert to build the
        /// exception text. A zero pointer becomes an empty string.
        /// </summary>
        private string GetLastErrorMessage()
        {
            IntPtr pLastError = default(IntPtr);

            EpassNative.EPassGetLastErrorDescription(out pLastError);

            return pLastError != IntPtr.Zero ? Marshal.PtrToStringAnsi(pLastError) : "";
        }

        /// <summary>
        /// Stores the caller's delegate in the static onLogging field and registers onLoggingProxy,
        /// not the caller's delegate, with native init. The last two arguments are passed as 0.
        /// Keeping the proxy in an instance field of the singleton keeps it reachable while native
        /// code holds it.
        /// </summary>
        internal void InitializeFramework(OnLogging logging, LoggingOptions loggingOptions, Types.ApiSettings settings)
        {
            onLogging = logging;

            Assert(EpassNative.EPassFrameworkInit(onLoggingProxy, 0, 0));
        }

        /// <summary>
        /// Shuts down the native framework. A nonzero result is raised through Assert like any
        /// other call.
        /// </summary>
        internal void FinalizeFramework()
        {
            Assert(EpassNative.EPassFrameworkDestroy());
        }
        
        /// <summary>
        /// Lists reader names. Native code returns a count, a pointer to an array of string
        /// pointers and a block that owns them. The pointers are copied into a managed array and
        /// each is read as an ANSI string. The block is freed in the finally clause, so it is
        /// released on the early return for zero readers as well as on success.
        /// </summary>
        internal string[] GetPassportReaders()
        {
            int nCount;
            IntPtr pReaders = default(IntPtr);
            IntPtr pBlock = default(IntPtr);
            // Starts as an empty array so the zero-count path returns an empty array, never null.
            string[] retReaders = new string[0];

            try
            {
                Assert(EpassNative.EPassGetPassportReaders(out nCount, out pReaders, out pBlock));

                // no readers
                if (nCount <= 0)
                {
                    return retReaders;
                }

                // Copies nCount raw pointers out of native memory first, so each name can be read
                // one by one. For example, nCount 2 yields two pointers and then two strings, with
                // a zero pointer giving "".
                IntPtr[] readersPtr = new IntPtr[nCount];
                Marshal.Copy(pReaders, readersPtr, 0, nCount);
                retReaders = new string[nCount];

                for (int i = 0; i < nCount; i++)
                {
                    retReaders[i] = readersPtr[i] != IntPtr.Zero ? Marshal.PtrToStringAnsi(readersPtr[i]) : "";
                }
            }
            finally
            {
                // Runs after the strings are copied, because the names point into this block.
                // pBlock is still its default zero value here if the native call did not set it.
                Assert(EpassNative.EPassFree(pBlock));
            }

            return retReaders;
        }


        /// <summary>
        /// Releases a passport handle and disconnects the chip with the given mode. A non-zero
        /// result throws through Assert.
        /// </summary>
        internal void FreePassport(IntPtr Handle, Types.DisconnectMode Mode)
        {
            Assert(ePassNative.EPassFreePassport(Handle, (int)Mode));
        }

        /// <summary>
        /// Lists the passports present on a reader as Passport objects that carry the identifier
        /// and reader name. The flag becomes 1 or 0 for native code, and the share mode is passed
        /// as its integer value. Identifiers are copied to managed strings inside the try, so
        /// freeing the block in the finally does not affect them. The Passport objects are built
        /// only afterwards.
        /// </summary>
        internal Passport[] GetPassports(string Reader, Types.ShareMode Mode, bool UseShortIdentifiers)
        {
            int nCount;
            IntPtr pArray = default(IntPtr);
            IntPtr pBlock = default(IntPtr);
            // Stays null only on the early return. Any path that reaches the loop after the
            // finally clause has filled it with nCount entries.
            string[] ids = null;

            try
            {
                Assert(EpassNative.EPassGetPassports(Reader, (int)Mode, UseShortIdentifiers ? 1 : 0, out nCount, out pArray, out pBlock));

                if (nCount <= 0)
                {
                    return new Passport[0];
                }

                IntPtr[] idPtr = new IntPtr[nCount];
                Marshal.Copy(pArray, idPtr, 0, nCount);

                ids = new string[nCount];
                for (int i = 0; i < nCount; i++)
                {
                    ids[i] = idPtr[i] != IntPtr.Zero ? Marshal.PtrToStringAnsi(idPtr[i]) : "";
                }
            }
            finally
            {
                Assert(EpassNative.EPassFree(pBlock));
            }

            Passport[] retArray = new Passport[ids.Length];
            for (int i = 0; i < retArray.Length; i++)
            {
                // Each Passport gets only its identifier and reader here. Its native handle is set
                // later by InitializePassport.
                retArray[i] = new Passport(ids[i], Reader);
            }

            return retArray;
        }

        /// <summary>
        /// Switches passive authentication. LocalStorage installs the local storage interface.
        /// Disabled and every other enum value both clear the interface.
        /// </summary>
        internal void SetPassiveAuthenticationMode(Types.PassiveAuthenticationMode Mode)
        {
            if (Mode == Types.PassiveAuthenticationMode.LocalStorage)
                Assert(EpassNative.EPassInitPassiveAuthenticationLocalStorage());
            else if (Mode == Types.PassiveAuthenticationMode.Disabled)
                Assert(EpassNative.EPassClearPassiveAuthenticationInterface());
            else
                Assert(EpassNative.EPassClearPassiveAuthenticationInterface());
        }

        /// <summary>
        /// Same pattern for terminal authentication: LocalStorage installs local storage, and
        /// Disabled or any other value clears the interface.
        /// </summary>
        internal void SetTerminalAuthenticationMode(Types.TerminalAuthenticationMode Mode)
        {
            if (Mode == Types.TerminalAuthenticationMode.LocalStorage)
                Assert(EpassNative.EPassInitTerminalAuthenticationLocalStorage());
            else if (Mode == Types.TerminalAuthenticationMode.Disabled)
                Assert(EpassNative.EPassClearTerminalAuthenticationInterface());
            else
                Assert(EpassNative.EPassClearTerminalAuthenticationInterface());
        }

        /// <summary>
        /// Opens a native handle for the passport using its identifier and share mode, with a fixed
        /// 1 as the third argument, and stores it in Passport.Handle. The methods below that take a
        /// Passport pass that Handle, so they depend on this call having set it.
        /// </summary>
        internal void InitializePassport(Passport Passport)
        {
            IntPtr hPassport = default(IntPtr);
            Assert(EpassNative.EPassInitPassport(Passport.Identifier, (int)Passport.ShareMode, 1, out hPassport));
            Passport.Handle = hPassport;
        }

        /// <summary>
        /// Returns the ATR text for an opened passport. A zero pointer gives "".
        /// </summary>
        internal string GetATR(Passport passport)
        {
            IntPtr vATR = default(IntPtr);
            Assert(EpassNative.EPassGetATR(passport.Handle, out vATR));
            return vATR != IntPtr.Zero ? Marshal.PtrToStringAnsi(vATR) : "";
        }

        /// <summary>
        /// Reads the APDU size limit native code currently uses for this handle.
        /// </summary>
        internal int GetMaxAPDUSize(Passport passport)
        {
            int iSize = 0;
            Assert(EpassNative.EPassGetMaxAPDUSize(passport.Handle, out iSize));
            return iSize;
        }

        /// <summary>
        /// Sets the APDU size limit for this handle. The value goes to native code unchanged, and
        /// native code decides whether it is accepted.
        /// </summary>
        internal void SetMaxAPDUSize(Passport passport, int size)
        {
            Assert(EpassNative.EPassSetMaxAPDUSize(passport.Handle, size));
        }

        /// <summary>
        /// Gathers the EAC version, access protocol and feature flags for an opened passport into a
        /// PassportInformation. The native outputs arrive in the order flags, EAC, access protocol.
        /// The auth-state block is not read here, only freed.
        /// </summary>
        internal PassportInformation GetPassportInformation(Passport passport)
        {
            int vFlags;
            int vAccessProtocol;
            int vEac;
            IntPtr pAuthState;

            Assert(EpassNative.EPassGetPassportInfo(passport.Handle, out vFlags, out vEac, out vAccessProtocol, out pAuthState));

            // Plain casts: a native value with no matching enum member is kept as its number.
            var eac = (Types.EacVersion)vEac;
            var ap = (Types.AccessProtocol)vAccessProtocol;
            // Bit 0x01 of the flags means active authentication and bit 0x02 means extended access
            // control. For example, flags 3 sets both and flags 2 sets only extended access control.
            bool activeAuthentication = (vFlags & 0x01) == 0x01;
            bool extendedAccessControl = (vFlags & 0x02) == 0x02;
            var flags = new Types.PassportFlags(activeAuthentication, extendedAccessControl);


            var info = new PassportInformation(eac,ap,flags);
            // Frees the auth-state block after the information object is built. A nonzero free
            // result throws even though the info was already built.
            Assert(EpassNative.EPassFree(pAuthState));
            return info;
        }

        /// <summary>
        /// Runs active authentication on the opened handle. Failure surfaces only as an exception
        /// from Assert.
        /// </summary>
        internal void PerformActiveAuthentication(Passport passport)
        {
            Assert(EpassNative.EPassPerformActiveAuthentication(passport.Handle));
        }

        /// <summary>
        /// Runs terminal authentication on the opened handle. The certificates it uses come from
        /// whatever SetTerminalAuthenticationMode and the certificate store have set up natively.
        /// </summary>
        internal void PerformTerminalAuthentication(Passport passport)
        {
            Assert(EpassNative.EPassPerformTerminalAuthentication(passport.Handle));
        }

        /// <summary>
        /// Runs chip authentication on the opened handle. A nonzero result is raised through
        /// Assert.
        /// </summary>
        internal void PerformChipAuthentication(Passport passport)
        {
            Assert(EpassNative.EPassPerformChipAuthentication(passport.Handle));
        }

        /// <summary>
        /// Runs BAC with the given secret string as is.
        /// </summary>
        internal void PerformBacAuthentication(Passport passport, string secret)
        {
            Assert(EpassNative.EPassPerformBac(passport.Handle, secret));
        }
        
        /// <summary>
        /// Runs PACE with the secret and its kind, the kind passed as its integer enum value.
        /// </summary>
        internal void PerformPaceAuthentication(Passport passport, string secret, Types.SecretType secretType)
        {
            Assert(EpassNative.EPassPerformPace(passport.Handle, secret, (int)secretType));
        }
        
        /// <summary>
        /// Runs BAP with the secret. The euIdl flag is passed to native code as a bool, not
        /// converted to 0 or 1.
        /// </summary>
        internal void PerformBapAuthentication(Passport passport, string secret, bool euIdl)
        {
            Assert(ePassNative.EPassPerformBap(passport.Handle, secret, euIdl));
        }

        /// <summary>
        /// Returns the numbers of the data groups present in a file as ascending ints, decoded from
        /// a native bit mask.
        /// </summary>
        internal int[] GetDataGroups(Passport passport, Types.FileType file)
        {
            int datagroupMask;
            Assert(EpassNative.EPassGetDatagroups(passport.Handle, (int)file, out datagroupMask));

            // A zero mask means no data groups and gives an empty array, not an exception.
            if (datagroupMask == 0)
            {
                return new int[0];
            }

            List<int> exponents = new List<int>();
            // Bit i of the native mask means data group i is present. For example, a mask of
            // 22 (binary 10110) has bits 1, 2 and 4 set and yields [1, 2, 4].
            for (int i = 0; i < 50; i++)
            {
                int mask;
                // The i == 0 branch gives 1, which is also 2 to the power 0, so both branches
                // produce the bit for i.
                if (i > 0)
                {
                    mask = (int)Math.Pow(2, i);                    
                }
                else
                {
                    mask = 1;
                }

                if ((datagroupMask & mask) == mask)
                {                    
                    exponents.Add(i);                    
                }
            }

            // Reached with an empty list only when the mask was nonzero but no tested bit matched.
            // That case throws FunctionFailed instead of returning an empty array.
            if (exponents.Count > 0)
            {
                // Copies the list into an array in the same ascending order the bits were tested.
                int[] results = new int[exponents.Count];
                for (int i = 0; i < exponents.Count; i++)
                {
                    results[i] = exponents[i];
                }
                return results;
            }
            else
             {
              throw new EPassException(Types.Result.FunctionFailed, "No datagroups available or an error occurred!");   
            }
        }

        /// <summary>
        /// Reads one data group's bytes. Native code returns a length, a data pointer and an owning
        /// block. The bytes are copied into a managed array of that length before the block is
        /// freed, so the returned array does not depend on native memory.
        /// </summary>
        internal byte[] ReadDataGroup(Passport passport, int datagroup)
        {
            int cbBuffer;
            IntPtr pBuffer = default(IntPtr);
            IntPtr pBlock = default(IntPtr);
            Assert(EpassNative.EPassGetDatagroup(passport.Handle, datagroup, out cbBuffer, out pBuffer, out pBlock));
            byte[] buffer = new byte[cbBuffer];
            Marshal.Copy(pBuffer, buffer, 0, cbBuffer);
            Assert(EpassNative.EPassFree(pBlock));
            return buffer;
        }

        /// <summary>
        /// Same copy-then-free flow as ReadDataGroup, but the source is chosen by file type instead
        /// of a data group number.
        /// </summary>
        internal byte[] ReadFile(Passport passport, Types.FileType file)
        {
            int cbBuffer;
            IntPtr pBuffer = default(IntPtr);
            IntPtr pBlock = default(IntPtr);
            Assert(EpassNative.EPassGetFile(passport.Handle, (int)file, out cbBuffer, out pBuffer, out pBlock));

            byte[] buffer = new byte[cbBuffer];
            Marshal.Copy(pBuffer, buffer, 0, cbBuffer);
            Assert(EpassNative.EPassFree(pBlock));
            return buffer;
        }

        /// <summary>
        /// Reads the data group through the passport and hands its raw bytes to the native MRZ
        /// parser. The text is copied to a managed string before its block is freed. A zero text
        /// pointer gives "".
        /// </summary>
        internal string GetMrz(Passport passport, int datagroupNumber)
        {
            byte[] rawData = passport.ReadDatagroup(datagroupNumber);
            IntPtr pMRZ = default(IntPtr);
            IntPtr pBlock = default(IntPtr);
            Assert(EpassNative.EPassGetMRZ(rawData.Length, rawData, out pMRZ, out pBlock));
            
            string mrzText = pMRZ != IntPtr.Zero ? Marshal.PtrToStringAnsi(pMRZ) : "";

            Assert(EpassNative.EPassFree(pBlock));
            return mrzText;
        }

        /// <summary>
        /// Shared signature of the first-image decoders. It returns the image count, the first
        /// image and a handle used to fetch the rest, so the private GetImages overload can serve
        /// both image kinds.
        /// </summary>
        private delegate int GetImageFunction(int rawDataSize, byte[] rawDataBuffer, out int imagesCount, out IntPtr imageData, out int imageDataSize, out int imageFormat, out int subtype, out IntPtr timestamp, out IntPtr dataHandle);

        /// <summary>
        /// Shared signature of the follow-up decoders. Each call takes the handle from the first
        /// call and an image index.
        /// </summary>
        private delegate int GetAdditionalImageFunction(IntPtr dataHandle, int imageNumber, out IntPtr imageData, out int imageDataSize, out int imageFormat, out int subtype, out IntPtr timestamp);

        /// <summary>
        /// Decodes images with the standard native image functions.
        /// </summary>
        internal BiometricImage[] GetImages(Passport passport, int datagroupNumber)
        {
            return GetImages(passport, datagroupNumber, EpassNative.EPassGetImage, EpassNative.EPassGetAdditionalImage);
        }

        /// <summary>
        /// Reads the images of a data group of the driving licence application.
        /// </summary>
        internal BiometricImage[] GetIDLImages(Passport passport, int datagroupNumber)
        {
            // Differs from GetImages only in the pair of native functions handed to the shared
            // overload.
            return GetImages(passport, datagroupNumber, ePassNative.EPassGetIDLImages, ePassNative.EPassGetAdditionalIDLImage);
        }

        /// <summary>
        /// Reads the data group, decodes the first image with getImage and fetches the others by
        /// index through the returned handle. For example, imageCount 3 gives the first image from
        /// getImage and indexes 1 and 2 from getAdditionalImage, in that order. Each image's bytes
        /// are copied before the next call. The handle is freed at the end, including when the
        /// count is zero and the result is empty.
        /// </summary>
        private BiometricImage[] GetImages(Passport passport, int datagroupNumber, GetImageFunction getImage, GetAdditionalImageFunction getAdditionalImage)
        {
            byte[] rawData = passport.ReadDatagroup(datagroupNumber);
            IntPtr pTimestamp = IntPtr.Zero;
            IntPtr pHandle = IntPtr.Zero;
            IntPtr pBuffer = IntPtr.Zero;
            int bufferSize;
            int imageCount;
            int format;
            int subtype;
            Assert(getImage(rawData.Length, rawData,
                                             out imageCount, out pBuffer, out bufferSize,
                                             out format, out subtype, out pTimestamp, out pHandle));

            List<BiometricImage> images = new List<BiometricImage>();

            if (imageCount > 0)
            {
                // first image

                var imageFormat = (Types.ImageFormat)format;
                string timestamp = pTimestamp != IntPtr.Zero ? Marshal.PtrToStringAnsi(pTimestamp) : "";

                // The first image needs a non-null pointer and a positive size, or decoding is
                // reported as failed.
                if (pBuffer == IntPtr.Zero || bufferSize <= 0)
                {
                    throw new EPassException(Types.Result.DecodingFailed, "No image data available!");
                }

                byte[] buffer = new byte[bufferSize];
                Marshal.Copy(pBuffer, buffer, 0, bufferSize);

                images.Add(new BiometricImage(buffer, imageFormat, subtype, timestamp));

                // additional images
                if (imageCount > 1)
                {
                    // Starts at 1 because index 0 was already returned by the first call.
                    for (int i = 1; i < imageCount; i++)
                    {
                        IntPtr pTimestamp2 = default(IntPtr);
                        IntPtr pBuffer2 = default(IntPtr);

                        int bufferSize2;
                        int format2;
                        int subtype2;

                        Assert(getAdditionalImage(pHandle, i, out pBuffer2, out bufferSize2, out format2, out subtype2, out pTimestamp2));

                        var imageFormat2 = (Types.ImageFormat)format2;
                        // Reuses the timestamp variable. Each BiometricImage has already received
                        // its own string, so overwriting it does not change earlier images.
                        timestamp = pTimestamp2 != IntPtr.Zero ? Marshal.PtrToStringAnsi(pTimestamp2) : "";

                        // An additional image without data raises InvalidReference, distinct from
                        // the DecodingFailed used for the first image.
                        if (pBuffer2 == IntPtr.Zero || bufferSize2 <= 0)
                        {
                            throw new EPassException(Types.Result.InvalidReference, "Invalid reference. Pointer to data is null");
                        }

                        byte[] buffer2 = new byte[bufferSize2];
                        Marshal.Copy(pBuffer2, buffer2, 0, bufferSize2);
                        images.Add(new BiometricImage(buffer2, imageFormat2, subtype2, timestamp));
                    }

                }

            }
            BiometricImage[] retImages = new BiometricImage[images.Count];
            for (int i = 0; i < images.Count; i++)
            {
                retImages[i] = images[i];
            }
            // Freed only after the loop, because every getAdditionalImage call needs this handle.
            Assert(EpassNative.EPassFree(pHandle));
            return retImages;
        }

        /// <summary>
        /// Converts an image's bytes to another format natively. The result keeps the source
        /// subtype and timestamp. If the converter reports no output bytes, the block is freed and
        /// null is returned.
        /// </summary>
        internal BiometricImage ConvertImage(BiometricImage source, Types.ImageFormat targetFormat)
        {            
            int arraycount;
            IntPtr pTarget = default(IntPtr);
            IntPtr pBlock = default(IntPtr);

            // Checks the result through EpassNative.Assert, not the Assert of this class.
            EpassNative.Assert(EpassNative.EPassConvertImage((int)source.Format, source.Data.Length, source.Data, (int)targetFormat, out arraycount, out pTarget, out pBlock));

            if (arraycount <= 0)
            {
                EpassNative.EPassFree(pBlock);
                return null;
            }

            byte[] newImgData = new byte[arraycount];

            Marshal.Copy(pTarget, newImgData, 0, arraycount);

            // Built only after the converted bytes are copied, so the new image does not point
            // into the native block.
            BiometricImage newImg = new BiometricImage(newImgData, targetFormat, source.Subtype, source.Timestamp);

            // The block is released after copying. Its return value is not checked here.
            EpassNative.EPassFree(pBlock);

            return newImg;
        }

        /// <summary>
        /// Parses raw data group bytes into PersonalDetails. String fields are read up to their
        /// terminating zero. Proof of citizenship is binary, so it is copied by its reported
        /// length. The finally clause frees the block whenever native code set one, including when
        /// reading a field throws.
        /// </summary>
        internal Types.PersonalDetails GetAdditionalPersonalDetails(byte[] rawData)
        {
            IntPtr pBlock = default(IntPtr);
            try
            {
                int fullNameSL, otherNamesCount, otherNamesMaxSize;
                int personalNumberSL, dateOfBirthSL, placeOfBirthSL, permanentAddressSL, telephoneNumberSL, professionSL, titleSL, personalSummarySL, docNumberSL, custodyInfoSL, tdNumbersSL;
                int proofOfCitizenshipSL;

                IntPtr pFullName, pOtherNames, pPersonalNumber, pDateOfBirth, pPlaceOfBirth, pPermanentAddress, pTelephoneNumber, pProfession, pTitle, pPersonalSummary, pDocNumber, pCustodyInfo, pTdNumbers, pProofOfCitizenship;

                Assert(EpassNative.EPassGetAdditionalPersonalDetails(rawData.Length, rawData, out fullNameSL, out pFullName, out otherNamesCount, out pOtherNames, out otherNamesMaxSize, out personalNumberSL, out pPersonalNumber, out dateOfBirthSL, out pDateOfBirth, out placeOfBirthSL, out pPlaceOfBirth, out permanentAddressSL, out pPermanentAddress, out telephoneNumberSL, out pTelephoneNumber, out professionSL, out pProfession, out titleSL, out pTitle, out personalSummarySL, out pPersonalSummary, out docNumberSL, out pDocNumber, out custodyInfoSL, out pCustodyInfo, out tdNumbersSL, out pTdNumbers, out proofOfCitizenshipSL, out pProofOfCitizenship, out pBlock));

                string fullName = pFullName != IntPtr.Zero ? Marshal.PtrToStringAnsi(pFullName) : "";
                string personalNumber = pPersonalNumber != IntPtr.Zero ? Marshal.PtrToStringAnsi(pPersonalNumber) : "";
                string dateOfBirth = pDateOfBirth != IntPtr.Zero ? Marshal.PtrToStringAnsi(pDateOfBirth) : "";
                string placeOfBirth = pPlaceOfBirth != IntPtr.Zero ? Marshal.PtrToStringAnsi(pPlaceOfBirth) : "";
                string permanentAddress = pPermanentAddress != IntPtr.Zero ? Marshal.PtrToStringAnsi(pPermanentAddress) : "";
                string telephoneNumber = pTelephoneNumber != IntPtr.Zero ? Marshal.PtrToStringAnsi(pTelephoneNumber) : "";
                string profession = pProfession != IntPtr.Zero ? Marshal.PtrToStringAnsi(pProfession) : "";
                string title = pTitle != IntPtr.Zero ? Marshal.PtrToStringAnsi(pTitle) : "";
                string personalSummary = pPersonalSummary != IntPtr.Zero ? Marshal.PtrToStringAnsi(pPersonalSummary) : "";
                string docNumber = pDocNumber != IntPtr.Zero ? Marshal.PtrToStringAnsi(pDocNumber) : "";
                string custodyInfo = pCustodyInfo != IntPtr.Zero ? Marshal.PtrToStringAnsi(pCustodyInfo) : "";
                string tdNumbers = pTdNumbers != IntPtr.Zero ? Marshal.PtrToStringAnsi(pTdNumbers) : "";

                // Copy byte array
                byte[] proofOfCitizenship = null;
                string[] otherNames = null;

                // The proof of citizenship stays null when its length is zero.
                if (proofOfCitizenshipSL > 0)
                {
                    proofOfCitizenship = new byte[proofOfCitizenshipSL];
                    Marshal.Copy(pProofOfCitizenship, proofOfCitizenship, 0, proofOfCitizenshipSL);
                }

                // Copy string pointer array
                if (otherNamesCount > 0)
                {
                    // Copies the pointer array first, then reads each name. A zero pointer becomes
                    // "" so the array keeps one slot per reported name.
                    IntPtr[] ptrArr = new IntPtr[otherNamesCount];
                    Marshal.Copy(pOtherNames, ptrArr, 0, otherNamesCount);
                    otherNames = new string[otherNamesCount];
                    for (int i = 0; i < otherNamesCount; i++)
                    {
                        otherNames[i] = ptrArr[i] != IntPtr.Zero ? Marshal.PtrToStringAnsi(ptrArr[i]) : "";
                    }
                }

                return new Types.PersonalDetails(fullName, otherNames, personalNumber, dateOfBirth, placeOfBirth, permanentAddress, telephoneNumber, profession, title, personalSummary, docNumber, custodyInfo, tdNumbers, proofOfCitizenship);
            }
            finally
            {
                // Skips the free when native code never set a block. The free result is not
                // checked, so a failure here cannot replace an exception already in flight.
                if (pBlock != IntPtr.Zero)
                    EpassNative.EPassFree(pBlock);
            }
        }

        /// <summary>
        /// Parses raw data group bytes into DocumentDetails with the same pattern as the personal
        /// details. Strings are read up to their terminating zero. The front and rear document
        /// images are binary and copied by their reported lengths. Names come through a pointer
        /// array, and the block is freed in the finally clause.
        /// </summary>
        internal Types.DocumentDetails GetAdditionalDocumentDetails(byte[] rawData)
        {
            IntPtr pBlock = default(IntPtr);
            try
            {
                IntPtr pIssuingAuthority, pDateOfIssue, pEndorsements, pTaxExitRequirements, pImageOfFrontOfDocument, pImageOfRearOfDocument;
                IntPtr pOtherPeopleNames, pDateAndTimeOfPersonalization, pPersonalizationSystemSerialNumber;
                int issuingAuthoritySL, dateOfIssueSL, otherPeopleNamesCount, otherNamesMaxStringSize, endorsementsSL, taxExitRequirementsSL, imageOfFrontSL, imageOfRearSL, dateAndTimeOfPersonalizationSL, personalizationSystemSerialNumberSL;

                Assert(EpassNative.EPassGetAdditionalDocumentDetails(rawData.Length, rawData, out issuingAuthoritySL, out pIssuingAuthority, out dateOfIssueSL, out pDateOfIssue, out otherPeopleNamesCount, out pOtherPeopleNames, out otherNamesMaxStringSize, out endorsementsSL, out pEndorsements, out taxExitRequirementsSL, out pTaxExitRequirements, out imageOfFrontSL, out pImageOfFrontOfDocument, out imageOfRearSL, out pImageOfRearOfDocument, out dateAndTimeOfPersonalizationSL, out pDateAndTimeOfPersonalization, out personalizationSystemSerialNumberSL, out pPersonalizationSystemSerialNumber, out pBlock));

                string issuingAuthority = pIssuingAuthority != IntPtr.Zero ? Marshal.PtrToStringAnsi(pIssuingAuthority) : "";
                string dateOfIssue = pDateOfIssue != IntPtr.Zero ? Marshal.PtrToStringAnsi(pDateOfIssue) : "";
                string endorsements = pEndorsements != IntPtr.Zero ? Marshal.PtrToStringAnsi(pEndorsements) : "";
                string taxExitRequirements = pTaxExitRequirements != IntPtr.Zero ? Marshal.PtrToStringAnsi(pTaxExitRequirements) : "";
                string dateAndTimeOfPersonalization = pDateAndTimeOfPersonalization != IntPtr.Zero ? Marshal.PtrToStringAnsi(pDateAndTimeOfPersonalization) : "";
                string personalizationSystemSerialNumber = pPersonalizationSystemSerialNumber != IntPtr.Zero ? Marshal.PtrToStringAnsi(pPersonalizationSystemSerialNumber) : "";

                string[] otherPeopleNames = null;
                byte[] imageOfFrontOfDocument = null;
                byte[] imageOfRearOfDocument = null;

                // The other people's names stay null when the count is zero.
                if (otherPeopleNamesCount > 0)
                {
                    IntPtr[] ptrArr = new IntPtr[otherPeopleNamesCount];
                    Marshal.Copy(pOtherPeopleNames, ptrArr, 0, otherPeopleNamesCount);
                    otherPeopleNames = new string[otherPeopleNamesCount];
                    for (int i = 0; i < otherPeopleNamesCount; i++)
                    {
                        otherPeopleNames[i] = ptrArr[i] != IntPtr.Zero ? Marshal.PtrToStringAnsi(ptrArr[i]) : "";
                    }
                }

                // Each image stays null when its reported length is zero or less. Otherwise
                // exactly that many bytes are copied.
                if (imageOfFrontSL > 0)
                {
                    imageOfFrontOfDocument = new byte[imageOfFrontSL];
                    Marshal.Copy(pImageOfFrontOfDocument, imageOfFrontOfDocument, 0, imageOfFrontSL);
                }

                if (imageOfRearSL > 0)
                {
                    imageOfRearOfDocument = new byte[imageOfRearSL];
                    Marshal.Copy(pImageOfRearOfDocument, imageOfRearOfDocument, 0, imageOfRearSL);
                }

                return new Types.DocumentDetails(issuingAuthority, dateOfIssue, otherPeopleNames, endorsements, taxExitRequirements, imageOfFrontOfDocument, imageOfRearOfDocument, dateAndTimeOfPersonalization, personalizationSystemSerialNumber);
            }
            finally
            {
                // Frees only a block native code actually set, without checking the result.
                if (pBlock != IntPtr.Zero)
                    EpassNative.EPassFree(pBlock);
            }
        }

        /// <summary>
        /// Checks a file's signature against the native store with 0 as the third argument. The six
        /// outputs are cast in this order: document signer trust status, document signer
        /// certificate signature, file signature, message digest, document signer validity, country
        /// signer validity.
        /// </summary>
        internal FileAuthenticationResults CheckFileSignature(Passport passport, Types.FileType file)
        {
            int documentSignerTrustStatus;
            int documentSignerCertificateSignatureCheck, fileSignatureCheck, fileMessageDigestCheck;
            int documentSignerCertificateValidity;
            int countrySignerCertificateValidity;

            Assert(EpassNative.EPassCheckFileSignature(passport.Handle, (int)file, 0, out documentSignerTrustStatus, out documentSignerCertificateSignatureCheck, out fileSignatureCheck, out fileMessageDigestCheck, out documentSignerCertificateValidity, out countrySignerCertificateValidity));

            return new FileAuthenticationResults((Types.AuthenticationResult)documentSignerTrustStatus, (Types.AuthenticationResult)documentSignerCertificateSignatureCheck, (Types.AuthenticationResult)fileSignatureCheck, (Types.AuthenticationResult)fileMessageDigestCheck, (Types.CertificateValidity)documentSignerCertificateValidity, (Types.CertificateValidity)countrySignerCertificateValidity);
        }

        /// <summary>
        /// Checks the signature against caller-supplied certificates. Each certificate's bytes are
        /// wrapped in a NativeArray, and their pointers go into an array with a parallel array of
        /// lengths. For example, two certificates give count 2, two data pointers and their two
        /// byte lengths. The pointer array is pinned for the call and released afterwards, along
        /// with every NativeArray.
        /// </summary>
        internal FileAuthenticationResults CheckFileSignature(Passport passport, Types.FileType file, RawCertificate[] certificates)
        {
            int documentSignerTrustStatus;
            int documentSignerCertificateSignatureCheck, fileSignatureCheck, fileMessageDigestCheck;
            int documentSignerCertificateValidity;
            int countrySignerCertificateValidity;

            int[] lengths = new int[certificates.Length];
            for (int i = 0; i < certificates.Length; i++)
            {
                lengths[i] = certificates[i].RawData.Length;
            }

            NativeArray[] certsPtr = new NativeArray[certificates.Length];
            for (int i = 0; i < certificates.Length; i++)
            {
                certsPtr[i] = new NativeArray(certificates[i].RawData);
            }

            IntPtr[] nPtrs = new IntPtr[certificates.Length];

            for (int i = 0; i < certificates.Length; i++)
            {
                nPtrs[i] = certsPtr[i].DataPointer;
            }

            // Pinning keeps the garbage collector from moving the pointer array while native code
            // reads it through pAddress.
            GCHandle pinnedPtrArray = GCHandle.Alloc(nPtrs, GCHandleType.Pinned);
            IntPtr pAddress = pinnedPtrArray.AddrOfPinnedObject();


            Assert(EpassNative.EPassCheckFileSignatureWithCSCACertificates(passport.Handle, (int)file, certificates.Length, pAddress, lengths, out documentSignerTrustStatus, out documentSignerCertificateSignatureCheck, out fileSignatureCheck, out fileMessageDigestCheck, out documentSignerCertificateValidity, out countrySignerCertificateValidity));

            var results = new FileAuthenticationResults((Types.AuthenticationResult)documentSignerTrustStatus, (Types.AuthenticationResult)documentSignerCertificateSignatureCheck, (Types.AuthenticationResult)fileSignatureCheck, (Types.AuthenticationResult)fileMessageDigestCheck, (Types.CertificateValidity)documentSignerCertificateValidity, (Types.CertificateValidity)countrySignerCertificateValidity);

            // Unpinned only after the native call has returned and its outputs are read.
            pinnedPtrArray.Free();

            // Releases the memory holding the certificate bytes once native code no longer reads
            // it.
            foreach (var nd in certsPtr)
            {
                nd.Free();
            }
            return results;
        }

        /// <summary>
        /// Fetches the document signer certificate that native code reports for a file, together
        /// with its signer id.
        /// </summary>
        internal RawCertificate GetDocumentSignerCertificate(Passport passport, Types.FileType file)
        {
            int lengthCertData;
            IntPtr certData = default(IntPtr);

            int signerIdLength;
            IntPtr pSignerId = default(IntPtr);

            Assert(EpassNative.EPassGetDocumentSignerCertificate(passport.Handle, (int)file, out lengthCertData, out certData, out signerIdLength, out pSignerId));

            // Both the certificate bytes and the signer id bytes are copied into managed arrays of
            // the lengths native code reports.
            byte[] rawData = new byte[lengthCertData];
            Marshal.Copy(certData, rawData, 0, lengthCertData);

            byte[] signerId = new byte[signerIdLength];
            Marshal.Copy(pSignerId, signerId, 0, signerIdLength);

            return new RawCertificate(rawData, signerId);
        }

        /// <summary>
        /// Returns the hash check outcome for one data group as an enum. A nonzero native result
        /// still throws before any outcome is returned.
        /// </summary>
        internal Types.AuthenticationResult CheckDataGroupHash(Passport passport, int datagroup)
        {
            int result;
            Assert(EpassNative.EPassCheckDatagroupHash(passport.Handle, datagroup, out result));
            return (Types.AuthenticationResult)result;
        }

        /// <summary>
        /// Writes the native certificate store to the given file. The name is passed unchanged.
        /// </summary>
        internal void SaveCertificateDatabase(string filename)
        {
            Assert(EpassNative.EPassSaveCertificateDatabase(filename));
        }

        /// <summary>
        /// Loads the native certificate store from the given file. A nonzero result is raised
        /// through Assert.
        /// </summary>
        internal void LoadCertificateDatabase(string filename)
        {
            Assert(EpassNative.EPassLoadCertificateDatabase(filename));
        }

        /// <summary>
        /// Adds CV or X509 certificate bytes to the native store and saves the returned reference
        /// on the certificate. RemoveCertificate, GetPrivateKey and SetCVCertificateKey later pass
        /// that reference back. Any other type throws InvalidParameter before native code is
        /// called.
        /// </summary>
        internal void AddCertificate(Certificate cert)
        {
            if (cert.CertificateType == Types.CertificateType.CV)
            {
                IntPtr reference = default(IntPtr);
                Assert(EpassNative.EPassAddCVCertificate(cert.RawData, cert.RawData.Length, out reference));
                cert.Reference = reference;
            }
            else if (cert.CertificateType == Types.CertificateType.X509)
            {
                IntPtr reference = default(IntPtr);
                Assert(EpassNative.EPassAddX509Certificate(cert.RawData, cert.RawData.Length, out reference));
                cert.Reference = reference;
            }
            else
            {
                throw new EPassException(Types.Result.InvalidParameter, "Unknown certificate type");
            }
        }

        /// <summary>
        /// Clears the stored reference only after native removal succeeds, since Assert throws
        /// first on failure.
        /// </summary>
        internal void RemoveCertificate(Certificate cert)
        {
            Assert(EpassNative.EPassRemoveCertificate(cert.Reference));
            cert.Reference = IntPtr.Zero;
        }

        /// <summary>
        /// Parses certificate bytes without adding them to the store. The CV path returns text
        /// fields plus terminal type, holder role and key length. The X509 path returns subject,
        /// issuer and country. Any other type returns null.
        /// </summary>
        internal CertificateInformation GetCertificateInformation(Certificate cert)
        {
            if (cert.CertificateType == Types.CertificateType.CV)
            {
                IntPtr pAuthorityReference, pHolderReference, pCountryCode, pEffectiveDate, pExpirationDate, pHashAlgorithm, pHandle;
                int tt, role;
                int keyLength;

                Assert(EpassNative.EPassGetCVCertificateInfo(cert.RawData, cert.RawData.Length, out pAuthorityReference, out pHolderReference, out pCountryCode, out pEffectiveDate, out pExpirationDate, out tt, out role, out pHashAlgorithm, out keyLength, out pHandle));

                string authorityReference = pAuthorityReference != IntPtr.Zero ? Marshal.PtrToStringAnsi(pAuthorityReference) : "";
                string holderReference = pHolderReference != IntPtr.Zero ? Marshal.PtrToStringAnsi(pHolderReference) : "";
                string countryCode = pCountryCode != IntPtr.Zero ? Marshal.PtrToStringAnsi(pCountryCode) : "";
                string effectiveDate = pEffectiveDate != IntPtr.Zero ? Marshal.PtrToStringAnsi(pEffectiveDate) : "";
                string expirationDate = pExpirationDate != IntPtr.Zero ? Marshal.PtrToStringAnsi(pExpirationDate) : "";
                string hashAlgorithm = pHashAlgorithm != IntPtr.Zero ? Marshal.PtrToStringAnsi(pHashAlgorithm) : "";

                // Plain casts: unmatched native values keep their numbers.
                Types.TerminalType terminalType = (Types.TerminalType)tt;
                Types.CertificateHolderRole certificateHolderRole = (Types.CertificateHolderRole)role;

                // Runs after every string has been copied, so freeing the handle does not affect
                // the returned values.
                if (pHandle != IntPtr.Zero)
                {
                    EpassNative.EPassFree(pHandle);
                }
                return new CvCertificateInformation(authorityReference, holderReference, countryCode, effectiveDate, expirationDate, terminalType, certificateHolderRole, hashAlgorithm, keyLength);
            }
            else if (cert.CertificateType == Types.CertificateType.X509)
            {
                IntPtr pCountryCode;
                IntPtr pSubject, pIssuer;

                Assert(EpassNative.EPassGetX509CertificateInfo(cert.RawData, cert.RawData.Length, out pSubject, out pIssuer, out pCountryCode));

                // In the X509 branch, subject, issuer and country code are read directly without null
                // checks.
                string countryCode = Marshal.PtrToStringAnsi(pCountryCode);
                string subject = Marshal.PtrToStringAnsi(pSubject);
                string issuer = Marshal.PtrToStringAnsi(pIssuer);

                return new X509CertificateInformation(subject, issuer, countryCode);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Counts certificates through the native store. A null parent passes IntPtr.Zero in place
        /// of a reference, and otherwise the parent's stored reference is used.
        /// </summary>
        internal int GetX509CertificateCount(X509Certificate parentCert)
        {
            int count;
            if (parentCert == null)
            {
                Assert(EpassNative.EPassGetX509CertificateCount(IntPtr.Zero, out count));
                return count;
            }
            else
            {
                Assert(EpassNative.EPassGetX509CertificateCount(parentCert.Reference, out count));
                return count;
            }
        }

        /// <summary>
        /// Uses the same parent convention as GetX509CertificateCount. A zero certificate pointer
        /// returns null. Otherwise the raw bytes are copied out, the block is freed, and the
        /// pointer becomes the new certificate's reference.
        /// </summary>
        internal X509Certificate GetX509Certificate(X509Certificate parentCert, int index)
        {
            IntPtr pCert = default(IntPtr);
            if (parentCert == null)
            {
                Assert(EpassNative.EPassGetX509Certificate(IntPtr.Zero, index, out pCert));
            }
            else
            {
                Assert(EpassNative.EPassGetX509Certificate(parentCert.Reference, index, out pCert));
            }

            if (pCert == IntPtr.Zero)
            {
                return null;
            }

            IntPtr rawDataPtr = default(IntPtr);
            IntPtr pBlock = default(IntPtr);
            int size;
            Assert(EpassNative.EPassGetRawCertificate(pCert, out rawDataPtr, out size, out pBlock));
            byte[] rawData = new byte[size];
            Marshal.Copy(rawDataPtr, rawData, 0, size);

            Assert(EpassNative.EPassFree(pBlock));
            return new X509Certificate(pCert, rawData);
        }

        /// <summary>
        /// The CV counterpart of GetX509CertificateCount, with the same null-parent handling.
        /// </summary>
        internal int GetCvCertificateCount(CvCertificate parentCert)
        {
            int count;
            if (parentCert == null)
            {
                Assert(EpassNative.EPassGetCVCertificateCount(IntPtr.Zero, out count));
                return count;
            }
            else
            {
                Assert(EpassNative.EPassGetCVCertificateCount(parentCert.Reference, out count));
                return count;
            }
        }

        /// <summary>
        /// The CV counterpart of GetX509Certificate. A zero pointer gives null, and otherwise the
        /// raw bytes are copied before the block is freed.
        /// </summary>
        internal CvCertificate GetCvCertificate(CvCertificate parentCert, int index)
        {
            IntPtr pCert = default(IntPtr);
            if (parentCert == null)
            {
                Assert(EpassNative.EPassGetCVCertificate(IntPtr.Zero, index, out pCert));
            }
            else
            {
                Assert(EpassNative.EPassGetCVCertificate(parentCert.Reference, index, out pCert));
            }

            if (pCert == IntPtr.Zero)
            {
                return null;
            }

            IntPtr rawDataPtr = default(IntPtr);
            IntPtr pBlock = default(IntPtr);
            int size;
            Assert(EpassNative.EPassGetRawCertificate(pCert, out rawDataPtr, out size, out pBlock));
            byte[] rawData = new byte[size];
            Marshal.Copy(rawDataPtr, rawData, 0, size);

            Assert(EpassNative.EPassFree(pBlock));
            return new CvCertificate(pCert, rawData);
        }

        /// <summary>
        /// Sends key bytes and their length for the certificate's stored reference, which
        /// AddCertificate or GetCvCertificate set.
        /// </summary>
        internal void SetCVCertificateKey(CvCertificate cert, byte[] keyData)
        {
            Assert(EpassNative.EPassSetCVCertificateKey(cert.Reference, keyData, keyData.Length));
        }

        /// <summary>
        /// Returns the private key bytes for a certificate reference, or null when the reported
        /// length is zero or less. Bytes are copied before the block is freed.
        /// </summary>
        internal byte[] GetPrivateKey(Certificate cert)
        {
            IntPtr pBlock = default(IntPtr);
            IntPtr pBuffer = default(IntPtr);
            int cbBuffer;
            EpassNative.Assert(EpassNative.EPassGetPrivateKey(cert.Reference, out pBuffer, out cbBuffer, out pBlock));
            if (cbBuffer <= 0)
            {
                return null;
            }
            byte[] buffer = new byte[cbBuffer];
            Marshal.Copy(pBuffer, buffer, 0, cbBuffer);
            Assert(EpassNative.EPassFree(pBlock));
            return buffer;
        }

        #region RevocationLists

        /// <summary>
        /// Adds revocation list bytes natively and stores the returned reference on the list
        /// object.
        /// </summary>
        internal void AddRevocationList(RevocationList revocationList)
        {
            IntPtr pReference = default(IntPtr);
            EpassNative.Assert(EpassNative.EPassAddRevocationList(revocationList.RawData, revocationList.RawData.Length, out pReference));
            revocationList.Reference = pReference;
        }

        /// <summary>
        /// Builds one RevocationList per native index from 0 to count-1, copying each raw buffer
        /// before freeing its block. The object keeps the native pointer as its reference. A count
        /// of zero gives an empty array.
        /// </summary>
        internal RevocationList[] GetAllRevocationLists()
        {
            int count = 0;
            EpassNative.Assert(EpassNative.EPassGetRevocationListCount(out count));

            RevocationList[] returnList = new RevocationList[count];
            for (int i = 0; i < count; i++)
            {
                IntPtr pRev = default(IntPtr);
                EpassNative.Assert(EpassNative.EPassGetRevocationList(i, out pRev));

                IntPtr pRaw = default(IntPtr);
                int lenRaw = 0;
                IntPtr pBlock = default(IntPtr);
                EpassNative.Assert(EpassNative.EPassGetRawRevocationList(pRev, out pRaw, out lenRaw, out pBlock));
                byte[] rawData = new byte[lenRaw];
                Marshal.Copy(pRaw, rawData, 0, lenRaw);
                Assert(EpassNative.EPassFree(pBlock));

                returnList[i] = new RevocationList(pRev, rawData);
            }
            return returnList;
        }
        
        /// <summary>
        /// Removes the list by its stored reference. The reference stays on the object afterwards.
        /// </summary>
        internal void RemoveRevocationList(RevocationList revocationList)
        {
            EpassNative.Assert(EpassNative.EPassRemoveRevocationList(revocationList.Reference));
        }
        
        #endregion

        #region MasterLists

        /// <summary>
        /// Adds master list bytes natively and stores the returned reference on the list object.
        /// </summary>
        internal void AddMasterList(MasterList masterList)
        {
            IntPtr pReference = default(IntPtr);
            EpassNative.Assert(EpassNative.EPassAddMasterList(masterList.RawData, masterList.RawData.Length, out pReference));
            masterList.Reference = pReference;
        }

        /// <summary>
        /// Removes the master list by its stored reference. The reference stays on the object
        /// afterwards.
        /// </summary>
        internal void RemoveMasterList(MasterList masterList)
        {
            EpassNative.Assert(EpassNative.EPassRemoveMasterList(masterList.Reference));
        }

        /// <summary>
        /// Same walk as GetAllRevocationLists: count first, then each index's reference and raw
        /// bytes. Each block is freed after its bytes are copied.
        /// </summary>
        internal MasterList[] GetAllMasterLists()
        {
            int count = 0;
            EpassNative.Assert(EpassNative.EPassGetMasterListCount(out count));

            MasterList[] returnList = new MasterList[count];

            for (int i = 0; i < count; i++)
            {
                IntPtr reference = default(IntPtr);
                EpassNative.Assert(EpassNative.EPassGetMasterList(i, out reference));

                IntPtr pRaw = default(IntPtr);
                IntPtr pBlock = default(IntPtr);
                int lenRaw = 0;
                EpassNative.Assert(EpassNative.EPassGetRawMasterList(reference, out pRaw, out lenRaw, out pBlock));
                byte[] rawData = new byte[lenRaw];
                Marshal.Copy(pRaw, rawData, 0, lenRaw);

                Assert(EpassNative.EPassFree(pBlock));

                returnList[i] = new MasterList(reference, rawData);
            }

            return returnList;
        }

        /// <summary>
        /// Returns native descriptive text for a master list. The native result is not checked
        /// through Assert, and a zero pointer gives "".
        /// </summary>
        internal string GetMasterListInfo(MasterList masterList)
        {
            IntPtr pInfo = default(IntPtr);
            EpassNative.EPassGetMasterListInfo(masterList.Reference, out pInfo);
            return pInfo != IntPtr.Zero ? Marshal.PtrToStringAnsi(pInfo) : "";
        }

        #endregion

        #region callbackProxys

        /// <summary>
        /// Forwards native log messages to whichever delegate onLogging holds at call time.
        /// Messages are dropped while it is null. Created with the singleton as an instance field
        /// initializer, so it exists before InitializeFramework passes it to native code.
        /// </summary>
        private EpassNative.TLoggingCallback onLoggingProxy = new EpassNative.TLoggingCallback(
             (message) =>
             {
                 if (onLogging != null)
                 {
                     onLogging(message);
                 }
             });
        #endregion
    }
}
