/*
 * Drives the account screens from the main menu through PlayerRun as a list of click, type and
 * wait steps, and checks the recorded screens and the data held by a Server. xUnit builds a new
 * instance for each test, so each test gets its own Server, started in the constructor and stopped
 * in Dispose. The helpers register accounts and read stored data straight from the server by its
 * request strings, so a test can set up or check the server side without the UI. Screen lines
 * follow the layout of EngineLoop.Drawn (kind, rectangle, text, a disabled mark), and Restart
 * checks what the saved profile file kept.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

/// <summary>The account jobs, in the player against the game server stand-in on a free loopback port.</summary>
public class AccountTests : IDisposable
{
  /// <summary>
  /// Built with 0, the server's real port is read only after Start and handed to the player.
  /// </summary>
  readonly Server server = new Server(0);
  readonly PlayerRun player;

  public AccountTests()
  {
    server.Start();
    player = new PlayerRun(server.Port);
  }

  public void Dispose()
  {
    server.Stop();
  }

  /// <summary>
  /// Twenty-seven steps: each click at a position selects a field and the next type fills it. The
  /// password field gets secret1 but the repeat field gets secret2, so Register stays disabled
  /// until a test adds "click 300 160" and "type \b1", where \b erases one character and turns
  /// secret2 into secret1.
  /// </summary>
  static readonly string[] RegisterForm =
  {
    "click 300 100", "type alice", "click 300 130", "type secret1", "click 300 160", "type secret2",
    "click 300 190", "type alice@mail.example", "click 300 220", "type Alice", "click 300 250", "type Smith",
    "click 230 280", "type 12", "click 290 280", "type 5", "click 380 280", "type 1990", "click female",
    "click 300 340", "type Main Street", "click 300 370", "type 7", "click 300 400", "type Vienna", "click 300 430", "type 1010"
  };

  /// <summary>
  /// Creates the account on the server without the UI; the password sent is the checksum of secret1
  /// that ServerData also sends. In the street value a backslash and a decimal number stand for one
  /// character, which is why the form later shows Ring &amp; Co; 1=A for it.
  /// </summary>
  void Register(string nick)
  {
    server.Handle("command=register&nick=" + nick + "&pass=" + b.AppLog.GetStringIdentifierChecksum("secret1") + "&email=" + nick + "@mail.example&firstname=" + nick
      + "&lastname=Smith&birthday=1990-05-12&fk_country=2&street=Ring \\38 Co\\59 1\\61A&streetnumber=7&place=Vienna&zipcode=1010&male=0");
  }

  /// <summary>
  /// Sends an authorize line and the given command as two newline-separated lines in one call and
  /// returns the answer; tests look for numbered fields in it, such as &amp;2= and &amp;3= for the
  /// first and last name.
  /// </summary>
  string ServerData(string nick, string command)
  {
    return server.Handle("command=authorize&nickname=" + nick + "&password=" + b.AppLog.GetStringIdentifierChecksum("secret1") + "&sessionid=0\ncommand=" + command);
  }

  /// <summary>
  /// Eight steps, so a test that follows a LogIn with more steps finds their screens from index 8
  /// on.
  /// </summary>
  static string[] LogIn(string nick, string password)
  {
    return new[] { "click New", "click Log in", "click 580 315", "type " + nick, "click 580 355", "type " + password, "click Next", "wait 20" };
  }

  [Fact]
  public void ANewPlayerRegistersAfterTheTermsAndIsLoggedInAndSaved()
  {
    // Screen indices count the starting screen as 0, so screens[i] follows step i-1. With 5
    // opening steps and 27 form steps, screens[32] follows the last form entry, while differing
    // passwords still disable Register, and screens[34] follows the \b1 correction.
    string[] screens = player.FromMainMenu(new[] { "click New", "click Register", "click Next", "click I accept the terms of use", "click Next" }
      .Concat(RegisterForm).Concat(new[] { "click 300 160", "type \\b1", "click Register", "wait 20" }).ToArray());
    Assert.Contains("Next (disabled)", screens[3]);
    Assert.Contains("Register (disabled)", screens[RegisterForm.Length + 5]);
    Assert.Contains("Register\n", screens[RegisterForm.Length + 7]);
    Assert.Contains("label      (50,12 180x20)               alice", screens.Last());
    Assert.Contains("Change\n", screens.Last());
    Assert.Contains("Nickname=\"alice\"", player.Saved("Profiles.xml"));
    Assert.Contains("&2=Alice&3=Smith&", ServerData("alice", "getregisterdata"));
  }

  [Fact]
  public void TheCountriesAreAddedInTwoColumnsAndTheChosenOneIsRegistered()
  {
    string[] screens = player.FromMainMenu(new[] { "click New", "click Register", "click I accept the terms of use", "click Next" }
      .Concat(RegisterForm).Concat(new[] { "click 300 160", "type \\b1", "click Choose", "click Italy", "click Register", "wait 20" }).ToArray());
    // With 4 opening steps, index 34 follows click Choose and shows the country buttons in columns
    // at x 302 and 502, rows 30 pixels apart; the next screen shows Italy as the chosen label, and
    // the server then holds 4 in field 5.
    string list = screens[RegisterForm.Length + 7];
    Assert.Contains("button     (502,254 200x30)             Germany", list);
    Assert.Contains("button     (302,284 200x30)             Italy", list);
    Assert.Contains("button     (302,314 200x30)             Other", list);
    Assert.Contains("label      (90,452 160x22)              Italy", screens[RegisterForm.Length + 8]);
    Assert.Contains("&5=4&", ServerData("alice", "getregisterdata"));
  }

  [Fact]
  public void ATakenNicknameShowsTheServersError()
  {
    // The nickname already exists on the server, so the UI registration must fail and the bar
    // keeps DefaultUser.
    Register("alice");
    string[] screens = player.FromMainMenu(new[] { "click New", "click Register", "click I accept the terms of use", "click Next" }
      .Concat(RegisterForm).Concat(new[] { "click 300 160", "type \\b1", "click Register", "wait 20" }).ToArray());
    Assert.Contains("Nickname alice is already taken", screens.Last());
    Assert.Contains("label      (50,12 180x20)               DefaultUser", screens.Last());
  }

  [Fact]
  public void AWrongPasswordShowsTheServersErrorThenTheRightOneLogsIn()
  {
    Register("alice");
    // Five \b steps erase the five characters of nope1 before secret1 is typed; screens[8] follows
    // the first login's wait and screens[9] the click on OK.
    string[] screens = player.FromMainMenu(LogIn("alice", "nope1").Concat(new[] { "click OK", "click 580 355", "type \\b\\b\\b\\b\\bsecret1", "click Next", "wait 20" }).ToArray());
    Assert.Contains("Wrong password", screens[8]);
    Assert.DoesNotContain("Wrong password", screens[9]);
    Assert.Contains("label      (50,12 180x20)               alice", screens.Last());
    Assert.True(!screens.Last().Contains("Log in"), screens.Last());
  }

  [Fact]
  public void ProfilesSwitchByLoggingInAreDeletedAndTheCurrentOneIsKept()
  {
    Register("alice");
    Register("bob");
    // The second login erases alice with five \b steps. After its 16 steps, index 18 follows the
    // wait after <<, 20 the wait after >> and 21 the first Delete's question; the second Delete
    // leaves alice, whose Delete is disabled.
    string[] screens = player.FromMainMenu(LogIn("alice", "secret1").Concat(LogIn("\\b\\b\\b\\b\\bbob", "secret1"))
      .Concat(new[] { "click <<", "wait 20", "click >>", "wait 20", "click Delete", "click Delete", "wait 20" }).ToArray());
    Assert.Contains("label      (50,12 180x20)               bob", screens[16]);
    Assert.Contains("label      (50,12 180x20)               alice", screens[18]);
    Assert.Contains("label      (50,12 180x20)               bob", screens[20]);
    Assert.Contains("Do you really want to delete the player bob from this computer?", screens[21]);
    Assert.Contains("label      (50,12 180x20)               alice", screens.Last());
    Assert.Contains("Delete (disabled)", screens.Last());

    Assert.Contains("label      (50,12 180x20)               alice", player.Restart()[0]);
  }

  [Fact]
  public void WithoutTheServerTheBarShowsEachSelectedProfileAndTheOneLeftAfterADelete()
  {
    // The profiles come only from this file in the player's folder.
    server.Stop();
    File.WriteAllText(Path.Combine(player.Folder, "Profiles.xml"), "<Profiles CurrentProfile=\"1\"><ProfilList><Profile><Player Nickname=\"alice\" Password=\"p\" /></Profile>"
      + "<Profile><Player Nickname=\"bob\" Password=\"p\" /></Profile></ProfilList></Profiles>");
    string[] screens = player.FromMainMenu("click >>", "wait 40", "click OK", "click <<", "wait 40", "click OK", "click Delete", "click Delete", "wait 40", "click OK");
    Assert.Contains("label      (50,12 180x20)               alice", screens[1]);
    Assert.Contains("label      (50,12 180x20)               bob", screens[4]);
    Assert.Contains("label      (50,12 180x20)               alice", screens.Last());
    Assert.Contains("Delete (disabled)", screens.Last());
    Assert.Contains("Play\n", player.Restart()[0]);
  }

  [Fact]
  public void RegistrationDataIsFetchedIntoTheFormAndSaved()
  {
    Register("alice");
    // screens[13] follows the wait after the password check opened by Change, and shows the street
    // turned back into Ring & Co; 1=A. Six \b steps erase Vienna, and the typed Graz=1&2; reaches
    // the server as Graz\611\382\59, each of =, & and ; stored as a backslash and its decimal
    // code.
    string[] screens = player.FromMainMenu(LogIn("alice", "secret1").Concat(new[] { "click Change", "click 580 355", "type secret1", "click Next", "wait 20",
      "click 300 400", "type \\b\\b\\b\\b\\b\\bGraz=1&2;", "click 300 160", "type secret1", "click Save", "wait 20" }).ToArray());
    Assert.Contains("Change your registration", screens[13]);
    Assert.Contains("textfield  (210,390 220x22)             Vienna", screens[13]);
    Assert.Contains("textfield  (210,330 220x22)             Ring & Co; 1=A", screens[13]);
    Assert.Contains("label      (50,12 180x20)               alice", screens.Last());
    Assert.DoesNotContain("Save", screens.Last());
    Assert.Contains("&13=Graz\\611\\382\\59", ServerData("alice", "getregisterdata"));
  }

  [Fact]
  public void AppearanceIsUploadedWhenChangedAndDownloadedOnAFreshProfileFile()
  {
    Register("alice");
    player.FromMainMenu(LogIn("alice", "secret1").Concat(new[] { "click >", "wait 10", "click 150 672", "click Options", "wait 20" }).ToArray());
    // The appearance property in the server's answer is Base64 of UTF-8 text.
    string appearance = System.Text.RegularExpressions.Regex.Match(ServerData("alice", "getproperty"), @"\(appearance,([^)]*)\)").Groups[1].Value;
    Assert.Contains("DressColor:180", System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(appearance)));

    // Without the profile file, logging in again must fetch the appearance from the server into
    // the new file.
    File.Delete(Path.Combine(player.Folder, "Profiles.xml"));
    player.Restart(LogIn("alice", "secret1"));
    Assert.Contains("DressColor:180", player.Saved("Profiles.xml"));
  }

  [Fact]
  public void TheNetworkDialogRetriesOnceTheServerIsBack()
  {
    server.Stop();
    // Object steps allow an Action between steps, so the server starts only after the failed
    // attempt. With 4 opening and 27 form steps, screens[35] follows the wait after Register; the
    // assertion messages join the later screens for diagnosis.
    string[] screens = player.FromMainMenu(new object[] { "click New", "click Register", "click I accept the terms of use", "click Next" }
      .Concat(RegisterForm).Concat(new object[] { "click 300 160", "type \\b1", "click Register", "wait 30", (Action)server.Start, "click Retry", "wait 20" }).ToArray());
    Assert.True(screens[RegisterForm.Length + 8].Contains("The connection to the game server failed."), string.Join("", screens.Skip(RegisterForm.Length + 6)));
    Assert.Contains("Retry", screens[RegisterForm.Length + 8]);
    Assert.True(screens.Last().Contains("label      (50,12 180x20)               alice"), string.Join("", screens.Skip(RegisterForm.Length + 7)));
  }
}
