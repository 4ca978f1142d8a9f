// Stand-in for the CAD link library: the host's sound source tool.
namespace Eltador.Cad.Sounds;

public interface ICadSound
{
    event EventHandler<SoundSourcePlacementRequestedEventArgs>? SoundSourcePlacementRequested;
}
