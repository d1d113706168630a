/*
 * Runs the game through PlayerRun scripts and checks the screen text captured after each step,
 * along with the saved XML files. Screen 0 is the first screen shown, and each later entry follows
 * one script command.
 */
using Xunit;

public class StartTests
{
  [Fact]
  public void FirstStartChoosesTheEditionAndAcceptsTheLicenceOnce()
  {
    var player = new PlayerRun();
    // Screens run in order: start screen, splash, edition chooser, licence with Play disabled,
    // then Play enabled.
    string[] screens = PlayerRun.Screens(player.Run("click Start", "wait 10", "click Germany", "click OK"));
    Assert.Contains("button     (0,0 1024x768)               Start", screens[0]);
    Assert.Contains("SplashLoading", screens[1]);
    Assert.Contains("Choose your edition", screens[2]);
    Assert.Contains("accept these terms", screens[3]);
    Assert.Contains("Play (disabled)", screens[3]);
    Assert.Contains("Play\n", screens[4]);
    Assert.Contains("Edition=\"DE\"", player.Saved("UserConfig.xml"));
    Assert.Contains("AcceptedLicense=\"true\"", player.Saved("UserConfig.xml"));

    // Restart keeps the saved files, so the edition and licence prompts must not come back.
    screens = player.Restart();
    Assert.Contains("Play\n", screens[0]);
    Assert.DoesNotContain("Choose your edition", screens[0]);
    Assert.DoesNotContain("accept these terms", screens[0]);
  }

  [Fact]
  public void MainMenuSlidesTheCustomisePanelAndSavesTheDressColour()
  {
    var player = new PlayerRun();
    // The clicks at screen coordinates open the customise panel, set the dress colour slider and
    // close the panel again; 180 is then found in Profiles.xml.
    string[] screens = player.FromMainMenu("click >", "wait 10", "click 150 672", "click 600 500", "wait 10");
    Assert.DoesNotContain("Dress colour", screens[0]);
    Assert.Contains("label      (20,628 260x20)              Dress colour", screens[2]);
    Assert.Contains("slider     (20,665 260x16)               [180]", screens[3]);
    Assert.DoesNotContain("Dress colour", screens[5]);
    Assert.Contains("DressColor:180", player.Saved("Profiles.xml"));
  }

  [Fact]
  public void ExitAsksFirstAndEndsTheGame()
  {
    // Escape opens the quit question and Back dismisses it; the first Exit asks again and the
    // second ends the game.
    string[] screens = new PlayerRun().FromMainMenu("key Escape", "click Back", "click Exit", "click Exit");
    Assert.Contains("Do you really want to quit?", screens[1]);
    Assert.DoesNotContain("Do you really want to quit?", screens[2]);
    Assert.Contains("Do you really want to quit?", screens[3]);
    Assert.Contains("(quit)", screens[4]);
  }
}
