// Stand-in for the scene converter EltadorVRayConv: the quality the converted scene renders at.
namespace EltadorVRayConv;

public enum QualityLevel
{
    Draft,
    Final,
    Ultra,
}
