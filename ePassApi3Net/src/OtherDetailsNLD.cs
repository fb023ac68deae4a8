/*
 * Read-only view of a map entry holding person details, with an integer Version and string fields.
 * Names appear both in ICAO form and under the plain Surname and Firstname keys, and each getter
 * returns null when its key is absent.
 */
using System;

namespace Calrefen.ePass
{
    public class OtherDetailsNLD : MapObject
    {
        internal OtherDetailsNLD(PropertyInfo info) : base(info) { }

        public int? Version { get { return GetInt("Version"); } }
        public string BSN { get { return GetString("BSN"); } }
        public string Nationality { get { return GetString("Nationality"); } }
        public string Gender { get { return GetString("Gender"); } }
        public string SurnameICAO { get { return GetString("SurnameICAO"); } }
        public string FirstnameICAO { get { return GetString("FirstnameICAO"); } }
        public string Surname { get { return GetString("Surname"); } }
        public string Firstname { get { return GetString("Firstname"); } }
        public string PlaceOfBirth { get { return GetString("PlaceOfBirth"); } }
        public string LandOfBirth { get { return GetString("LandOfBirth"); } }
    }
}
