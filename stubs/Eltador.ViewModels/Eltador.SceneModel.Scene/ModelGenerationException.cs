// Stand-in for the maker's scene model: a model of the scene could not be built.
namespace Eltador.SceneModel.Scene;

public class ModelGenerationException(string message, Exception? innerException = null) : Exception(message, innerException);
