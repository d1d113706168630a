/*
 * Exposes the user configuration as a ConfigHolder of XmlUserConfig, adding no members of its own.
 */
using GameServer;
using Magic.Game.Common.User;
using System.Xml.Serialization;

namespace Client.Screens
{
  public class UserConfigState : ConfigHolder<XmlUserConfig>
  {
  }
}
