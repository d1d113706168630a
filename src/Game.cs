using System.Xml.Serialization;
using Magic;
using Magic.Gui;
using Magic.Gui.Unity;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Graphics;
using Magic.Gui.Unity.Reader;
using Magic.Http;
using Magic.Http.Unity;
using Magic.Game;
using Magic.Game.Common;
using Magic.Game.Common.Data;
using Magic.Game.Common.Profile;
using Magic.Game.Common.Serialization.Xml;
using Magic.Game.States;
using Magic.Game.States.Major;
using Magic.Game.States.Minor;
using Magic.Unity;
using Magic.Unity.Css;
using Magic.Unity.Input;
using Magic.Unity.Serialization.Xml;
using Network;

public class Game : PersistenceState
{
}
