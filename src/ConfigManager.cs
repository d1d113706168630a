using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

/// <summary>
/// Holds the sections of each config (ConfigApp, ConfigProject): loaded from a folder
/// with one section a file, or from one file whose root holds the sections.
/// </summary>
public class ConfigManager
{
  class Config
  {
    public string Name;
    public string FilePath;
    public Dictionary<Type, XmlSection> Sections = new Dictionary<Type, XmlSection>();
    public Dictionary<Type, string> SectionFiles = new Dictionary<Type, string>();
  }

  readonly Dictionary<Type, Config> mConfigs = new Dictionary<Type, Config>();

  public static ConfigManager This
  {
    get { return Persistence.ServiceLocator.Instance().Get<ConfigManager>(); }
  }

  /// <summary>
  /// Loads the config once.
  /// </summary>
  /// <param name="path">folder of section files, or the root name of the file</param>
  /// <param name="resource">resource name, unused in a player reading its folders</param>
  /// <param name="filePath">file holding all sections</param>
  public void Load<TConfig>(string path, string resource, string filePath, bool logErrors, bool force)
  {
    // Without force, the first load of a config type wins, and later calls are ignored even when
    // they pass other paths.
    if (!force && mConfigs.ContainsKey(typeof(TConfig)))
      return;

    var config = new Config { Name = path, FilePath = filePath };
    // The config is registered before anything is read. A missing file or folder therefore still
    // leaves an empty config for Get to query, and a later Load without force will not retry.
    mConfigs[typeof(TConfig)] = config;
    if (filePath != null)
    {
      var text = b.AppLog.ReadTextFile(filePath);
      // An unreadable file leaves the config empty and logs nothing.
      if (text == null)
        return;
      var doc = new XmlDocument();
      doc.LoadXml(text);
      // Only element children of the root become sections, so text and comment nodes are skipped.
      foreach (XmlNode node in doc.DocumentElement.ChildNodes)
        if (node is XmlElement)
          Add(config, XmlTools.LoadXml(node, null, logErrors));
    }
    else if (Directory.Exists(path))
    {
      // Each file's path is kept so that Save writes a section back to the file it came from.
      foreach (var file in Directory.GetFiles(path, "*.xml"))
        Add(config, XmlTools.LoadXml(file, null, logErrors), file);
    }
    else if (logErrors)
      b.AppLog.Error("ConfigManager: no config at " + path);
  }

  public void ForceLoad<TConfig>(string path, string resource, string filePath, bool logErrors)
  {
    Load<TConfig>(path, resource, filePath, logErrors, true);
  }

  /// <summary>The config's section of that type (or of a type derived from it).</summary>
  public TType Get<TType>(Type config) where TType : XmlSection
  {
    // This throws when the config was never loaded, and returns null when no section matches. If
    // several sections match, the first one met in the dictionary is returned.
    return mConfigs[config].Sections.Values.OfType<TType>().FirstOrDefault();
  }

  public bool HasSection<TType>(Type config) where TType : XmlSection
  {
    return Get<TType>(config) != null;
  }

  /// <summary>
  /// Puts the section into the config and writes the config's file; in a config read from a folder,
  /// the section's own file there.
  /// </summary>
  public void Save<TConfig>(XmlSection section)
  {
    var config = mConfigs[typeof(TConfig)];
    Add(config, section);
    if (config.FilePath == null)
    {
      string file;
      // A section that was not read from a file gets a new file named after its type, inside the
      // folder.
      if (!config.SectionFiles.TryGetValue(section.GetType(), out file))
        file = Path.Combine(config.Name, section.GetType().Name + ".xml");
      XmlTools.This.SaveXml(file, section);
      return;
    }

    var doc = new XmlDocument();
    // The root element takes the config's Name, which is the path passed to Load.
    doc.AppendChild(doc.CreateElement(config.Name));
    // The whole file is rewritten from every section, not only the one just saved.
    foreach (var s in config.Sections.Values)
    {
      var sectionDoc = new XmlDocument();
      sectionDoc.LoadXml(XmlTools.This.SaveXml(s));
      doc.DocumentElement.AppendChild(doc.ImportNode(sectionDoc.DocumentElement, true));
    }
    doc.Save(config.FilePath);
  }

  static void Add(Config config, object section, string file = null)
  {
    if (section is XmlSection)
    {
      // A config holds one section per exact type, so a second section of the same type replaces
      // the first. Anything that is not an XmlSection is dropped.
      config.Sections[section.GetType()] = (XmlSection)section;
      if (file != null)
        config.SectionFiles[section.GetType()] = file;
    }
  }
}
