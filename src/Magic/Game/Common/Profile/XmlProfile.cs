/*
 * Defines the XML layout of stored profiles: a Profiles section with a CurrentProfile attribute
 * and a list of Profile entries, each holding Player attributes and the Controls and Settings
 * dictionaries. IsDefaultProfile and IsOnline are marked XmlIgnore, so they exist only at runtime
 * and are never saved.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Magic.Gui.Unity.Controls;
using Client.Screens;

namespace Magic.Game.Common.Profile
{
    [XmlType("Player")]
    public class XmlPlayer
    {
        [XmlAttribute]
        public string Nickname;

        [XmlAttribute]
        public string Password;

        [XmlAttribute]
        public string SocialId;

        /// <summary>
        /// Stays -1 when no social network is attached, as for profiles created with a password.
        /// </summary>
        [XmlAttribute]
        public int SocialNetworkType = -1;
    }

    [XmlType("Profile")]
    public class XmlProfile
    {
        public XmlProfile() { }

        public XmlProfile(string nickname, string encodedPwd)
        {
            Player = new XmlPlayer() { Nickname = nickname, Password = encodedPwd };
        }

        public XmlProfile(string nickname, string socialId, SocialNetworkType socialNetworkType)
        {
            Player = new XmlPlayer() { Nickname = nickname, SocialId = socialId, SocialNetworkType = (int)socialNetworkType };
        }

        public XmlPlayer Player;

        public XmlDictionary Controls = new XmlDictionary();

        public XmlDictionary Settings = new XmlDictionary();

        [XmlIgnore]
        public bool IsDefaultProfile { get { return Player.Nickname == "DefaultUser"; } }

        private bool mIsOnline;

        [XmlIgnore]
        public bool IsOnline
        {
            get { return mIsOnline; }
            set
            {
                // Broadcasts ProfileChangedSignal only on a real change, so setting the same value
                // twice sends nothing.
                if (mIsOnline != value)
                {
                    mIsOnline = value;
                    ControlNode.BroadcastEvent(new ProfileController.ProfileChangedSignal(), true);
                }
            }
        }
    }

    [XmlType("Profiles")]
    public class XmlProfiles : XmlSection
    {
        [XmlAttribute] public int CurrentProfile;
        public List<XmlProfile> ProfilList;
    }
}
