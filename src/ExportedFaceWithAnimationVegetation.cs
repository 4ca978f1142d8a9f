using GlmSharp;

namespace Eltador.RendererHost
{
	/// <summary>
	/// Class that represents an exported face with animation vegetation colors
	/// </summary>
	record ExportedFaceWithAnimationVegetation
	{
		/// <summary>The face</summary>
		public Cad.ExportedWorld.ExportedFace Face;

		/// <summary>Animation vegetation colors</summary>
		public vec4[] AnimationVegetationColors;
	}
}
