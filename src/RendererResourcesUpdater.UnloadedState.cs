using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Eltador.RendererHost
{
   public partial class RendererResourcesUpdater
   {
      /// <summary>
      /// File in the texture output folder that the renderer shows while no document is loaded.
      /// </summary>
      public const string DocumentUnloadedStateImageFileName = "DocumentUnloadedState.png";

      /// <summary>
      /// Waits for the resource update, then gives the unloaded-state image's path, or null when
      /// the resources hold no such image.
      /// </summary>
      public async Task<string?> PrepareDocumentUnloadedStateImageAsync(CancellationToken cancellationToken)
      {
         await UpdateResourcesAsync().WaitAsync(cancellationToken);
         var imagePath = Path.Combine(TextureOutputPath, DocumentUnloadedStateImageFileName);
         return _fileSystemProvider.Exists(imagePath) ? imagePath : null;
      }
   }
}
