/*
 * Tests the GUI reader and controls against the player's own layouts. It covers binding a state's
 * public control fields to layout ids, the font style of a scaled label, a vertical slider's
 * height, the loading screen's back key, and the report for a missing layout. The constructor
 * points the working directory at a player run folder and loads the app config so layouts resolve
 * there. This is why the class joins the "working folder" collection.
 */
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
    /// <summary>
    /// The layout does have a ButtonExit control, yet this field stays null in the test, so the
    /// platform attribute keeps it unbound on the platform the tests run as.
    /// </summary>
    [Platform(MagicPlatform.DESKTOP)]
    public Button ButtonExit;
    public Text LabelExit;
    public Label LabelMissing;
  }

  class ProfileName : Label
  {
    public ProfileName(System.Xml.XmlNode node) : base(node) { }
    /// <summary>
    /// Exposes the style's font style so the test can read back what SetFontStyle set.
    /// </summary>
    public FontStyle Style { get { return GuiStyle.fontStyle; } }
  }

  static System.Xml.XmlElement Layout(string controls)
  {
    var doc = new System.Xml.XmlDocument();
    // The controls are wrapped in an mx:Application root with the Flex namespace, as in a layout
    // file. Callers take FirstChild to get the control element.
    doc.LoadXml("<mx:Application xmlns:mx=\"library://ns.adobe.com/flex/mx\">" + controls + "</mx:Application>");
    return doc.DocumentElement;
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
    dialog.SetGui(GuiReader.LoadGui("StateMenuExit"));

    Assert.Equal("ButtonBack", dialog.ButtonBack.id);
    // The bound button carries the position and size given in the StateMenuExit layout.
    Assert.Equal(new Rect(352f, 398f, 150f, 36f), dialog.ButtonBack.rect);
    Assert.Null(dialog.ButtonExit);
    Assert.Null(dialog.LabelExit);
    Assert.Null(dialog.LabelMissing);
    Assert.NotNull(dialog.GetGui().GetControlById<Button>("ButtonExit"));
  }

  [Fact]
  public void AScaledLabelTakesTheFontStyleSet()
  {
    var label = new ProfileName(Layout("<mx:Label id=\"LabelProfileName\" scaleFont=\"true\" />").FirstChild);
    label.SetFontStyle(FontStyle.BoldAndItalic);
    Assert.Equal(FontStyle.BoldAndItalic, label.Style);
  }

  [Fact]
  public void AVerticalSliderKeepsItsHeight()
  {
    System.Xml.XmlElement layout = Layout("<mx:VSlider id=\"SliderVolume\" left=\"20\" top=\"40\" height=\"200\" />");
    // The canvas is made from the root element and the slider is added to it separately. Refresh
    // lays the children out, and the slider's height of 200 must survive that.
    var page = (Canvas)Canvas.Create(layout);
    page.AddChild(Slider.Create(layout.FirstChild));
    page.Refresh();
    Assert.Equal(200f, page.GetControlById<Slider>("SliderVolume").rect.height);
  }

  [Fact]
  public void TheBackKeyBeforeTheLoadingScreenShowsIsTaken()
  {
    // The loading state's object is destroyed before GetState is called again. The back press on
    // the state got afterwards must still be marked consumed.
    UnityEngine.Object.Destroy(State.GetState<Client.Screens.LoadingState>().gameObject);
    bool consumed = false;
    State.GetState<Client.Screens.LoadingState>().OnBackPressed(ref consumed);
    Assert.True(consumed);
  }

  [Fact]
  public void AMissingLayoutIsLoggedAndGivesNull()
  {
    var log = new StringWriter();
    TextWriter error = Console.Error;
    // Console.Error is swapped so the reader's message can be captured. The finally block restores
    // it even when the assertion fails.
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
