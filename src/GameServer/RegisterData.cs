using UnityEngine;

namespace GameServer
{
    public class RegisterData
    {
        public string Day;	// Tag
        public string Month;	// Monat
        public string Year;	// Jahr
        public int? CountryId;     // Country-Id
        public string ClientEdition;	// clientedition
        public string Email;	// eMail
        public string Password;	// Passwort
        public string FacebookId;	// FacebookId
        public string HardwareInfo;	// hardwareinfo
        public string InfoMode;	// infomode
        public string InstallationId;	// installationId
        public bool? Male;    // Geschlecht (true=male)
        public string Language;	// language
        public string FirstName;	// Vorname
        public string Nick;	// Nickname
        public string OptionalFields;
        public int? Location;		// location
        public string LastName;	// Nachname
        public string ZipCode;	// Postleitzahl
        public string Place;	// Wohnort
        public string Street;	// Strasse
        public string StreetNumber;	// Hausnummer

        public RegisterData() { }

        /// <summary>
        /// Returns null unless both Month and Day are set. Year is used as given.
        /// </summary>
        public string FormatBirthday()
        {
            if (Month == null || Day == null)
                return null;

            int number;
            // The fields are overwritten in place, so a second call sees the padded values.
            // Non-numeric input falls back to 12 and 31.
            Month = int.TryParse(Month, out number) ? number.ToString("D2") : "12";	// Wenn int-Monat geparst werden kann, monat als int.toString(2 stellen);
            Day = int.TryParse(Day, out number) ? number.ToString("D2") : "31";	// Wenn int-Tag geparst werden kann, tag als int.toString(2 stellen);
            return Year + "-" + Month + "-" + Day;
        }
    }
}
