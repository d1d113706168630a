/*
 * Manages the saved player profiles held in an XmlProfiles config, with CurrentProfile as the
 * index of the active one. The methods read the list through base.Config(), while the hiding
 * Config() returns the active XmlProfile after clamping that index. Login paths select a profile
 * by nickname or append a new one, then drop placeholder default profiles. Next, previous and
 * delete move the index with wrap-around, mark the profile offline and broadcast a
 * ProfileChangedSignal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Magic.Game.Common.Profile;
using GameServer;
using UnityEngine;

namespace Client.Screens
{
    public class ProfileController : ConfigHolder<XmlProfiles>
    {
        public ProfileController()
        {
        }

        public new XmlProfile Config()
        {
            // Clamps before indexing, so a stale index is pulled into range; for example,
            // CurrentProfile 5 with 3 profiles becomes 2. Returns null when no list is loaded.
            if (base.Config().ProfilList != null)
            {
                base.Config().CurrentProfile = Mathf.Clamp(base.Config().CurrentProfile, 0, base.Config().ProfilList.Count - 1);
                return base.Config().ProfilList[base.Config().CurrentProfile];
            }
            return null;
        }

        public XmlProfile SelectOrAddProfile(string nickname, string password)
        {
            // Matches the nickname exactly; the first match becomes current and gets the new
            // password. No ProfileChangedSignal is broadcast here.
            for (int i = 0; i < base.Config().ProfilList.Count; i++)
            {
                if (base.Config().ProfilList[i].Player.Nickname == nickname)
                {
                    XmlProfile xmlProfile = base.Config().ProfilList[base.Config().CurrentProfile = i];
                    xmlProfile.Player.Password = password;
                    return xmlProfile;
                }
            }
            base.Config().ProfilList.Add(new XmlProfile(nickname, password));
            base.Config().CurrentProfile = base.Config().ProfilList.Count - 1;
            // Runs after the new profile is selected, so the index adjustment in
            // RemoveDefaultProfiles keeps it pointing at the new entry.
            RemoveDefaultProfiles();
            return base.Config().ProfilList[base.Config().CurrentProfile];
        }

        public XmlProfile SelectOrAddSocialProfile(string nickname, string socialId, SocialNetworkType socialNetworkType)
        {
            for (int i = 0; i < base.Config().ProfilList.Count; i++)
            {
                if (base.Config().ProfilList[i].Player.Nickname == nickname)
                {
                    XmlProfile xmlProfile = base.Config().ProfilList[base.Config().CurrentProfile = i];
                    xmlProfile.Player.SocialId = socialId;
                    xmlProfile.Player.SocialNetworkType = (int)socialNetworkType;
                    return xmlProfile;
                }
            }
            base.Config().ProfilList.Add(new XmlProfile(nickname, socialId, socialNetworkType));
            base.Config().CurrentProfile = base.Config().ProfilList.Count - 1;
            RemoveDefaultProfiles();
            return base.Config().ProfilList[base.Config().CurrentProfile];
        }

        public XmlProfile SelectNextProfile()
        {
            // Wraps forward: with 3 profiles, index 2 moves to 0.
            base.Config().CurrentProfile = (base.Config().CurrentProfile + 1) % base.Config().ProfilList.Count;
            // The IsOnline setter broadcasts its own signal only when the flag changes, so
            // listeners can receive the signal twice.
            Config().IsOnline = false;
            ControlNode.BroadcastEvent(new ProfileChangedSignal(), true);
            return Config();
        }

        public XmlProfile SelectPreviousProfile()
        {
            // Adding Count before the modulo keeps the result non-negative: index 0 of 3 becomes
            // 2.
            base.Config().CurrentProfile = (base.Config().CurrentProfile - 1 + base.Config().ProfilList.Count) % base.Config().ProfilList.Count;
            Config().IsOnline = false;
            ControlNode.BroadcastEvent(new ProfileChangedSignal(), true);
            return Config();
        }

        public bool HasOwnProfiles()
        {
            // Looks at the first entry only; once RemoveDefaultProfiles has run, no default
            // entries remain anywhere in the list.
            return CurrentConfig != null && CurrentConfig.ProfilList != null && CurrentConfig.ProfilList.Count > 0 && !CurrentConfig.ProfilList[0].IsDefaultProfile;
        }

        public void DeleteCurrentProfile()
        {
            base.Config().ProfilList.Remove(Config());
            // Keeps the index in range after removal: deleting the last of 3 profiles (index 2)
            // leaves 2 entries and index 0.
            base.Config().CurrentProfile %= base.Config().ProfilList.Count;
            Config().IsOnline = false;
            ControlNode.BroadcastEvent(new ProfileChangedSignal(), true);
        }

        public XmlProfile UpdateCurrentProfile(string nickname, string password)
        {
            // Renames the current profile in place without checking whether another profile
            // already uses the nickname.
            XmlProfile xmlProfile = base.Config().ProfilList[base.Config().CurrentProfile];
            xmlProfile.Player.Nickname = nickname;
            xmlProfile.Player.Password = password; 
            return xmlProfile;
        }

        public XmlProfile UpdateCurrentSocialProfile(string nickname, string socialId, SocialNetworkType socialNetworkType)
        {
            XmlProfile xmlProfile = base.Config().ProfilList[base.Config().CurrentProfile];
            xmlProfile.Player.Nickname = nickname;
            xmlProfile.Player.SocialId = socialId;
            xmlProfile.Player.SocialNetworkType = (int)socialNetworkType;
            return xmlProfile;
        }

        private void RemoveDefaultProfiles()
        {
            for (int i = 0; i < base.Config().ProfilList.Count; i++)
            {
                if (base.Config().ProfilList[i].IsDefaultProfile)
                {
                    base.Config().ProfilList.RemoveAt(i);
                    if (i < base.Config().CurrentProfile)
                    {
                        base.Config().CurrentProfile--;
                    }
                    // Re-checks the same position, which now holds the next entry.
                    i--;
                }
            }
        }

        public class ProfileChangedSignal
        {
            public ProfileChangedSignal()
            {
            }
        }
    }
}
