/*
 * Resolves every application path once, in the static constructor. The explicit interface members
 * then hand these static values to code that receives IApplicationDirectories or
 * ILicenseStorageDirectories. User and system folders come from the OS special folders, with a
 * separate layout for Windows and for macOS or Linux. Renderer paths come from the settings JSON
 * next to the executable, overlaid by an optional user settings file. Any other OS throws from the
 * type initializer, so the class can't be used there at all.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Resources;
using Eltador.Configuration;
using Eltador.Core;
using Eltador.FileSystem;
using Eltador.License.Mac;
using Eltador.RendererHost.Configuration;
using Microsoft.Extensions.Configuration;

namespace Eltador.RendererHost;

public partial class ApplicationDirectories : IApplicationDirectories, ILicenseStorageDirectories
{
    /// <summary>
    /// Name of an environment variable. If it is set to any value, even an empty one, the user
    /// settings file is not read (the check only compares with null).
    /// </summary>
    public const string IgnoreUserDirectorySettings = "IgnoreUserDirectorySettings";

    private const string EltadorName = "Eltador";
    private const string EltadorSettingsFileName = "EltadorSettings.json";

    public static string RendererRoot { get; }
    string IApplicationDirectories.RendererRoot => RendererRoot;

    public static string RendererBinaries { get; }
    string IApplicationDirectories.RendererBinaries => RendererBinaries;

    public static string RendererTextures { get; }
    string IApplicationDirectories.RendererTextures => RendererTextures;

    public static string RendererWriteable { get; }
    string IApplicationDirectories.RendererWriteable => RendererWriteable;

    public static string Logs { get; }
    string IApplicationDirectories.Logs => Logs;

    /// <summary>
    /// LogsFallback has no interface member; callers reach it only through GetLogsDirectories. It
    /// sits under Temporary, so it is set on both platform branches.
    /// </summary>
    public static string LogsFallback { get; }

    public static string LocalUserData { get; }
    string IApplicationDirectories.LocalUserData => LocalUserData;

    public static string RoamingUserData { get; }
    string IApplicationDirectories.RoamingUserData => RoamingUserData;

    public static string ChaosUserData { get; }
    string IApplicationDirectories.ChaosUserData => ChaosUserData;

    public static string UserDocuments { get; }
    string IApplicationDirectories.UserDocuments => UserDocuments;

    public static string Temporary { get; }
    string IApplicationDirectories.Temporary => Temporary;

    public static string Cache { get; }
    string IApplicationDirectories.Cache => Cache;

    public static string UserFolder { get; }
    string IApplicationDirectories.UserFolder => UserFolder;

    public static string AssetConverterGltfExe { get; }
    string IApplicationDirectories.AssetConverterGltfExe => AssetConverterGltfExe;

    public static string CustomAssetEditorLauncherExe { get; }
    string IApplicationDirectories.CustomAssetEditorLauncherExe => CustomAssetEditorLauncherExe;

    public static string AppSettingsJson { get; }
    string IApplicationDirectories.AppSettingsJson => AppSettingsJson;

    public static string UserSettingsJson { get; }
    string IApplicationDirectories.UserSettingsJson => UserSettingsJson;

    string ILicenseStorageDirectories.MachineDirectory => MachineDirectory!;
    /// <summary>
    /// License user storage shares the LocalUserData folder, so anything written there sits beside
    /// the user settings file.
    /// </summary>
    string ILicenseStorageDirectories.UserDirectory => LocalUserData;

    static ApplicationDirectories()
    {
        // These can be empty strings when the OS gives no special folder;
        // ApplicationDirectoriesCreator tests for empty and stops the start in that case.
        UserDocuments = GetFolderPath(Environment.SpecialFolder.MyDocuments, EltadorName);
        UserFolder = GetFolderPath(Environment.SpecialFolder.UserProfile, EltadorName);
        // The Temporary path is set before the platform branch because LogsFallback, and on
        // Windows Cache, are derived from it.
        Temporary = Path.Combine(TempPath.GetTempPath(), EltadorName);
        LogsFallback = Path.Combine(Temporary, "Logs");

        if (OperatingSystem.IsWindows())
        {
            string localAppData = GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            string appData = GetFolderPath(Environment.SpecialFolder.ApplicationData);

            // On Windows, Cache and Temporary are the same path, so cache subfolders such as
            // Assets live directly inside the temp folder.
            Cache = Temporary;
            Logs = Path.Combine(localAppData, EltadorName, "Logs");
            LocalUserData = Path.Combine(localAppData, EltadorName);
            RoamingUserData = Path.Combine(appData, EltadorName);
            ChaosUserData = Path.Combine(localAppData, "Chaos", EltadorName);
            // The renderer's writable folder is roaming data on Windows but LocalUserData on macOS
            // or Linux.
            RendererWriteable = RoamingUserData;

            CustomAssetEditorLauncherExe = Path.Combine(AppContext.BaseDirectory, "Eltador.CustomAssetEditor.exe");
        }
        else if (OperatingSystem.IsMacOS() || OperatingSystem.IsLinux())
        {
            string homeDirectory = GetFolderPath(Environment.SpecialFolder.UserProfile);
            string libraryDir = Path.Combine(homeDirectory, "Library");

            Cache = Path.Combine(libraryDir, "Caches", EltadorName);
            Logs = Path.Combine(libraryDir, "Logs", EltadorName);
            LocalUserData = Path.Combine(libraryDir, "Application Support", EltadorName);
            RoamingUserData = Path.Combine(libraryDir, "Preferences", EltadorName);
            ChaosUserData = Path.Combine(homeDirectory, ".Chaos", EltadorName);
            RendererWriteable = LocalUserData;

            CustomAssetEditorLauncherExe = Path.Combine(AppContext.BaseDirectory, "Eltador Custom Asset Editor.app");
        }
        else
        {
            // Because this throws inside a static constructor, the first use of the class fails
            // with a TypeInitializationException that wraps this exception.
            throw new PlatformNotSupportedException();
        }

        AppSettingsJson = Path.Combine(AppContext.BaseDirectory, EltadorSettingsFileName);
        UserSettingsJson = Path.Combine(LocalUserData, EltadorSettingsFileName);

        var configurationBuilder = new ConfigurationBuilder();
        // The app settings file is not optional, so building the configuration throws if it is
        // missing next to the executable.
        configurationBuilder.AddJsonFile(AppSettingsJson);

        if (Environment.GetEnvironmentVariable(IgnoreUserDirectorySettings) == null)
        {
            // Later configuration sources override earlier ones, so values in the user file win
            // over the app settings. If the user file is missing, it is ignored.
            configurationBuilder.AddJsonFile(UserSettingsJson, optional: true);
        }

        EltadorConfiguration configuration = EltadorConfigurationProvider.GetConfiguration(configurationBuilder.Build());

        // RootDir is relative to the executable's folder. An absolute RootDir replaces the base in
        // Path.Combine. GetFullPath normalizes "..": base C:\App\ with RootDir ..\Renderer gives
        // C:\Renderer.
        RendererRoot = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, configuration.Renderer.RootDir));
        RendererBinaries = Path.GetFullPath(Path.Combine(RendererRoot, configuration.Renderer.BinariesDir));
        RendererTextures = Path.GetFullPath(Path.Combine(RendererRoot, configuration.Renderer.TexturesDir));

        // The converter sits in the renderer binaries folder. Only Windows adds the .exe
        // extension.
        AssetConverterGltfExe = Path.Combine(
            RendererBinaries,
            OperatingSystem.IsWindows()
                ? "AssetConverterglTF.exe"
                : "AssetConverterglTF");
    }

    /// <summary>
    /// Yields the primary log folder first and the temp-based fallback second, so a caller can try
    /// them in order.
    /// </summary>
    public IEnumerable<string> GetLogsDirectories()
    {
        yield return Logs!;
        yield return LogsFallback;
    }

    [SuppressMessage("ReSharper", "AssignNullToNotNullAttribute")]
    private static string GetFolderPath(Environment.SpecialFolder folder, string directory)
    {
        string folderPath = GetFolderPath(folder);

        if (string.IsNullOrEmpty(folderPath))
        {
            return string.Empty;
        }

        return Path.Combine(folderPath, directory);
    }

    private static string GetFolderPath(Environment.SpecialFolder folder)
    {
        // DoNotVerify returns the path even when the folder doesn't exist yet. An empty string
        // means the OS has no such folder.
        return Environment.GetFolderPath(folder, Environment.SpecialFolderOption.DoNotVerify);
    }
}
