/*
 * Assembly-level attribute that records a build timestamp, rebuilt from its ticks argument with
 * DateTime.FromBinary.
 */
using System;

namespace Eltador.RendererHost;

[AttributeUsage(AttributeTargets.Assembly, Inherited = false, AllowMultiple = false)]
public sealed class BuildTimeAttribute(long ticks) : Attribute
{
    public DateTime BuildTime { get; } = DateTime.FromBinary(ticks);
}
