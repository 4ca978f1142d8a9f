// Stand-in for the OpenEXR library: the channel's pLinear hint, numbered as in the file format.
namespace Eltador.OpenExr;

public enum ExrPerceptualTreatment
{
    Logarithmic = 0,
    Linear = 1,
}
