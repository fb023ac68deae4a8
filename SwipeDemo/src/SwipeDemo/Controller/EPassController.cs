using System.Drawing;
using System.Linq;
using Calrefen.EPass;
using Calrefen.EPass.Types;

namespace SwipeDemo.Controller
{
    /// <summary>
    /// The RFID reader and the document on it, through ePassApi3Net's Framework and Passport: the
    /// first reader that the library lists is used. Callers hold Sync.RfidReaderAccessMutex.
    /// </summary>
    class EPassController
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(EPassController));
        private static EPassController instance;

        private string reader;
        private Passport passport;

        public static EPassController GetInstance()
        {
            lock (typeof(EPassController))
            {
                if (instance == null)
                    instance = new EPassController();
                return instance;
            }
        }

        private EPassController()
        {
            Framework.Instance.InitializeFramework();
        }

        public void UpdateReaders()
        {
            reader = Framework.Instance.GetPassportReaderList().FirstOrDefault();
        }

        public bool IsReaderReadyToUse()
        {
            return reader != null;
        }

        /// <summary>Whether a document lies on the reader; false when the reader has gone.</summary>
        public bool IsPassportPresent()
        {
            Passport found;
            try
            {
                found = reader == null ? null : Framework.Instance.GetPassport(reader, ShareMode.Shared);
            }
            catch (EPassException)
            {
                return false;
            }
            found?.Release();
            return found != null;
        }

        /// <summary>Opens the document on the reader with BAC; false when there is none or the MRZ is refused.</summary>
        public bool ConnectToPassport(string mrz)
        {
            passport = reader == null ? null : Framework.Instance.GetPassport(reader, ShareMode.Shared);
            if (passport == null)
                return false;
            try
            {
                passport.Initialize(ShareMode.Shared);
                passport.Authenticate(AuthenticationType.BAC, mrz, SecretType.MRZ);
                return true;
            }
            catch (EPassException e)
            {
                log.Warn("BAC refused: " + e.Message);
                return false;
            }
        }

        public string GetMrz(int dg)
        {
            return passport.GetMrz(dg);
        }

        /// <summary>The first image of the data group, as PNG, which System.Drawing decodes.</summary>
        public Image GetImage(int dg)
        {
            return Framework.Instance.ConvertImage(passport.GetImages(dg)[0], ImageFormat.Png).Image;
        }

        public void DisconnectFromPassport()
        {
            passport?.Release(DisconnectMode.ResetCard);
            passport = null;
        }
    }
}
