/*
 * Exposes a native handle to the API instance as an IntPtr.
 */
using System;

namespace Eltador.RendererHost;

public interface IEltadorApiInstanceProvider
{
	IntPtr ApiInstance { get; }
}
