/*
 * Reads renderer configuration files into setting and value commands. The file name comes from a
 * fixed table per configuration kind and is looked up in the parent of the renderer binaries
 * directory; a missing file yields no commands. Each line is cut at the first '#', then split at
 * the first run of spaces into a setting and an optional value.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Eltador.FileSystem;

namespace Eltador.RendererHost.RendererState;

public class RendererConfigurationParser
{
    public class RendererConfigurationCommand
    {
        public string Setting { get; }
        public string? Value { get; }

        public RendererConfigurationCommand(string setting, string? value)
        {
            Setting = setting;
            Value = value;
        }
    }

    private readonly IApplicationDirectories _applicationDirectories;
    private readonly IFileSystemProvider _fileSystemProvider;

    private const char CommentChar = '#';
    /// <summary>
    /// Only spaces separate tokens; a tab stays part of a token.
    /// </summary>
    private static readonly char[] TokenSplitChars = [' '];
    
    /// <summary>
    /// Only these two kinds have names; any other RendererConfigurationFile value makes the indexer
    /// throw KeyNotFoundException.
    /// </summary>
    private static readonly Dictionary<RendererConfigurationFile, string> ConfigFileNames = new()
    {
        { RendererConfigurationFile.SystemPre, "systemPre.cfg" },
        { RendererConfigurationFile.UserPre, "userPre.cfg" },
    };

    public RendererConfigurationParser(IApplicationDirectories applicationDirectories, IFileSystemProvider fileSystemProvider)
    {
        _applicationDirectories = applicationDirectories;
        _fileSystemProvider = fileSystemProvider;
    }

    public IEnumerable<RendererConfigurationCommand> ParseConfigurationCommands(RendererConfigurationFile configFile)
    {
        string sysCfgFile = Path.Combine(_applicationDirectories.RendererBinaries, "..", ConfigFileNames[configFile]);
        if (!_fileSystemProvider.Exists(sysCfgFile))
        {
            return Enumerable.Empty<RendererConfigurationCommand>();
        }

        // The lines are read now, but commands are built lazily as the result is enumerated.
        return ParseConfigurationCommands(_fileSystemProvider.ReadAllLines(sysCfgFile));
    }

    private IEnumerable<RendererConfigurationCommand> ParseConfigurationCommands(string[] configFileLines)
    {
        if (configFileLines is null)
        {
            yield break;
        }

        foreach (string line in configFileLines)
        {
            // Example: "r_shadow 1 2 # note" is cut to "r_shadow 1 2 ", giving tokens "r_shadow"
            // and "1 2 "; the value keeps its inner and trailing spaces.
            string[] tokens = line.Split(CommentChar, StringSplitOptions.None)[0].Split(TokenSplitChars, 2, StringSplitOptions.RemoveEmptyEntries);

            // Blank and comment-only lines give no tokens and produce no command.
            if (tokens.Any())
            {
                // A setting without a value gets null, not an empty string.
                yield return new RendererConfigurationCommand(tokens[0], tokens.Length == 2 ? tokens[1] : null);
            }
        }
    }
}
