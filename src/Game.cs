using System.Xml.Serialization;
using Magic;
using Magic.Gui;
using Magic.Gui.Unity;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using Magic.Game;
using Magic.Game.Common;
using Magic.Game.Common.Profile;
using Network;
using Client.Screens;
using GameServer;
using SkiRacing;

/// <summary>
/// The root state: loads the app config, registers the game's screens, keeps the settings,
/// sets the edition and its language, shows the start screen and the splash that loads the bundles,
/// runs the start steps and then opens the menu. The menu mode and the race mode hand over to each
/// other through the loading screen.
/// </summary>
public class Game : PersistenceState
{
  public override void OnEnable2()
  {
    base.OnEnable2();
    ConfigApp.Load();
    Register<ModeMenu, ModeGameMenu>();
    Register<MainMenu, DressColorState>();
    Register<GameOptionsMenu, SettingsMenu>();
    Register<HelpMenu, HelpPagesState>();
    Register<CreditsMenu, HelpTextState>();
    Register<ConsentMenu, TermsToggleState>();
    Register<LoginMenu, CompetitionRanksState>();
    Register<TrackSelectionState, TrackSelectionMenu>();
    Register<ChildHostState, RaceGameState>();
    // The menu's play action opens the race state, and the race state's child-added callback
    // reopens the menu, so the two modes hand over to each other.
    GetState<ModeMenu>().GotoModePlayAction = () => AddChild<RaceGameState>();
    GetState<RaceGameState>().ChildAddedCallback = () => AddChild<ModeMenu>();

    AddChild<Protocols.ProtocolUpdater>();
    AddChild<App.AssetBundles.AssetBundleManager>();
    AddChild<Persistence.OnlineUpdateManager>();
    AddChild<EditionSettings>();
    AddChild<UserConfigState>();
    AddChild<ProfileController>();
    var editions = ((XmlGameSettings)GetState<EditionSettings>().GameSettings).Editions;
    // The first listed edition is always chosen; an empty editions list would throw here.
    GetState<EditionSettings>().SetEdition(editions[0]);
    AddChild<Persistence.StartScreenState>();
  }

  /// <summary>The back quote key opens and closes the debug console.</summary>
  public override void OnUpdate2()
  {
    base.OnUpdate2();
    if (UnityEngine.Input.GetKeyDown(UnityEngine.KeyCode.BackQuote))
    {
      var console = GetState<ConsolePanel>();
      // The same key closes the console when it is open and opens it otherwise.
      if (console.IsOpen())
        console.Close();
      else
        AddChild(console);
    }
  }

  public override void OnChildClosed(ControlNode node)
  {
    base.OnChildClosed(node);
    // Closing the splash leads to the edition chooser, and closing the boot step leads to the
    // menu.
    if (node is Persistence.SplashState)
      AddChild<GameEditionChooserState>();
    else if (node is BootStepState)
    {
      var user = GetState<UserConfigState>().Config();
      // The edition's first language is only a fallback for a user with none set, and it is saved
      // before the menu opens.
      if (user.Language == null)
        user.Language = GetState<EditionSettings>().Edition.Languages[0];
      Save();
      AddChild<ModeMenu>();
    }
  }
}
