/*
 * Checks that a config holder which keeps its config in PlayerPrefs does three things. It starts
 * from the defaults, stores the edited config in PlayerPrefs when closed, and reads it back into a
 * new holder without writing UserConfig.xml.
 */
using System;
using System.IO;
using GameServer;
using Magic.Game.Common.User;
using UnityEngine;
using Xunit;

[Collection("working folder")]
public class ConfigHolderTests : IDisposable
{
  /// <summary>The user's config as a phone or web player keeps it.</summary>
  class PlayerPrefsConfig : ConfigHolder<XmlUserConfig>
  {
    /// <summary>
    /// Returning true is the only change from the base holder, so the test sees the PlayerPrefs
    /// path and not the file path.
    /// </summary>
    protected override bool UsesPlayerPrefs()
    {
      return true;
    }
  }

  readonly ControlNode root = new GameObject("Root").AddComponent<ControlNode>();

  public void Dispose()
  {
    UnityEngine.Object.Destroy(root.gameObject);
  }

  [Fact]
  public void AConfigKeptInPlayerPrefsStartsFromTheDefaultsIsSavedOnCloseAndReadBack()
  {
    Directory.SetCurrentDirectory(new PlayerRun().Folder);
    ConfigApp.ForceLoad();
    var holder = root.AddChild<PlayerPrefsConfig>();

    XmlUserConfig config = holder.Config();
    Assert.Equal(1024, config.ResX);
    config.Language = "de";
    // Close is the step that stores the edit. The second holder can only see "de" through the
    // stored XmlUserConfig key.
    holder.Close();
    UnityEngine.Object.Destroy(holder.gameObject);

    holder = root.AddChild<PlayerPrefsConfig>();
    Assert.Equal("de", holder.Config().Language);
    Assert.Contains("Language=\"de\"", PlayerPrefs.GetString("XmlUserConfig", null));
    Assert.False(File.Exists("UserConfig.xml"));
  }
}
