using System;
using System.IO;
using System.Linq;
using Eltador.FileSystem;
using Eltador.OpenExr;
using SkiaSharp;

namespace Eltador.RendererHost.AIEnhancer;

/// <summary>
/// Class used to build an EXR image file with its parts and channels.
/// </summary>
public class ExrImageBuilder
{
    /// <summary>
    /// The file system provider.
    /// </summary>
    private readonly IFileSystemProvider _fileSystemProvider;

    /// <summary>
    /// The EXR image to build.
    /// </summary>
    private readonly ExrImage _exrImage;

    /// <summary>
    /// Initializes a new instance of the <see cref="ExrImageBuilder"/> class.
    /// </summary>
    /// <param name="fileSystemProvider">The file system provider, used to load files from the file system.</param>
    public ExrImageBuilder(IFileSystemProvider fileSystemProvider)
    {
        _fileSystemProvider = fileSystemProvider;
        // One image is kept for the builder's lifetime; parts accumulate until BuildImage writes
        // them out.
        _exrImage = new();
    }

    /// <summary>
    /// Builds an EXR image with all its parts and channels to a file.
    /// </summary>
    /// <param name="fileName">The name of the file to build the image to.</param>
    public void BuildImage(string fileName)
    {
        // The created stream is disposed after saving, even when saving throws.
        using (Stream outputStream = _fileSystemProvider.Create(fileName))
        {
            BuildImage(outputStream);
        }
    }

    /// <summary>
    /// Builds an EXR image with all its parts and channels to a writable stream.
    /// </summary>
    /// <param name="stream">The writable stream to build the image to.</param>
    public void BuildImage(Stream stream)
    {
        _exrImage.Save(stream);
        // Parts are cleared after saving, so the same builder can assemble the next file from
        // scratch. If Save throws, the parts remain.
        _exrImage.Parts.Clear();
    }

    /// <summary>
    /// Adds a part to the EXR image. The part name is created from the source file name.
    /// </summary>
    /// <param name="fileName">The name of the file to read the part information from.</param>
    public void AddPart(string fileName)
    {
        using Stream stream = _fileSystemProvider.OpenRead(fileName);

        // The part name is the file name without folder or extension; for example, a path ending
        // in "albedo.png" gives the part "albedo".
        string partName = Path.GetFileNameWithoutExtension(fileName);
        AddPart(stream, partName);
    }

    /// <summary>
    /// Adds a part to the EXR image.
    /// </summary>
    /// <param name="stream">A readable stream to read the part information from.</param>
    /// <param name="partName">The name of new part.</param>
    public void AddPart(Stream stream, string partName)
    {
        // Only the header bounds are read here; no pixels are decoded. Width and height set the
        // part's windows.
        var dimensions = SKBitmap.DecodeBounds(stream);
        var part = CreatePart(partName, dimensions.Width, dimensions.Height);
        _exrImage.Parts.Add(part);
    }

    /// <summary>
    /// Adds a group of channels to the last part of the EXR image.
    /// </summary>
    /// <param name="fileName">The name of the file to read the channel information from.</param>
    /// <param name="redName">The name of the red channel.</param>
    /// <param name="greenName">The name of the green channel.</param>
    /// <param name="blueName">The name of the blue channel.</param>
    /// <param name="alphaName">The name of the alpha channel. If null, the channel is not created.</param>
    /// <param name="isLinear">A value indicating whether the color type is linear (e.g. for PBR) or sRGB (e.g. opacity).</param>
    public void AddChannels(string fileName, string redName, string greenName, string blueName, string? alphaName = null, bool isLinear = true)
    {
        using Stream stream = _fileSystemProvider.OpenRead(fileName);

        AddChannels(stream, redName, greenName, blueName, alphaName, isLinear);
    }

    /// <summary>
    /// Adds a group of channels to the last part of the EXR image.
    /// </summary>
    /// <param name="stream">A readable stream to read the channel information from.</param>
    /// <param name="redName">The name of the red channel.</param>
    /// <param name="greenName">The name of the green channel.</param>
    /// <param name="blueName">The name of the blue channel.</param>
    /// <param name="alphaName">The name of the alpha channel. If null, the channel is not created.</param>
    /// <param name="isLinear">A value indicating whether the color type is linear (e.g. for PBR) or sRGB (e.g. opacity).</param>
    public void AddChannels(Stream stream, string redName, string greenName, string blueName, string? alphaName = null, bool isLinear = true)
    {
        // The image is decoded in full; the pixel count is width times height, and the channels
        // are stored in row order.
        using var skBitmap = SKBitmap.Decode(stream);

        ReadOnlySpan<SKColor> pixels = skBitmap.Pixels;
        int pixelCount = pixels.Length;

        // All four buffers have the same length as the decoded image; for a 4×2 image each holds 8
        // half values.
        var redPixels = ExrPixels.Create<Half>(pixelCount);
        var greenPixels = ExrPixels.Create<Half>(pixelCount);
        var bluePixels = ExrPixels.Create<Half>(pixelCount);
        var alphaPixels = ExrPixels.Create<Half>(pixelCount);
        var redValues = redPixels.AsSpan<Half>();
        var greenValues = greenPixels.AsSpan<Half>();
        var blueValues = bluePixels.AsSpan<Half>();
        var alphaValues = alphaPixels.AsSpan<Half>();

        for (int pixelIndex = 0; pixelIndex < pixelCount; pixelIndex++)
        {
            SKColor skColor = pixels[pixelIndex];

            redValues[pixelIndex] = NormalizeValue(skColor.Red, isLinear);
            greenValues[pixelIndex] = NormalizeValue(skColor.Green, isLinear);
            blueValues[pixelIndex] = NormalizeValue(skColor.Blue, isLinear);
            // Alpha is coverage, never gamma-encoded, so it is always taken as linear.
            alphaValues[pixelIndex] = NormalizeValue(skColor.Alpha, true);
        }

        // Channels go to the most recently added part, so AddPart must be called first; with no
        // parts, Last throws.
        var exrPart = _exrImage.Parts.Last();

        ExrChannel redChannel = CreateChannel(redName, redPixels);
        ExrChannel greenChannel = CreateChannel(greenName, greenPixels);
        ExrChannel blueChannel = CreateChannel(blueName, bluePixels);
        // Red, green and blue are added in that order, followed by alpha when it is requested.
        exrPart.Channels.Add(redChannel);
        exrPart.Channels.Add(greenChannel);
        exrPart.Channels.Add(blueChannel);

        // When alphaName is null, the alpha values are computed but never added as a channel.
        if (alphaName is not null)
        {
            ExrChannel alphaChannel = CreateChannel(alphaName, alphaPixels);
            exrPart.Channels.Add(alphaChannel);
        }
    }

    /// <summary>
    /// Adds a single channel to the last part of the EXR image.
    /// </summary>
    /// <param name="fileName">The name of the file to read the channel information from.</param>
    /// <param name="channelName">The name of the channel.</param>
    /// <param name="isLinear">A value indicating whether the color type is linear (e.g. for PBR) or sRGB (e.g. opacity).</param>
    public void AddChannel(string fileName, string channelName, bool isLinear = true)
    {
        using Stream stream = _fileSystemProvider.OpenRead(fileName);

        AddChannel(stream, channelName, isLinear);
    }

    /// <summary>
    /// Adds a single channel to the last part of the EXR image.
    /// </summary>
    /// <param name="stream">A readable stream to read the channel information from.</param>
    /// <param name="channelName">The name of the channel.</param>
    /// <param name="isLinear">A value indicating whether the color type is linear (e.g. for PBR) or sRGB (e.g. opacity).</param>
    public void AddChannel(Stream stream, string channelName, bool isLinear = true)
    {
        using var skBitmap = SKBitmap.Decode(stream);

        // Works on the raw pixel bytes of the decoded bitmap, one half value per byte.
        ReadOnlySpan<byte> pixels = skBitmap.GetPixelSpan();
        int pixelCount = pixels.Length;

        var channelPixels = ExrPixels.Create<Half>(pixelCount);
        var channelValues = channelPixels.AsSpan<Half>();
        for (int pixelIndex = 0; pixelIndex < pixelCount; pixelIndex++)
        {
            channelValues[pixelIndex] = NormalizeValue(pixels[pixelIndex], isLinear);
        }

        // As with AddChannels, this needs a part to exist already; otherwise Last throws.
        var exrPart = _exrImage.Parts.Last();

        ExrChannel exrChannel = CreateChannel(channelName, channelPixels);
        exrPart.Channels.Add(exrChannel);
    }

    /// <summary>
    /// Adds an attribute to the last part of the EXR image.
    /// </summary>
    /// <param name="key">The name of the attribute.</param>
    /// <param name="value">The value of the attribute.</param>
    public void AddAttribute(string key, string value)
    {
        // Attributes attach to the most recently added part, so this throws when no part exists.
        var part = _exrImage.Parts.Last();
        var attribute = new ExrAttribute<string>(key, ExrAttributeType.String, value);
        part.Attributes.Add(attribute);
    }

    /// <summary>
    /// Creates a part.
    /// </summary>
    /// <param name="partName">The name of the part.</param>
    /// <param name="imageWidth">The image width, needed to define the data window.</param>
    /// <param name="imageHeight">The image height, needed to define the data window.</param>
    /// <returns>A newly created EXR part.</returns>
    private static ExrPart CreatePart(string partName, int imageWidth, int imageHeight) => new()
    {
        Name = partName,
        DisplayWindow = new(0, 0, imageWidth - 1, imageHeight - 1),
        DataWindow = new(0, 0, imageWidth - 1, imageHeight - 1),
        ScreenWindowCenter = new(imageWidth / 2.0f, imageHeight / 2.0f),
        ScreenWindowWidth = imageWidth,
        PixelAspectRatio = 1,
        Compression = ExrCompression.PizCompression,
        CompressionLevel = 1,
        LineOrder = ExrLineOrder.Increasing,
        Storage = ExrStorage.ScanlineImage
    };

    /// <summary>
    /// Creates a channel.
    /// </summary>
    /// <param name="channelName">The name of the channel.</param>
    /// <param name="channelPixels">THe pixels of the channel.</param>
    /// <returns>A newly created EXR channel.</returns>
    private static ExrChannel CreateChannel(string channelName, ExrPixels channelPixels) => new()
    {
        Name = channelName,
        PixelType = ExrPixelType.Half,
        PerceptualTreatment = ExrPerceptualTreatment.Linear,
        Sampling = new(1, 1),
        Pixels = channelPixels,
    };

    /// <summary>
    /// Normalizes the provided value from the 0.0-255.0 range to 0.0-1.0 range.
    /// </summary>
    /// <param name="channelValue">The channel to normalize.</param>
    /// <param name="isLinear">A value indicating whether the color type is linear (e.g. for PBR) or sRGB (e.g. opacity).</param>
    /// <returns>The normalized channel value in 0.0-1.0 range.</returns>
    private static Half NormalizeValue(byte channelValue, bool isLinear)
    {
        // Maps bytes 0..255 into 0..1; for example, 128 becomes about 0.502.
        float floatValue = channelValue / 255.0f;
        if (!isLinear)
        {
            // sRGB -> Linear
            const float gamma = 1 / 2.4f;
            // Uses the standard sRGB decode. Since gamma is 1/2.4, raising to 1/gamma means
            // raising to the power 2.4; 0.502 becomes about 0.216.
            if (floatValue > 0.04045f)
            {
                floatValue = MathF.Pow((floatValue + 0.055f) / 1.055f, 1 / gamma);
            }
            else
            {
                // Below the 0.04045 threshold the curve is linear; for example, 0.04 becomes about
                // 0.0031.
                floatValue /= 12.92f;
            }
        }

        // Half precision keeps about three significant digits, which is enough for values that
        // came from 8-bit sources.
        return (Half)floatValue;
    }
}
