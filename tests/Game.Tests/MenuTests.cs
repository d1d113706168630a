/*
 * Drives the player through clicks, waits and key presses, and checks the text dump of each
 * screen. FromMainMenu returns the main menu's dump at index 0 and then one dump per step, so
 * screens[i] is the screen after step i. Restart starts the same player again with what it saved
 * and indexes its dumps the same way. A dump line shows the control kind, its rectangle as (x,y
 * wxh) and its text, and a disabled button is marked "(disabled)".
 */
using Xunit;

public class MenuTests
{
  [Fact]
  public void OptionsTabsSwitchTheirScreenAndBackReturns()
  {
    // Index 1 is the first Options screen. It lists Sound effects and has no ? button, while the
    // main menu at index 6 has one.
    string[] screens = new PlayerRun().FromMainMenu("click Options", "click Graphics", "click Sound", "click Controls", "click Game", "click Back");
    Assert.Contains("Sound effects", screens[1]);
    Assert.DoesNotContain("?", screens[1]);
    Assert.Contains("Fullscreen [off]", screens[2]);
    Assert.Contains("Ambience", screens[3]);
    Assert.DoesNotContain("Fullscreen", screens[3]);
    Assert.Contains("Arrow keys: steer", screens[4]);
    Assert.Contains("Vibration", screens[5]);
    Assert.Contains("Play", screens[6]);
    Assert.Contains("?", screens[6]);
  }

  [Fact]
  public void GameOptionsChangeTheLanguageAndKeepTheChoices()
  {
    var player = new PlayerRun();
    string[] screens = player.FromMainMenu("click Options", "click Vibration", "click Language");
    Assert.Contains("On", screens[1]);
    // The Vibration click turns the value label at (280,196) from On to Off.
    Assert.Contains("label      (280,196 200x20)             Off", screens[2]);
    Assert.Contains("Sprache", screens[3]);
    Assert.Contains("Grafik", screens[3]);
    // After Language is clicked, the value label at (280,146) reads Deutsch and the screen's texts
    // are German at once, without a restart.
    Assert.Contains("label      (280,146 200x20)             Deutsch", screens[3]);
    // The vibration choice is already in UserConfig.xml before the restart.
    Assert.Contains("Vibration=\"false\"", player.Saved("UserConfig.xml"));

    // After the restart the menu is in German, so Options is clicked as "Optionen", and the
    // vibration value still reads Aus.
    screens = player.Restart("click Optionen");
    Assert.Contains("Spielen", screens[0]);
    Assert.Contains("label      (280,196 200x20)             Aus", screens[1]);
  }

  [Fact]
  public void GraphicsApplyIsOnlyEnabledForAnotherResolutionWhichTheNextStartKeeps()
  {
    var player = new PlayerRun();
    // The run starts at 1024x768. "<" goes to 800x600 and enables Apply. ">" returns to 1024x768,
    // the resolution in use, so Apply is disabled again. The second ">" reaches 1920x1080, and
    // Fullscreen is switched on before Apply.
    string[] screens = player.FromMainMenu("click Options", "click Graphics", "click <", "click >", "click >", "click Fullscreen", "click Apply");
    Assert.Contains("Apply (disabled)", screens[2]);
    Assert.Contains("800x600", screens[3]);
    Assert.DoesNotContain("Apply (disabled)", screens[3]);
    Assert.Contains("1024x768", screens[4]);
    Assert.Contains("Apply (disabled)", screens[4]);
    Assert.Contains("1920x1080", screens[5]);
    Assert.Contains("Fullscreen [on]", screens[6]);
    Assert.Contains("Apply (disabled)", screens[7]);
    // After Apply, Apply is disabled again, and a button sits at y 1004, which only fits the
    // applied 1080-pixel height.
    Assert.Contains("button     (60,1004 160x36)", screens[7]);

    // After the restart the Graphics tab shows the kept 1920x1080 in fullscreen. Turning
    // fullscreen off alone is enough to enable Apply.
    screens = player.Restart("click Options", "click Graphics", "click Fullscreen");
    Assert.Contains("1920x1080", screens[2]);
    Assert.Contains("Fullscreen [on]", screens[2]);
    Assert.Contains("Fullscreen [off]", screens[3]);
    Assert.DoesNotContain("Apply (disabled)", screens[3]);
  }

  [Fact]
  public void SoundVolumesAreSavedReloadedAndReset()
  {
    var player = new PlayerRun();
    // The click at (370,200) hits the ambience slider at (220,192 300x16). That slider spans x 220
    // to 520, so 370 is its middle and sets the value to 0.5.
    string[] screens = player.FromMainMenu("click Options", "click Sound", "click 370 200");
    Assert.Contains("slider     (220,192 300x16)              [0.5]", screens[3]);
    // The new volume is in UserConfig.xml before any restart.
    Assert.Contains("<SgPair Id=\"AMBIENCE\" Value=\"0.5\" />", player.Saved("UserConfig.xml"));

    // After the restart the slider reads the saved 0.5, and Default sets it back to 1.
    screens = player.Restart("click Options", "click Sound", "click Default");
    Assert.Contains("slider     (220,192 300x16)              [0.5]", screens[2]);
    Assert.Contains("slider     (220,192 300x16)              [1]", screens[3]);
  }

  [Fact]
  public void HelpPagesTurnAndQuickHelpExplainsTheScreen()
  {
    // Help opens on its first page with Previous disabled. Two Nexts reach the last page, where
    // Next is disabled, and Previous goes back to the page about steering.
    string[] screens = new PlayerRun().FromMainMenu("click Help", "click Next", "click Next", "click Previous", "click Back", "click ?", "click OK");
    Assert.Contains("The race", screens[1]);
    Assert.Contains("Previous (disabled)", screens[1]);
    Assert.DoesNotContain("?", screens[1]);
    Assert.Contains("Next (disabled)", screens[3]);
    Assert.Contains("Steer with the arrow keys", screens[4]);
    // The ? on the main menu shows a quick-help text and disables Play until OK closes it.
    // "Play\n" checks that the label ends the line with no "(disabled)" after it.
    Assert.Contains("The tab at the bottom left changes your dress colour", screens[6]);
    Assert.Contains("Play (disabled)", screens[6]);
    Assert.Contains("Play\n", screens[7]);
  }

  [Fact]
  public void CreditsScrollUntilAClick()
  {
    string[] screens = new PlayerRun().FromMainMenu("click Credits", "wait 30", "click 500 500");
    // Across the "wait 30" step the credits label moves up from y 766.5 to 733.5, a scroll of 33
    // units. A click anywhere then returns to the main menu.
    Assert.Contains("label      (212,766.5 600x300)          Ski Challenge", screens[1]);
    Assert.Contains("label      (212,733.5 600x300)          Ski Challenge", screens[2]);
    Assert.Contains("Play", screens[3]);
  }

  [Fact]
  public void PlayBrowsesTheTracksAndWeathersEachLockedWithoutASignedSeason()
  {
    // Port 0 lets the server take a free port, and server.Port passes that port to the player.
    var server = new Server(0);
    server.Start();
    // Checks start at index 2, after the wait. ">" moves from Slope to Ridge. The two Weather
    // clicks go from Sun to Snow to Ice on Ridge. "<" returns to Slope, and Back returns to the
    // menu.
    string[] screens = new PlayerRun(server.Port).FromMainMenu("click Play", "wait 10", "click >", "click Weather", "click Weather", "click <", "click Back");
    server.Stop();
    Assert.DoesNotContain("Play", screens[2]);
    Assert.Contains("MapSlope", screens[2]);
    Assert.Contains("Locked", screens[2]);
    Assert.Contains("label      (110,330 400x24)             Slope", screens[2]);
    Assert.Contains("label      (290,406 200x20)             Sun", screens[2]);
    Assert.DoesNotContain("Training", screens[2]);
    Assert.Contains("label      (110,330 400x24)             Ridge", screens[3]);
    Assert.Contains("Locked", screens[3]);
    Assert.Contains("Snow", screens[4]);
    Assert.Contains("Ice", screens[5]);
    Assert.Contains("label      (110,330 400x24)             Slope", screens[6]);
    Assert.Contains("Play", screens[7]);
  }

  [Fact]
  public void TheConsoleDocksAndShowsTheLogTail()
  {
    // BackQuote opens the console at the bottom left, with Clear at (5,520). Up moves it to the
    // top (y 2), Right moves it to x 779, and Down puts it back at (5,520). Collapse- turns into
    // Collapse+, and a second BackQuote closes the console. The log tail includes the GUI's own
    // line for creating the console canvas.
    string[] screens = new PlayerRun().FromMainMenu("key BackQuote", "key UpArrow", "key RightArrow", "key DownArrow", "click Collapse-", "key BackQuote");
    Assert.Contains("button     (5,520 100x24)               Clear", screens[1]);
    Assert.Contains("GUI: Create Canvas StateConsole", screens[1]);
    Assert.Contains("button     (5,2 100x24)                 Clear", screens[2]);
    Assert.Contains("button     (779,2 100x24)               Clear", screens[3]);
    Assert.Contains("button     (5,520 100x24)               Clear", screens[4]);
    Assert.Contains("Collapse+", screens[5]);
    Assert.DoesNotContain("Clear", screens[6]);
  }
}
