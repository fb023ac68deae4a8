using System;
using System.Linq;

namespace Calrefen.ePass
{
    /// <summary>
    /// Masterlists can be used to prevent usage of revoked certifications, 
    /// which is achieved by matching the serial numbers of these certifications inside revocation lists 
    /// against the stored values inside certificates. 
    /// Because not every revocation list is digitally signed it may occur that they are faked. 
    /// With the knowledge of trusted certifications provided inside MasterLists the trust value of revocation lists can be improved.
    /// 
    /// MasterLists are often sent as CMS messages containing at least one ECDSA certificate, 
    /// but the ePass APIs can only handle CVCertificates, which is why this class is used 
    /// to extract all CVCerts from a single MasterList.
    /// </summary>
    public class Masterlist : CertObject
    {
        /// <summary>
        /// Creates a new Masterlist instance.
        /// </summary>
        /// <param name="data">Raw data of a MasterList.</param>
        public Masterlist(Byte[] data)
            : base(CertItemType.Masterlist, data)
        { }

        /// <summary>
        /// Access a stored Masterlist by index.
        /// </summary>
        /// <param name="index">The index inside a 0 based indexed list.</param>
        public Masterlist(int index)
            : base(CertItemType.Masterlist, index)
        { }

        #region PROPERTIES

        /// <summary>
        /// The country of the apparent issuer of CVCerts signed within this MasterList.
        /// </summary>
        public String IssuerCountry
        {
            // Like every getter here, this reads a named field from the native map each time it is
            // called.
            get { return GetString("IssuerCountry"); }
        }

        /// <summary>
        /// The organization of the apparent issuer of CVCerts signed within this MasterList.
        /// </summary>
        public String IssuerOrganization
        {
            get { return GetString("IssuerOrganization"); }
        }

        /// <summary>
        /// The organization unit of the apparent issuer of CVCerts signed within this MasterList.
        /// </summary>
        public String IssuerOrganizationUnit
        {
            get { return GetString("IssuerOrganizationUnit"); }
        }

        /// <summary>
        /// The common name of the apparent issuer of CVCerts signed within this MasterList.
        /// </summary>
        public String IssuerCommon
        {
            get { return GetString("IssuerCommon"); }
        }

        /// <summary>
        /// The (trusted) signing time of CVCerts within this MasterList.
        /// </summary>
        public String SigningTime
        {
            get { return GetString("SigningTime"); }
        }
        #endregion
    }
}
