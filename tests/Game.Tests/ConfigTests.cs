/*
 * Exercises the XML config layers in three ways. A project config is loaded from its file, edited,
 * saved and reloaded. A config folder's section is written back into its own file. XmlTools reads
 * and writes a section file directly. Each test works in a fresh temporary folder or file. The
 * class joins the "working folder" collection because the first test changes the process's current
 * directory.
 */
using System.IO;
using Xunit;

[Collection("working folder")]
public class ConfigTests
{
  [Fact]
  public void ProjectSectionIsLoadedFromItsFileAndSavedBack()
  {
    var dir = Directory.CreateTempSubdirectory().FullName;
    Directory.SetCurrentDirectory(dir);
    Directory.CreateDirectory("Assets/Resources");
    File.WriteAllText(ConfigProject.ProjectFilePath,
      "<ProjectOptions><ProjectSectionGame BsStartupEdition=\"AT\" BsToggleOverrideEdition=\"true\" /></ProjectOptions>");
    // ForceLoad reads the file just written. The section's two attributes show up as typed
    // properties: a string and a bool.
    ConfigProject.ForceLoad();

    var game = ConfigProject.Get<XmlProjectSectionGame>();
    Assert.Equal("AT", game.BsStartupEdition);
    Assert.True(game.BsToggleOverrideEdition);

    game.BsStartupEdition = "DE";
    ConfigProject.Save(game);
    var options = ConfigProject.Get<XmlProjectOptionsGame>();   // missing: made and saved beside it
    Assert.Null(options.Edition);

    ConfigProject.ForceLoad();
    Assert.Equal("DE", ConfigProject.Get<XmlProjectSectionGame>().BsStartupEdition);
    Assert.True(ConfigProject.Get<XmlProjectSectionGame>().BsToggleOverrideEdition);
    // Reloading hands out a new object, so a reference kept from before ForceLoad no longer points
    // at the loaded config and must be fetched again.
    Assert.NotSame(options, ConfigProject.Get<XmlProjectOptionsGame>());
  }

  [Fact]
  public void SectionOfAConfigFolderIsSavedBackIntoItsFile()
  {
    var dir = Directory.CreateTempSubdirectory().FullName;
    File.WriteAllText(Path.Combine(dir, "Dependencies.xml"), "<AppSectionDependencies><Dependencies><Dependency>Common</Dependency></Dependencies></AppSectionDependencies>");
    // The folder is loaded under the type ConfigTests, and the same type must be passed to Get and
    // Save to reach this section.
    ConfigManager.This.ForceLoad<ConfigTests>(dir, null, null, true);

    var dependencies = ConfigManager.This.Get<XmlAppSectionDependencies>(typeof(ConfigTests));
    dependencies.Dependencies = new[] { "Common", "Winter" };
    ConfigManager.This.Save<ConfigTests>(dependencies);
    ConfigManager.This.ForceLoad<ConfigTests>(dir, null, null, true);
    Assert.Equal(new[] { "Common", "Winter" }, ConfigManager.This.Get<XmlAppSectionDependencies>(typeof(ConfigTests)).Dependencies);
    // Saving rewrote Dependencies.xml in place and added no second file beside it.
    Assert.Single(Directory.GetFiles(dir));
  }

  [Fact]
  public void SectionFileIsReadAndWrittenThroughXmlTools()
  {
    var file = Path.GetTempFileName();
    File.WriteAllText(file, "<AppSectionTracks><Tracks><Track Id=\"3\" Name=\"Downhill\">"
      + "<Airfrictions><Airfriction Position=\"120\">0.5</Airfriction></Airfrictions>"
      + "<Checkpoints><Checkpoint>400</Checkpoint></Checkpoints><Unknown xsi:type=\"NoSuchType\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" />"
      + "</Track></Tracks></AppSectionTracks>");

    // The Unknown element carries an xsi:type that names no known type, yet loading still succeeds
    // and fills the known fields.
    var tracks = XmlTools.This.LoadXml<XmlAppSectionTracks>(file);
    var track = Assert.Single(tracks.Tracks);
    Assert.Equal("Downhill", track.Name);
    // The element's text 0.5 lands in Friction, and its Position attribute is read separately.
    Assert.Equal(0.5f, track.Airfrictions[0].Friction);
    Assert.Equal(new[] { 400 }, track.Checkpoints);

    track.Checkpoints = new[] { 400, 800 };
    XmlTools.This.SaveXml(file, tracks);
    Assert.Equal(new[] { 400, 800 }, XmlTools.This.LoadXml<XmlAppSectionTracks>(file).Tracks[0].Checkpoints);
    // Reading the same file as another section type gives null, not an exception.
    Assert.Null(XmlTools.This.LoadXml<XmlAppSectionDependencies>(file, false));
  }
}
