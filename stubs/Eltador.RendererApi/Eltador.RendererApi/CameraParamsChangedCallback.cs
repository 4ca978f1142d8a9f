// Stand-in for the renderer API: called with the camera fields that changed.
using Eltador.RendererApi.EltadorAPI;

namespace Eltador.RendererApi;

public delegate void CameraParamsChangedCallback(in CameraParams cameraParams);
