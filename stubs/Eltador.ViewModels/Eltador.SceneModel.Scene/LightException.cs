// Stand-in for the maker's scene model: a light could not be placed.
namespace Eltador.SceneModel.Scene;

public class LightException(string message, Exception? innerException = null) : Exception(message, innerException);
