// Stand-in for the maker's scene model: a model instance could not be placed.
namespace Eltador.SceneModel.Scene;

public class ModelInstanceException(string message, Exception? innerException = null) : Exception(message, innerException);
