// Stand-in for the maker's web-service library: how many bytes of a transfer are done.
namespace Eltador;

public readonly record struct ByteCountProgress(long CompletedLength, long TotalLength);
