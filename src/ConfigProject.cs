using System;
using UnityEngine;

/// <summary>
/// By default, this config will load from the resources folder, since it is
/// meant for production as well as testing.
/// </summary>
public class ConfigProject
{
    #region Constants

    public const string ProjectSectionName = "ProjectOptions";
    public const string ProjectFilePath = "Assets/Resources/__CONFIG_PROJECT__.xml";
    public const string ProjectResourcePath = "Assets/Resources/__CONFIG_PROJECT__";

    #endregion

    #region API methods

    /// <summary>
    /// Force loading the settings and asserts if it fails.
    /// </summary>
    public static void ForceLoad(bool logErrors = true)
    {
        ConfigManager.This.ForceLoad<ConfigProject>(ProjectSectionName, null, ProjectFilePath, logErrors);
    }

    /// <summary>
    /// Gets one setting by type; creates and saves a default one if it is missing.
    /// </summary>
    /// <returns>The setting.</returns>
    public static TType Get<TType>() where TType : XmlSection
    {
        ConfigManager.This.Load<ConfigProject>(ProjectSectionName, null, ProjectFilePath, false, false);
        TType section;
        if (ConfigManager.This.HasSection<TType>(typeof(ConfigProject)))
        {
            section = ConfigManager.This.Get<TType>(typeof(ConfigProject));
        }
        else
        {
            section = (TType)System.Activator.CreateInstance(typeof(TType));
            Save(section);
        }
        return section;
    }

    /// <summary>
    /// Save a section into the config.
    /// </summary>
    /// <param name="section">instance of the section</param>
    public static void Save(XmlSection section)
    {
        ConfigManager.This.Save<ConfigProject>(section);
    }

    #endregion API methods
}
