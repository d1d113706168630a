/*
 * Social network kinds; its only member is also the default value.
 */
namespace Magic.Game.Common.Profile
{
    public enum SocialNetworkType
    {
        FACEBOOK
    }
}
