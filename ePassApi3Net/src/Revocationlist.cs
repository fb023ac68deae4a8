using System;

namespace Calrefen.ePass
{
    /// <summary>
    /// Retrieve information about a RevocationList.
    /// </summary>
    public class Revocationlist : CertObject
    {
        /// <summary>
        /// Creates a new RevocationList instance.
        /// </summary>
        /// <param name="data">Raw data of a RevocationList.</param>
        public Revocationlist(Byte[] data)
            : base(CertItemType.Revocationlist, data)
        { }

        /// <summary>
        /// Access a stored RevocationList by index.
        /// </summary>
        /// <param name="index">The index inside a 0 based indexed list.</param>
        public Revocationlist(int index)
            : base(CertItemType.Revocationlist, index)
        { }

        #region PROPERTIES

        /// <summary>
        /// The country of the apparent issuer of this RevocationList.
        /// </summary>
        public String IssuerCountry
        {
            get { return GetString("IssuerCountry"); }
        }

        /// <summary>
        /// The organization of the apparent issuer of this RevocationList.
        /// </summary>
        public String IssuerOrganization
        {
            get { return GetString("IssuerOrganization"); }
        }

        /// <summary>
        /// The organization unit of the apparent issuer of this RevocationList.
        /// </summary>
        public String IssuerOrganizationUnit
        {
            get { return GetString("IssuerOrganizationUnit"); }
        }

        /// <summary>
        /// The common name of the apparent issuer of this RevocationList.
        /// </summary>
        public String IssuerCommon
        {
            get { return GetString("IssuerCommon"); }
        }
        #endregion
    }
}
