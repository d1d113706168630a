/*
 * Sends a "setproperty" command with no owning state, keyed by the lower-cased enum name, with the
 * value sent as Base64 of its UTF-8 bytes.
 */
using System;
using System.Text;

using b;

namespace Client.Screens
{
    public class SetPropertyRequest : Network.Command
    {
        public SetPropertyRequest(Property key, string value)
            : base(null, "setproperty")
        {
            AddParameter("name", key.ToString().ToLower());
            // For example, "hi" is sent as "aGk="; a null value throws in GetBytes.
            AddParameter("value", Convert.ToBase64String(Encoding.UTF8.GetBytes(value)));
        }
        public override bool ReadResponse()
        {
            return !HasError();
        }
    }
}
