/*
 * Ties jump-list recent-file tracking to a global setting and manages the local title rules file.
 * The constructor subscribes to settings changes, applies the current settings, then moves any
 * customised rules file from the data directory to the retriever's local path, and writes the
 * default rules there if no file exists. The configurator builds one jump-list retriever and one
 * title retriever that holds it, and registers both as singletons. Dispose ends the settings
 * subscription and disposes the title retriever.
 */
using System;
using System.IO;
using Microsoft.Extensions.DependencyInjection;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.Logging;
using Finkit.ManicTime.Shared.Plugins;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;

namespace Plugins.CustomTitle;

[Plugin]
public partial class CustomTitlePlugin : IDisposable
{
    private readonly CustomTitleRetreiver customDocumentTitleRetreiver;
    private readonly JumpListRecentFileRetriever jumpListRecentFileRetriever;
    private readonly IDisposable appSettingsSubscription;

    public CustomTitlePlugin(GlobalAppSettings appSettings, JumpListRecentFileRetriever jumpListRecentFileRetriever,
        CustomTitleRetreiver customTitleRetreiver)
    {
        this.jumpListRecentFileRetriever = jumpListRecentFileRetriever;
        this.customDocumentTitleRetreiver = customTitleRetreiver;
        // The subscription is kept so Dispose can end it; the snapshot is also applied directly,
        // so the flag follows current settings from construction on.
        appSettingsSubscription = appSettings.SafeSubscribe(ApplyChangedSettings);
        var appSettingsSnapshot = appSettings.GetSnapshot();
        ApplyChangedSettings(appSettingsSnapshot);
        // The move has to run before ReplaceLocalRulesFile, or the default text would be written
        // first and a custom source file would never replace it.
        SetRulesFile(Path.Combine(appSettingsSnapshot.DataDir(), LocalRulesFileName), customDocumentTitleRetreiver.GetLocalRulesFilePath());
        ReplaceLocalRulesFile(customDocumentTitleRetreiver.GetLocalRulesFilePath());
    }

    private void ApplyChangedSettings(IGlobalAppSettingsSnapshot appSettings)
    {
        // An absent setting reads as null and leaves tracking disabled.
        var isEnabled = appSettings.Get<bool?>($"{Constants.RootNamespace}.IsJumpListTrackingEnabled");
        jumpListRecentFileRetriever.SetIsEnabled(isEnabled ?? false);
    }

    /// <summary>
    /// A source that holds exactly the default text is deleted. A customised source is moved only
    /// when the destination is missing or still default; a customised destination is kept and the
    /// source stays. Example: custom source with default destination deletes the destination, then
    /// moves the source. Errors are logged, not thrown.
    /// </summary>
    private void SetRulesFile(string sourceFileSettingsPath, string destinationFileSettingsPath)
    {
        try
        {
            if (!File.Exists(sourceFileSettingsPath))
            {
                return;
            }
            if (File.ReadAllText(sourceFileSettingsPath) == Resource.DefaultRulesText)
            {
                File.Delete(sourceFileSettingsPath);
            }
            else
            {
                if (File.Exists(destinationFileSettingsPath))
                {
                    if (File.ReadAllText(destinationFileSettingsPath) != Resource.DefaultRulesText)
                    {
                        return;
                    }
                    File.Delete(destinationFileSettingsPath);
                }
                else
                {
                    EnsureDirectoryExists(destinationFileSettingsPath);
                }
                File.Move(sourceFileSettingsPath, destinationFileSettingsPath);
            }
        }
        catch (Exception exception)
        {
            ApplicationLog.WriteError(exception);
        }
    }

    /// <summary>
    /// Writes the default rules only when no file exists, so an existing file is left as is.
    /// </summary>
    private void ReplaceLocalRulesFile(string destinationFileSettingsPath)
    {
        try
        {
            if (!File.Exists(destinationFileSettingsPath))
            {
                EnsureDirectoryExists(destinationFileSettingsPath);
                File.WriteAllText(destinationFileSettingsPath, Resource.DefaultRulesText);
                ApplicationLog.WriteInfo("New rules file overwrites custom {fileName}. Make a backup copy!", destinationFileSettingsPath);
            }
        }
        catch (Exception exception)
        {
            ApplicationLog.WriteError(exception);
        }
    }

    private static void EnsureDirectoryExists(string fileName)
    {
        var directory = Path.GetDirectoryName(fileName);
        // GetDirectoryName gives null for a root path, and then nothing is created.
        if (directory != null && !Directory.Exists(directory))
        {
            Directory.CreateDirectory(directory);
        }
    }

    public void Dispose()
    {
        appSettingsSubscription.Dispose();
        customDocumentTitleRetreiver.Dispose();
    }

}

public class CustomTitlePluginServiceConfigurator : ManicTime.IServiceConfigurator
{
    private readonly PluginContext pluginContext;

    public CustomTitlePluginServiceConfigurator(PluginContext pluginContext)
    {
        this.pluginContext = pluginContext;
    }

    public void ConfigureServices(IServiceCollection services)
    {
        // The plugin's SetIsEnabled calls reach this same instance held by the title retriever,
        // because one object is shared.
        JumpListRecentFileRetriever jumpListRecentFileRetriever = new();
        var customTitleRetreiver = new CustomTitleRetreiver(pluginContext.AssemblyDir, pluginContext.ContentDir, jumpListRecentFileRetriever);
        // The same object is registered under both types, so either lookup resolves to one
        // instance.
        services.AddSingleton<IDocumentRetreiver>(customTitleRetreiver);
        services.AddSingleton(customTitleRetreiver);
        services.AddSingleton(jumpListRecentFileRetriever);
    }
}
