using Eltador.Cad;
using System;

namespace Eltador.RendererHost;

/// <summary>
/// Maps each host application to a fixed name used in metrics and EltadorError.txt; changing a
/// value breaks comparison with existing records.
/// </summary>
public static class StableHostNames
{
    /// <summary>
    /// Names used in around ~4.14 with metrics and in EltadorError.txt to identify the host application.
    /// </summary>
    #region Stable Names - Never change these
    /// <summary>
    /// Name used for Archicad in around ~4.14 with metrics and in EltadorError.txt
    /// </summary>
    private const string Archicad = "ArchiCad";

    /// <summary>
    /// Name used for Revit in around ~4.14 with metrics and in EltadorError.txt
    /// </summary>
    private const string Revit = "Revit";

    /// <summary>
    /// Name used for Rhino in around ~4.14 with metrics and in EltadorError.txt
    /// </summary>
    private const string Rhino = "Rhino";

    /// <summary>
    /// Name used for SketchUp in around ~4.14 with metrics and in EltadorError.txt
    /// </summary>
    private const string Sketchup = "SketchUp";

    /// <summary>
    /// Name used for Vectorworks in around ~4.14 with metrics and in EltadorError.txt
    /// </summary>
    private const string Vectorworks = "Vectorworks";
    #endregion

    /// <summary>
    /// An unlisted HostCad value throws, so every new host needs its own stable name here.
    /// </summary>
    public static string ToStableHostName(this HostCad hostCad) => hostCad switch
    {
        HostCad.Archicad => Archicad,
        HostCad.Revit => Revit,
        HostCad.Rhino => Rhino,
        HostCad.Sketchup => Sketchup,
        HostCad.VectorWorks => Vectorworks,
        _ => throw new ArgumentOutOfRangeException(nameof(hostCad), hostCad, null)
    };
}
