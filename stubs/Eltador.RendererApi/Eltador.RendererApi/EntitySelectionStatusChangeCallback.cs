// Stand-in for the renderer API: called when an entity is selected, deselected or hovered, with the picked world position.
using GlmSharp;

namespace Eltador.RendererApi;

public delegate void EntitySelectionStatusChangeCallback(
    uint modelId,
    uint instanceId,
    EntitySelectionTargetType selectionTargetType,
    SelectionStatusChange statusChange,
    ref vec3 worldspacePosition);
