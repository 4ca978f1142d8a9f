/*
 * Copies a settings file into the renderer's file area through CopyFileToEltador and remembers one
 * copy per SettingsFileType, so repeated requests for the same unchanged source return the earlier
 * copy path without copying again. TryCopyFile checks the cache first, then rejects zero-length
 * sources, then copies and records the source path, its last write time and the copied path. A
 * cache entry is reused only while the source path matches and the source has not been written
 * since the entry was recorded.
 */
using System;
using System.Collections.Generic;
using Eltador.EltadorSettings;
using Eltador.FileSystem;

namespace Eltador.RendererHost.RendererState;

    public class FileToRendererCopier
    {
        /// <summary>
        /// Snapshot of one copy; LastEdited is read from the file system when the entry is built,
        /// which happens after the copy has returned.
        /// </summary>
        private struct FileCacheInfo
        {
            public readonly string OriginFile;
            public readonly DateTime LastEdited;
            public readonly string CopiedFile;

            public FileCacheInfo(string originFile, string copiedFile, IFileSystemProvider fileSystemProvider)
            {
                OriginFile = originFile;
                LastEdited = fileSystemProvider.GetLastWriteTime(originFile);
                CopiedFile = copiedFile;
            }
        }

        /// <summary>
        /// Keyed by file type, not by path, so copying a different file of the same type replaces
        /// the entry.
        /// </summary>
        private readonly Dictionary<SettingsFileType, FileCacheInfo> _fileCache = new Dictionary<SettingsFileType, FileCacheInfo>();
        private readonly IEltadorFileSystemProvider _eltadorFileSystemProvider;
        private readonly IFileSystemProvider _fileSystemProvider;

        public FileToRendererCopier(IEltadorFileSystemProvider eltadorFileSystemProvider, IFileSystemProvider fileSystemProvider)
        {
            _eltadorFileSystemProvider = eltadorFileSystemProvider;
            _fileSystemProvider = fileSystemProvider;
        }

        public bool TryCopyFile(string filename, SettingsFileType fileType, out string resultFile)
        {
            resultFile = string.Empty;

            if (TryGetCachedValue(filename, fileType, out FileCacheInfo fileCacheInfo))
            {
                resultFile = fileCacheInfo.CopiedFile;
                return true;
            }

            // Empty source files are never copied; the caller gets false and an empty resultFile.
            if (_fileSystemProvider.GetFileInfo(filename).Length == 0)
            {
                return false;
            }

            string copiedFile = _eltadorFileSystemProvider.CopyFileToEltador(filename, fileType);
            // A null or empty path from the copy counts as failure and leaves the cache unchanged.
            if (string.IsNullOrEmpty(copiedFile))
            {
                return false;
            }

            _fileCache[fileType] = new FileCacheInfo(filename, copiedFile, _fileSystemProvider);
            resultFile = copiedFile;
            return true;
        }

        private bool TryGetCachedValue(string fileName, SettingsFileType fileType, out FileCacheInfo fileCacheInfo)
        {
            if (!_fileCache.TryGetValue(fileType, out fileCacheInfo))
            {
                return false;
            }

            if (fileCacheInfo.OriginFile != fileName)
            {
                return false;
            }

            // Only a strictly later write time invalidates the entry; an equal time keeps the
            // cached copy.
            if (_fileSystemProvider.GetLastWriteTime(fileName) > fileCacheInfo.LastEdited)
            {
                return false;
            }

            return true;
        }
    }
