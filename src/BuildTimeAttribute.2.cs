namespace Eltador.RendererHost;

/// <summary>
/// Build time of the assembly that contains the attribute.
/// </summary>
[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = false, Inherited = false)]
public sealed class BuildTimeAttribute : Attribute
{
    /// <summary>
    /// Initializes a new instance of the <see cref="BuildTimeAttribute"/> class.
    /// </summary>
    /// <param name="ticks">Value of <see cref="System.DateTime.Ticks"/> property encoded as binary.</param>
    public BuildTimeAttribute(long ticks)
    {
        // FromBinary also restores the DateTimeKind kept in the top bits, so the value must come
        // from DateTime.ToBinary rather than raw Ticks.
        BuildTime = DateTime.FromBinary(ticks);
    }
    /// <summary>
    /// Gets the build time of the assembly.
    /// </summary>
    public DateTime BuildTime { get; }
}
