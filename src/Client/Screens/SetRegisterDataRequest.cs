using GameServer;

namespace Client.Screens
{
    public class SetRegisterDataRequest : Network.Command
    {
        public SetRegisterDataRequest(State state, RegisterData rp) // RegisterParameters
            : base(state, "setregisterdata")
        {
            // username (Nickname) und Fbid bleiben gleich
            AddParameter("pass", rp.Password);
            AddParameter("email", rp.Email);
            AddParameter("firstname", rp.FirstName);
            AddParameter("lastname", rp.LastName);
            AddParameter("birthday", rp.FormatBirthday());
            AddParameter("fk_country", rp.CountryId);
            AddParameter("street", rp.Street);
            AddParameter("streetnumber", rp.StreetNumber);
            AddParameter("place", rp.Place);
            AddParameter("zipcode", rp.ZipCode);
            AddParameter("male", rp.Male);
            AddParameter("optional_fields", rp.OptionalFields);
            if(rp.CountryId != null && rp.CountryId > 0)			// Wenn Country-Id bekannt ist, und sie größer als 0 ist
                AddParameter("location", rp.Location);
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
