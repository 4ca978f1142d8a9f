// Stand-in for the maker's renderer-settings library: something that moves the renderer camera.
namespace Eltador.Settings;

public interface IRendererCameraSetterBase;
