// Stand-in for the maker's scene model: a light could not be built.
namespace Eltador.SceneModel.Scene;

public class LightGenerationException(string message, Exception? innerException = null) : Exception(message, innerException);
