/*
 * Loads and saves the renderer directory settings. Reading goes through
 * Microsoft.Extensions.Configuration and uses either the application file alone or the application
 * file with the optional user file layered over it. Saving serializes the whole configuration
 * object with System.Text.Json and replaces the chosen file.
 */
using System.Text.Json;
using Eltador.Configuration;
using Eltador.FileSystem;
using Microsoft.Extensions.Configuration;

namespace Eltador.RendererHost.Configuration;

public class EltadorConfigurationProvider(IApplicationDirectories applicationDirectories, IFileSystemProvider fileSystemProvider): IEltadorConfigurationProvider
{
    private readonly IApplicationDirectories _applicationDirectories = applicationDirectories;
    private readonly IFileSystemProvider _fileSystemProvider = fileSystemProvider;

    public EltadorConfiguration GetAppConfiguration()
    {
        // The app settings file is not marked optional, so Build throws if it is missing.
        var config = new ConfigurationBuilder()
            .AddJsonFile(_applicationDirectories.AppSettingsJson);

        return GetConfiguration(config.Build());
    }

    public EltadorConfiguration GetUserConfiguration()
    {
        // Later sources override earlier ones, so a key in the user file replaces the app value
        // and keys it lacks fall back to the app file. A missing user file is skipped.
        var config = new ConfigurationBuilder()
            .AddJsonFile(_applicationDirectories.AppSettingsJson)
            .AddJsonFile(_applicationDirectories.UserSettingsJson, optional: true);

        return GetConfiguration(config.Build());
    }

    public void SaveAppConfiguration(EltadorConfiguration configuration)
    {
        SaveConfiguration(_applicationDirectories.AppSettingsJson, configuration);
    }

    public void SaveUserConfiguration(EltadorConfiguration configuration)
    {
        SaveConfiguration(_applicationDirectories.UserSettingsJson, configuration);
    }

    /// <summary>
    /// GetRequiredSection throws when a key is absent from every source. Renderer is filled through
    /// a nested initializer, which sets properties on the instance EltadorConfiguration already
    /// holds rather than creating a new one.
    /// </summary>
    public static EltadorConfiguration GetConfiguration(IConfigurationRoot configuration)
    {
        return new EltadorConfiguration
        {
            Renderer =
            {
                RootDir = configuration.GetRequiredSection("Renderer:RootDir").Value,
                BinariesDir = configuration.GetRequiredSection("Renderer:BinariesDir").Value,
                TexturesDir = configuration.GetRequiredSection("Renderer:TexturesDir").Value
            }
        };
    }

    /// <summary>
    /// Writes the full object, so saving the user configuration also writes values that originally
    /// came from the app file.
    /// </summary>
    private void SaveConfiguration(string fileName, EltadorConfiguration configuration)
    {
        var options = new JsonSerializerOptions
        {
            WriteIndented = true // Makes it nice and readable
        };

        var jsonString = JsonSerializer.Serialize(configuration, options);
        _fileSystemProvider.WriteAllText(fileName, jsonString);
    }
}
