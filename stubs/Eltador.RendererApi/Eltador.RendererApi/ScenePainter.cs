// Stand-in for the native renderer: draws the stand-in's plain scene (sky by sun altitude, ground, one box per entity) as any capture layer.
namespace Eltador.RendererApi;

internal static class ScenePainter
{
    private const int HighlightWidth = 3;
    private const int OverlayFrameWidth = 6;

    /// <summary>
    /// One layer, <paramref name="width"/> x <paramref name="height"/>. A panorama is drawn
    /// equirectangular (horizon at half height); a stereo panorama holds the left eye on top and
    /// the right eye, slightly shifted, below.
    /// </summary>
    public static RasterImage Paint(SceneSnapshot scene, SceneLayer layer, int width, int height, bool isPanorama = false, bool isStereo = false)
    {
        RasterFormat format = layer switch
        {
            SceneLayer.AlphaMask or SceneLayer.Depth or SceneLayer.EdgeDetection => RasterFormat.Gray8,
            SceneLayer.ObjectId or SceneLayer.MaterialId => RasterFormat.Rgb,
            _ => RasterFormat.Rgba,
        };
        var image = new RasterImage(width, height, format, new byte[width * height * (format == RasterFormat.Gray8 ? 1 : 4)]);
        int viewHeight = isStereo ? height / 2 : height;
        double daylight = Math.Clamp((scene.Time.SunAltitude + 6) / 36, 0.08, 1);
        int horizon = (int)(viewHeight * (isPanorama ? 0.5 : 0.55));
        var leftEye = Layout(scene, width, viewHeight, isPanorama, 0);
        var rightEye = Layout(scene, width, viewHeight, isPanorama, width / 64);

        for (int y = 0; y < height; y++)
        {
            int viewY = isStereo ? y % Math.Max(viewHeight, 1) : y;
            var boxes = isStereo && y >= viewHeight ? rightEye : leftEye;
            for (int x = 0; x < width; x++)
            {
                int box = -1;
                for (int i = 0; i < boxes.Length; i++)
                {
                    if (x >= boxes[i].X0 && x < boxes[i].X1 && viewY >= boxes[i].Y0 && viewY < boxes[i].Y1)
                    {
                        box = i;
                    }
                }

                int border = box < 0 ? int.MaxValue : Math.Min(
                    Math.Min(x - boxes[box].X0, boxes[box].X1 - 1 - x),
                    Math.Min(viewY - boxes[box].Y0, boxes[box].Y1 - 1 - viewY));
                (byte r, byte g, byte b, byte a) = Shade(scene, layer, box, border, x, viewY, width, viewHeight, horizon, daylight);
                Put(image, x, y, r, g, b, a);
            }
        }

        return image;
    }

    /// <summary>
    /// The object-id colour of each drawn entity, keyed "modelId.instanceId".
    /// </summary>
    public static Dictionary<string, int[]> ObjectIdColors(SceneSnapshot scene)
    {
        var colors = new Dictionary<string, int[]>();
        for (int i = 0; i < scene.Entities.Count; i++)
        {
            (byte r, byte g, byte b) = ObjectIdColor(i);
            colors[$"{scene.Entities[i].ModelId}.{scene.Entities[i].InstanceId}"] = [r, g, b];
        }

        return colors;
    }

    private static (byte R, byte G, byte B, byte A) Shade(SceneSnapshot scene, SceneLayer layer, int box, int border, int x, int y,
        int width, int height, int horizon, double daylight)
    {
        bool isSky = box < 0 && y < horizon;
        bool isEdge = border == 0 || (box < 0 && y == horizon);
        switch (layer)
        {
            case SceneLayer.AlphaMask:
                return Gray(isSky ? (byte)0 : (byte)255);
            case SceneLayer.Depth:
                // Near is white, the sky (infinitely far) black.
                return Gray(isSky ? (byte)0 : box >= 0 ? (byte)(128 + box * 37 % 96) : (byte)(255.0 * (y - horizon) / Math.Max(height - horizon, 1)));
            case SceneLayer.EdgeDetection:
                return Gray(isEdge ? (byte)255 : (byte)0);
            case SceneLayer.ObjectId:
                return Opaque(box >= 0 ? ObjectIdColor(box) : ((byte)0, (byte)0, (byte)0));
            case SceneLayer.MaterialId:
                return box >= 0 ? Opaque(MaterialColor(scene.Entities[box].ModelId)) : Gray(isSky ? (byte)0 : (byte)128);
            case SceneLayer.ScreenOverlay:
                bool inFrame = x < OverlayFrameWidth || y < OverlayFrameWidth || x >= width - OverlayFrameWidth || y >= height - OverlayFrameWidth;
                return inFrame ? ((byte)255, (byte)255, (byte)255, (byte)128) : default;
        }

        if (box >= 0)
        {
            if (border < HighlightWidth && scene.Highlighted == scene.Entities[box])
            {
                return (255, 140, 0, 255);
            }

            (byte r, byte g, byte b) = MaterialColor(scene.Entities[box].ModelId);
            double light = Math.Max(daylight, 0.3);
            return (Scale(r, light), Scale(g, light), Scale(b, light), 255);
        }

        if (isSky)
        {
            double t = (double)y / Math.Max(horizon, 1);
            return (Scale(Lerp(40, 150, t), daylight), Scale(Lerp(110, 200, t), daylight), Scale(Lerp(200, 240, t), daylight),
                scene.TransparentSky ? (byte)0 : (byte)255);
        }

        double ground = Math.Max(daylight, 0.2) * (0.8 + 0.2 * (y - horizon) / Math.Max(height - horizon, 1));
        return (Scale(96, ground), Scale(110, ground), Scale(80, ground), 255);
    }

    private static (int X0, int X1, int Y0, int Y1)[] Layout(SceneSnapshot scene, int width, int height, bool isPanorama, int shift)
    {
        double horizon = isPanorama ? 0.5 : 0.55;
        double slot = (double)width / scene.Entities.Count;
        var boxes = new (int, int, int, int)[scene.Entities.Count];
        for (int i = 0; i < boxes.Length; i++)
        {
            boxes[i] = (
                (int)(slot * (i + 0.15)) + shift,
                (int)(slot * (i + 0.85)) + shift,
                (int)(height * (horizon - 0.25)),
                (int)(height * (horizon + 0.25)));
        }

        return boxes;
    }

    private static void Put(RasterImage image, int x, int y, byte r, byte g, byte b, byte a)
    {
        int offset = y * image.RowBytes + x * image.BytesPerPixel;
        if (image.Format == RasterFormat.Gray8)
        {
            image.Pixels[offset] = r;
            return;
        }

        image.Pixels[offset] = r;
        image.Pixels[offset + 1] = g;
        image.Pixels[offset + 2] = b;
        image.Pixels[offset + 3] = image.Format == RasterFormat.Rgb ? (byte)255 : a;
    }

    private static (byte, byte, byte) ObjectIdColor(int index) => FromHue(index * 137.508 % 360, 1, 1);

    private static (byte, byte, byte) MaterialColor(uint modelId) => FromHue(modelId * 97 % 360, 0.6, 0.9);

    private static (byte, byte, byte) FromHue(double hue, double saturation, double value)
    {
        double c = value * saturation;
        double h = hue / 60;
        double x = c * (1 - Math.Abs(h % 2 - 1));
        (double r, double g, double b) = (int)h switch
        {
            0 => (c, x, 0.0),
            1 => (x, c, 0.0),
            2 => (0.0, c, x),
            3 => (0.0, x, c),
            4 => (x, 0.0, c),
            _ => (c, 0.0, x),
        };
        double m = value - c;
        return ((byte)Math.Round((r + m) * 255), (byte)Math.Round((g + m) * 255), (byte)Math.Round((b + m) * 255));
    }

    private static (byte, byte, byte, byte) Gray(byte value) => (value, value, value, 255);

    private static (byte, byte, byte, byte) Opaque((byte R, byte G, byte B) color) => (color.R, color.G, color.B, 255);

    private static byte Scale(double value, double factor) => (byte)Math.Clamp(Math.Round(value * factor), 0, 255);

    private static double Lerp(double from, double to, double t) => from + (to - from) * t;
}
