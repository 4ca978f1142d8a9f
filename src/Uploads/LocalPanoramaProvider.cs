/*
 * Stores panoramas as XML files in a Panoramas folder under the user's documents directory and
 * reads them back, either in full or in part. Writes go through one shared XmlSerializer. Reads
 * use a hand-written streaming XmlReader loop, so a metadata-only read can stop before the large
 * Base64 image. Every public read funnels into ReadAsync, which loads the fields and fills in a
 * missing width, height or thumbnail, and reads that include the thumbnail save those filled-in
 * values back to the same file. Add fills the same gaps and then picks the lowest free
 * panorama_N.xml name.
 */
using Eltador.FileSystem;
using Eltador.ViewModels.Panorama;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Serialization;

namespace Eltador.RendererHost.Uploads;

public class LocalPanoramaProvider : ILocalPanoramaProvider
{
    /// <summary>
    /// One serializer for PanoramaData, built once and shared by Save, Add and the write-back in
    /// ReadAsync.
    /// </summary>
    private static readonly XmlSerializer XmlSerializer = new(typeof(PanoramaData));

    public const string PanoramasDirectoryName = "Panoramas";
    private readonly string _directory;
    private readonly IFileSystemProvider _fileSystemProvider;
    private readonly ILogger _logger;

    public LocalPanoramaProvider(
        ILogger logger,
        IFileSystemProvider fileSystemProvider,
        IApplicationDirectories applicationDirectories)
    {
        _fileSystemProvider = fileSystemProvider;
        _logger = logger;
        _directory = Path.Combine(applicationDirectories.UserDocuments, PanoramasDirectoryName);
    }

    public ICollection<string> GetPanoramaFiles()
    {
        // The folder is created first so that it exists before it is listed.
        _fileSystemProvider.CreateDirectory(_directory);
        // Only .xml files directly inside the folder are returned; subfolders are not searched.
        return _fileSystemProvider.GetFiles(_directory, "*.xml", SearchOption.TopDirectoryOnly);
    }

    public bool PanoramaExists(string file)
    {
        return _fileSystemProvider.Exists(file);
    }

    public async Task<PanoramaData> ReadPanoramaAsync(string panoramaFile)
    {
        // Both flags are true, so this is the only read that parses the image as well as the
        // thumbnail.
        return await ReadAsync(panoramaFile, true, true);
    }

    public async Task<PanoramaData> ReadPanoramaMetaDataAsync(string panoramaFile)
    {
        // With both flags false the parse stops at the ThumbnailContent element and nothing after
        // it is read, and the file is never written back.
        return await ReadAsync(panoramaFile, false, false);
    }

    public async Task<byte[]> ReadPanoramaThumbnailAsync(string panoramaFile)
    {
        // Parsing stops right after the thumbnail unless a zero width or height forced the image
        // to be read. A missing thumbnail is regenerated and saved back to the file.
        var result = await ReadAsync(panoramaFile, true, false);
        return result.ThumbnailContent;
    }

    public async Task<byte[]> ReadPanoramaImageAsync(string panoramaFile)
    {
        // includeThumbnail is false, so this read never writes the file back, even when it
        // measured a resolution in memory.
        var result = await ReadAsync(panoramaFile, false, true);
        return result.ImageContent;
    }

    public void Save(string file, PanoramaData panorama)
    {
        // Save serializes the data as given, without filling in resolution or thumbnail, and
        // overwrites the file.
        using var ms = new MemoryStream();

        XmlSerializer.Serialize(ms, panorama);

        _fileSystemProvider.WriteAllBytes(file, ms.ToArray());
    }

    public void Delete(string file)
    {
        _fileSystemProvider.Delete(file);
    }

    public string? Add(PanoramaData panorama)
    {
        string? targetPath = null;

        using var ms = new MemoryStream();
        // Resolution and thumbnail are filled in before serializing, so the new file already holds
        // them and later reads have nothing to write back.
        UpdateResolution(panorama);
        UpdateThumbnail(panorama);

        XmlSerializer.Serialize(ms, panorama);
        var bytes = ms.ToArray();
        _fileSystemProvider.CreateDirectory(_directory);
        // Only names matching panorama_*.xml are collected, reduced to bare file names so they
        // compare directly with the generated names.
        var existingFileNames =
            new HashSet<string>(_fileSystemProvider.EnumerateFiles(_directory, "panorama_*.xml", SearchOption.TopDirectoryOnly)
                .Select(Path.GetFileName)
                .Cast<string>());

        // Picks the lowest unused index. For example, with panorama_1.xml and panorama_3.xml
        // present, i=1 is taken and i=2 is free, so panorama_2.xml is written. The method returns
        // null only if every index below int.MaxValue is taken.
        for (var i = 1; i < int.MaxValue; ++i)
        {
            var fileName = $"panorama_{i}.xml";
            if (!existingFileNames.Contains(fileName))
            {
                var filePath = Path.Combine(_directory, fileName);

                using var stream = _fileSystemProvider.OpenWrite(filePath);
                stream.Write(bytes, 0, bytes.Length);
                targetPath = filePath;
                break;
            }
        }

        return targetPath;
    }

    private static bool UpdateResolution(PanoramaData data)
    {
        // There is nothing to do when both dimensions are already positive or when there is no
        // image to measure. A false result tells the caller that the data is unchanged.
        if ((data.Width > 0 && data.Height > 0) || data.ImageContent == null)
        {
            return false;
        }

        // The whole image is decoded with SkiaSharp just to read its pixel width and height.
        using var image = SkiaSharp.SKBitmap.Decode(data.ImageContent);
        data.Width = image.Width;
        data.Height = image.Height;

        return true;
    }

    private bool UpdateThumbnail(PanoramaData data)
    {
        // An existing non-empty thumbnail is kept, while an empty array counts as missing.
        if (data.ThumbnailContent is { Length: > 0 })
        {
            return false;
        }

        try
        {
            // Any exception from building the thumbnail is logged and reported as no change, so
            // the surrounding read still returns its data.
            data.ThumbnailContent =
                PanoramaUtils.CreateThumbnail(data.ImageContent!, 600);

            return true;
        }
        catch (Exception e)
        {
            _logger.LogException(e);
            return false;
        }
    }

    private async Task<PanoramaData> ReadAsync(string filename, bool includeThumbnail, bool includeImage)
    {
        var data = await ReadDataFromDiskAsync(filename, includeThumbnail, includeImage);

        bool requiresUpdate = false;
        // The resolution is measured only when an image was actually read from disk.
        if (data.ImageContent is { Length: > 0 })
        {
            requiresUpdate = UpdateResolution(data);
        }

        if (includeThumbnail)
        {
            // UpdateThumbnail is called even when resolution already changed on this read.
            requiresUpdate = UpdateThumbnail(data) || requiresUpdate;
        }

        // Only reads that include the thumbnail write back. Metadata-only and image-only reads
        // leave the file untouched, even if the resolution changed in memory.
        if (requiresUpdate && includeThumbnail)
        {
            using var writeStream = new MemoryStream();
            XmlSerializer.Serialize(writeStream, data);

            await _fileSystemProvider.WriteAllBytesAsync(filename, writeStream.ToArray());
        }

        return data;
    }

    /// <summary>
    /// Elements are matched by name regardless of nesting, so the camera values are picked up under
    /// the bare names x, y, z, yaw, roll and pitch. includeImage can be switched on partway through
    /// the parse.
    /// </summary>
    private async Task<PanoramaData> ReadDataFromDiskAsync(string filename, bool includeThumbnail, bool includeImage)
    {
        try
        {
            var data = new PanoramaData();
            using (var stream = _fileSystemProvider.OpenRead(filename))
            {
                using var reader = XmlReader.Create(stream, new XmlReaderSettings { IgnoreWhitespace = true, Async = true });

                while (await reader.ReadAsync())
                {
                    // End tags, text nodes and empty elements are skipped. An empty element has no
                    // text node, so ReadStringFromElementAsync would otherwise read the wrong
                    // node.
                    if (!reader.IsStartElement() || reader.IsEmptyElement)
                    {
                        continue;
                    }

                    switch (reader.Name)
                    {
                        case "IsStereo":
                            data.IsStereo = XmlConvert.ToBoolean(await ReadStringFromElementAsync(reader));
                            break;
                        case "ProjectName":
                            data.ProjectName = await ReadStringFromElementAsync(reader);
                            break;
                        case "TimeOfCreation":
                            data.TimeOfCreation = XmlConvert.ToDateTime(await ReadStringFromElementAsync(reader), XmlDateTimeSerializationMode.RoundtripKind);

                            break;
                        case "ViewLink":
                            data.ViewLink = await ReadStringFromElementAsync(reader);

                            break;
                        case "DeleteLink":
                            data.DeleteLink = await ReadStringFromElementAsync(reader);
                            break;
                        case "ViewId":
                            data.ViewId = await ReadStringFromElementAsync(reader);
                            break;
                        case "AccountPanoramaGuid":
                            data.AccountPanoramaGuid = Guid.Parse(await ReadStringFromElementAsync(reader));
                            break;
                        case "AccountViewLink":
                            data.AccountViewLink = await ReadStringFromElementAsync(reader);
                            break;
                        case "AccountPanoramaUploadedWithTrial":
                            data.AccountPanoramaUploadedWithTrial = XmlConvert.ToBoolean(await ReadStringFromElementAsync(reader));
                            break;
                        case "Width":
                            data.Width = XmlConvert.ToInt32(await ReadStringFromElementAsync(reader));
                            // A zero width means the resolution must be measured, so the image
                            // becomes needed. This only has an effect if Width comes before
                            // ThumbnailContent, because the stop check happens there.
                            if (data.Width == 0)
                            {
                                includeImage = true;
                            }

                            break;
                        case "Height":
                            data.Height = XmlConvert.ToInt32(await ReadStringFromElementAsync(reader));
                            if (data.Height == 0)
                            {
                                includeImage = true;
                            }

                            break;
                        case "UploadedWithTrial":
                            data.UploadedWithTrial = XmlConvert.ToBoolean(await ReadStringFromElementAsync(reader));
                            break;
                        case "ImageIsRotated":
                            data.ImageIsRotated = XmlConvert.ToBoolean(await ReadStringFromElementAsync(reader));
                            break;
                        case "x":
                            data.Camera.x = XmlConvert.ToSingle(await ReadStringFromElementAsync(reader));
                            break;
                        case "y":
                            data.Camera.y = XmlConvert.ToSingle(await ReadStringFromElementAsync(reader));
                            break;
                        case "z":
                            data.Camera.z = XmlConvert.ToSingle(await ReadStringFromElementAsync(reader));
                            break;
                        case "yaw":
                            data.Camera.yaw = XmlConvert.ToSingle(await ReadStringFromElementAsync(reader));
                            break;
                        case "roll":
                            data.Camera.roll = XmlConvert.ToSingle(await ReadStringFromElementAsync(reader));
                            break;
                        case "pitch":
                            data.Camera.pitch = XmlConvert.ToSingle(await ReadStringFromElementAsync(reader));
                            break;
                        case "ThumbnailContent":
                            // When the thumbnail is not wanted its Base64 text is not decoded; the
                            // loop then steps over the text node as a non-start node.
                            if (includeThumbnail)
                            {
                                data.ThumbnailContent = Convert.FromBase64String(await ReadStringFromElementAsync(reader));
                                if (data.ThumbnailContent == null)
                                {
                                    includeImage = true;
                                }
                            }

                            // This is the early exit: unless the image is wanted, parsing ends
                            // here and the remaining elements are never read.
                            if (!includeImage)
                            {
                                return data;
                            }

                            break;
                        case "ImageContent":
                            // The image is decoded whenever the loop reaches this element; the
                            // flags only decide whether the loop gets this far.
                            data.ImageContent = Convert.FromBase64String(await ReadStringFromElementAsync(reader));
                            break;
                    }
                }
            }

            return data;
        }
        catch (Exception ex)
        {
            // The flag values are logged as they stand at the failure, so includeImage may already
            // have been switched on by the parse. The original exception is then rethrown.
            _logger.LogException(ex, errorType: nameof(ReadDataFromDiskAsync) + " with " + nameof(includeThumbnail) + " : " + includeThumbnail + " and " + nameof(includeImage) + " : " + includeImage);

            throw;
        }
    }

    /// <summary>
    /// Expects the reader to be on a non-empty start element. One ReadAsync moves it to the text
    /// content, and GetValueAsync returns that text.
    /// </summary>
    private static async Task<string> ReadStringFromElementAsync(XmlReader reader)
    {
        await reader.ReadAsync();
        return await reader.GetValueAsync();
    }
}
