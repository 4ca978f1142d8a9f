// Stand-in for the CAD link library: CAD asks for a sound file to place as a sound source.
namespace Eltador.Cad.Sounds;

public class SoundSourcePlacementRequestedEventArgs(SoundSourcePlacementStrategy placementStrategy) : AsyncEventArgs
{
    public SoundSourcePlacementStrategy PlacementStrategy { get; } = placementStrategy;
}
