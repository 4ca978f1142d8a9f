// Stand-in for the CAD link library: places a chosen sound file in the host's model.
namespace Eltador.Cad.Sounds;

public class SoundSourcePlacementStrategy(Func<string, Task> placeSoundSource)
{
    public Task PlaceSoundSourceAsync(string soundFile) => placeSoundSource(soundFile);
}
