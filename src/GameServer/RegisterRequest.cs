/*
 * Registers a new account with a "register" command holding the RegisterData fields, including
 * nickname, Facebook id and client edition; success means only that no error was reported.
 */
using UnityEngine;

namespace GameServer
{
    public class RegisterRequest : Network.Command
    {
        public RegisterRequest(State state, RegisterData rp) // RegisterParameters
            : base(state, "register")
        {
            AddParameter("nick", rp.Nick);       // Nickname
            AddParameter("pass", rp.Password);       // Password
            AddParameter("fbid", rp.FacebookId);       // Facebook-ID
            AddParameter("email", rp.Email);      // eMail
            AddParameter("firstname", rp.FirstName);
            AddParameter("lastname", rp.LastName);
            // Besides returning Year-MM-DD or null, FormatBirthday normalizes rp.Day and rp.Month
            // in place to two digits.
            AddParameter("birthday", rp.FormatBirthday());
            AddParameter("fk_country", rp.CountryId);
            AddParameter("street", rp.Street);
            AddParameter("streetnumber", rp.StreetNumber);
            AddParameter("place", rp.Place);
            AddParameter("zipcode", rp.ZipCode);
            AddParameter("male", rp.Male);
            AddParameter("optional_fields", rp.OptionalFields);
            // Location is sent only when a positive country id is known; a null CountryId also
            // makes the lifted comparison false.
            if(rp.CountryId != null && rp.CountryId > 0)
                AddParameter("location", rp.Location);
            AddParameter("clientedition", rp.ClientEdition);
            AddParameter("language", rp.Language);
            AddParameter("hardwareinfo", rp.HardwareInfo);
            AddParameter("installationid", rp.InstallationId);
            AddParameter("infomode", rp.InfoMode);
        }
        public override bool ReadResponse()
        {
            return !HasError();
        }
    }
}
