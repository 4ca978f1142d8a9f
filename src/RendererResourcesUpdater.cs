/*
 * Exports the renderer's localized resources for the active language into the writable renderer
 * Data folder. Display text is written as a CSV file under Localization. Image resources are
 * written as files under TextureOutputPath after the old texture folder is cleared.
 * UpdateResourcesAsync runs this work on the thread pool and hands every caller the task it
 * stores.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Threading;
using System.Threading.Tasks;

using CsvHelper;

using Eltador.EltadorSettings.Localization;
using Eltador.FileSystem;
using Eltador.Localization;

namespace Eltador.RendererHost
{
   public partial class RendererResourcesUpdater
   {
      readonly ILanguagesProvider _languagesProvider;
      readonly IApplicationDirectories _applicationDirectories;
      readonly IFileSystemProvider _fileSystemProvider;
      readonly string _dataPath;
      /// <summary>
      /// Holds the stored update task; once set, every later UpdateResourcesAsync call returns it.
      /// </summary>
      Task? _updateTask;

      public string TextureOutputPath { get; }

      public RendererResourcesUpdater(ILanguagesProvider languagesProvider,
                                      IApplicationDirectories applicationDirectories,
                                      IFileSystemProvider fileSystemProvider)
      {
         _languagesProvider = languagesProvider;
         _applicationDirectories = applicationDirectories;
         _fileSystemProvider = fileSystemProvider;
         _dataPath = Path.Combine(_applicationDirectories.RendererWriteable, "Data");

         TextureOutputPath = Path.Combine(_dataPath, "Textures", "Eltador");
      }

      public Task UpdateResourcesAsync()
      {
         // Concurrent first calls can each run this factory and start UpdateResources, but only
         // one task is stored and returned.
         return LazyInitializer.EnsureInitialized(ref _updateTask, () =>
         {
            return Task.Run(UpdateResources);
         });
      }

      void UpdateResources()
      {
         var resourcesAssembly = typeof(LanguageManager).Assembly;

         _fileSystemProvider.CreateDirectory(_dataPath);

         var localizationPath = Path.Combine(_dataPath, "Localization");

         // tryParents lets a missing culture-specific set fall back to its parent cultures.
         using (var displayTextSet = new ResourceManager("Eltador.Localization.Renderer", resourcesAssembly).GetResourceSet(_languagesProvider.ActiveLanguage, createIfNotExists: true, tryParents: true))
         {
            var displayTextFilePath = Path.Combine(localizationPath, "displayText.csv");

            _fileSystemProvider.CreateDirectory(Path.GetDirectoryName(displayTextFilePath));

            // Entries with null values are dropped. CRLF is replaced before LF, so "A\r\nB"
            // becomes A, a backslash, n, then B, and each entry stays on one CSV line.
            var entries = displayTextSet.Cast<DictionaryEntry>().Where(entry => entry.Value is not null).Select(entry =>
               new KeyValuePair<string, string>((string)entry.Key, ((string)entry.Value)?.Replace("\r\n", "\\n").Replace("\n", "\\n")));

            try
            {
               // With leaveOpen false, disposing the CsvWriter also closes the text writer from
               // CreateText.
               using (var writer = new CsvWriter(_fileSystemProvider.CreateText(displayTextFilePath), CultureInfo.InvariantCulture, false))
                  writer.WriteRecords(entries);
            }
            catch
            {
               // Ignore errors, the renderer can work with a missing display text
            }
         }

         using (var imageSet = new ResourceManager("Eltador.Localization.RendererImages", resourcesAssembly).GetResourceSet(_languagesProvider.ActiveLanguage, createIfNotExists: true, tryParents: true))
         {
            try
            {
               // The old textures are cleared first so images missing from the current set don't
               // linger; a failed delete is ignored and writing continues.
               if (_fileSystemProvider.DirectoryExists(TextureOutputPath))
                  _fileSystemProvider.DeleteDirectory(TextureOutputPath, recursive: true);
            }
            catch {}

            foreach (var entry in imageSet.Cast<DictionaryEntry>())
            {
               // Resource keys act as relative paths, so a key containing separators lands in a
               // subfolder created just below.
               var imagePath = Path.Combine(TextureOutputPath, (string)entry.Key);

               _fileSystemProvider.CreateDirectory(Path.GetDirectoryName(imagePath));

               try
               {
                  // Only byte-array values become files; other resource values are skipped
                  // silently.
                  if (entry.Value is byte[] data)
                  {
                     using (var stream = _fileSystemProvider.OpenWrite(imagePath))
                        stream.Write(data, 0, data.Length);
                  }
               }
               catch (IOException)
               {
                  // Ignore overwriting, because of race conditions
               }
            }
         }
      }
   }
}
