// Stand-in for the scene converter EltadorVRayConv's exporter: writes a .vrscene text file of the scene it is handed.
using System.Globalization;
using System.IO;
using System.Text;
using Eltador.Cad.Assets;
using Eltador.Cad.ExportedWorld;
using Eltador.Cad.Views;
using Eltador.EltadorSettings;
using Eltador.ViewModels.LightManagement;
using Eltador.ViewModels.SiteContext;
using GlmSharp;

using EltadorVRayConv;

namespace Eltador.ViewModels;

public class VrsceneExporter
{
    /// <summary>
    /// Writes the scene to <paramref name="fileName"/> with the .vrscene extension; an existing file
    /// is kept unless <paramref name="overwrite"/>. Files are written while holding <paramref name="fileLock"/>.
    /// </summary>
    public void Export(string fileName, ExportedInstance rootInstance, IReadOnlyList<ExportedMaterial> materials, Camera camera,
        SunPosition sunPosition, dvec4[] sectionPlanes, SettingsData settingsData, Dictionary<AssetReference, string> assetNames,
        bool useExportFilter, LightPreset? lightPreset, SiteContextData? siteContextData, SiteContextConfiguration? siteContextConfiguration,
        QualityLevel qualityLevel, bool exportNormalTextures, bool useEmbedding, bool overwrite, CancellationToken cancellationToken,
        Lock fileLock)
    {
        static string F(double value) => value.ToString("R", CultureInfo.InvariantCulture);
        var text = new StringBuilder();
        text.AppendLine($"// EltadorVRayConv quality={qualityLevel} filter={useExportFilter} normalTextures={exportNormalTextures} embedded={useEmbedding} settings={settingsData.AllData.Count}");
        var (p, o) = (camera.Position, camera.Orientation);
        text.AppendLine($"RenderView camera {{ position=Vector({F(p.x)}, {F(p.y)}, {F(p.z)}); orientation=Quaternion({F(o.x)}, {F(o.y)}, {F(o.z)}, {F(o.w)}); fov={F(camera.FieldOfView)}; }}");
        text.AppendLine(sunPosition is { Altitude: { } altitude, Azimuth: { } azimuth }
            ? $"SunLight sun {{ altitude={F(altitude)}; azimuth={F(azimuth)}; }}"
            : $"SunLight sun {{ latitude={F(sunPosition.Latitude ?? 0)}; longitude={F(sunPosition.Longitude ?? 0)}; time=\"{sunPosition.DateTime:s}\"; }}");
        foreach (var plane in sectionPlanes)
        {
            text.AppendLine($"SectionPlane {{ plane=Vector4({F(plane.x)}, {F(plane.y)}, {F(plane.z)}, {F(plane.w)}); }}");
        }

        foreach (var material in materials)
        {
            text.AppendLine($"BRDFVRayMtl \"{material.Name}\" {{}}");
        }

        foreach (var instance in new Eltador.WorldExport.TreeDifferences(null, rootInstance).AddedModels)
        {
            var asset = instance.Definition.Content is ExportedAsset a
                && assetNames.TryGetValue(new AssetReference { Id = a.Id, AssetSource = a.Source }, out var name) ? $" asset=\"{name}\";" : "";
            text.AppendLine($"Node \"{instance.Name}\" {{{asset} }}");
        }

        if (lightPreset is not null)
        {
            text.AppendLine($"// light preset \"{lightPreset.Name}\"");
        }

        if (siteContextData is not null)
        {
            text.AppendLine($"// site context {F(siteContextData.Latitude)}, {F(siteContextData.Longitude)}, {F(siteContextData.RadiusMeters)} m, {siteContextConfiguration}");
        }

        cancellationToken.ThrowIfCancellationRequested();
        var path = Path.ChangeExtension(fileName, ".vrscene");
        lock (fileLock)
        {
            using var file = new FileStream(path, overwrite ? FileMode.Create : FileMode.CreateNew);
            file.Write(Encoding.UTF8.GetBytes(text.ToString()));
        }
    }
}
