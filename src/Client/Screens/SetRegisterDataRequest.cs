/*
 * Sends changed registration details as a "setregisterdata" command built from a RegisterData
 * object, with no client edition parameter, unlike RegisterRequest.
 */
using GameServer;

namespace Client.Screens
{
    public class SetRegisterDataRequest : Network.Command
    {
        public SetRegisterDataRequest(State state, RegisterData registerData)
            : base(state, "setregisterdata")
        {
            // username (Nickname) und Fbid bleiben gleich
            AddParameter("pass", registerData.Password);
            AddParameter("email", registerData.Email);
            AddParameter("firstname", registerData.FirstName);
            AddParameter("lastname", registerData.LastName);
            // FormatBirthday also rewrites Day and Month on registerData to two digits and returns
            // null when either is missing; for example, Month "3" and Day "7" become "03" and
            // "07", while an unparsable month becomes "12" and an unparsable day "31".
            AddParameter("birthday", registerData.FormatBirthday());
            AddParameter("fk_country", registerData.CountryId);
            AddParameter("street", registerData.Street);
            AddParameter("streetnumber", registerData.StreetNumber);
            AddParameter("place", registerData.Place);
            AddParameter("zipcode", registerData.ZipCode);
            AddParameter("male", registerData.Male);
            AddParameter("optional_fields", registerData.OptionalFields);
            if(registerData.CountryId != null && registerData.CountryId > 0)			// Wenn Country-Id bekannt ist, und sie größer als 0 ist
                AddParameter("location", registerData.Location);
            AddParameter("language", registerData.Language);
            AddParameter("hardwareinfo", registerData.HardwareInfo);
            AddParameter("installationid", registerData.InstallationId);
            AddParameter("infomode", registerData.InfoMode);
        }
        public override bool ReadResponse()
        {
            return !HasError();
        }
    }
}
