using UnityEngine;

/// <summary>
/// class that has Load and Get static functions that are used to manage the
/// settings of the application.
/// </summary>
public class ConfigApp
{
    #region API methods

    /// <summary>
    /// Force loading the settings and asserts if it fails.
    /// </summary>
    public static void ForceLoad(bool logErrors = true)
    {
        ConfigManager.This.ForceLoad<ConfigApp>("Assets/AppConfig", "AppConfig", null, logErrors);
    }

    /// <summary>
    /// Gets one setting by type and asserts if it fails.
    /// Typically called at initialization time.
    /// </summary>
    /// <returns>The setting.</returns>
    public static TType Get<TType>() where TType : XmlSection
    {
        return ConfigManager.This.Get<TType>(typeof(ConfigApp));
    }

    public static bool HasSection<TType>() where TType : XmlSection
    {
        return ConfigManager.This.HasSection<TType>(typeof(ConfigApp));
    }

    /// <summary>
    /// Loads the settings.
    /// </summary>
    /// <param name="logErrors">If set to <c>true</c> it logs errors.</param>
    public static void Load(bool logErrors = true)
    {
        ConfigManager.This.Load<ConfigApp>("Assets/AppConfig", "AppConfig", null, logErrors, false);
    }

    /// <summary>
    /// Loads the settings.
    /// </summary>
    /// <param name="path">Path to load leave empty if you have resource</param>
    /// <param name="logErrors">If set to <c>true</c> it logs errors.</param>
    public static void LoadFromFileSystem(string path, bool logErrors)
    {
        ConfigManager.This.ForceLoad<ConfigApp>(path, null, null, logErrors);
    }

    #endregion API methods
}
