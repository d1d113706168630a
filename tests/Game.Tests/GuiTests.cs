using System;
using System.IO;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using UnityEngine;
using Xunit;

[Collection("working folder")]
public class GuiTests
{
  class ExitDialog : State
  {
    public Button ButtonBack;
    [Platform(MagicPlatform.DESKTOP)]
    public Button ButtonExit;
    public Text LabelExit;
    public Label LabelMissing;
  }

  public GuiTests()
  {
    Directory.SetCurrentDirectory(new PlayerRun().Folder);
    ConfigApp.Load();
  }

  [Fact]
  public void LoadingALayoutBindsTheStateFieldsById()
  {
    var dialog = State.GetState<ExitDialog>();
    dialog.LoadXml(GuiReader.LoadGui("StateMenuExit"));

    Assert.Equal("ButtonBack", dialog.ButtonBack.GetId());
    Assert.Equal(new Rect(352f, 398f, 150f, 36f), dialog.ButtonBack.GetRect());
    Assert.Null(dialog.ButtonExit);
    Assert.Null(dialog.LabelExit);
    Assert.Null(dialog.LabelMissing);
    Assert.NotNull(dialog.GetGui().GetControlById<Button>("ButtonExit"));
  }

  [Fact]
  public void AMissingLayoutIsLoggedAndGivesNull()
  {
    var log = new StringWriter();
    TextWriter error = Console.Error;
    Console.SetError(log);
    try
    {
      Assert.Null(GuiReader.LoadGui("NoSuchLayout"));
    }
    finally
    {
      Console.SetError(error);
    }
    Assert.Contains("failed to load document 'NoSuchLayout'", log.ToString());
  }
}
