/*
 * Lists the horizon texture files in a Horizons folder under the renderer textures directory. Each
 * file is returned as an IHorizonTexture whose FileName is rebuilt under a fixed relative prefix
 * and whose Id is the bare name. The absolute folder is fixed at construction, but the files are
 * only read when a caller enumerates the result.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Eltador.EltadorSettings;

namespace Eltador.RendererHost.EltadorSettings
{
    public class HorizonTexturesProvider : IHorizonTexturesProvider
    {
        private const string WhiteGroundFileName = "whiteGround";
        private const string BaseTexturePath = "..\\Textures\\Horizons\\";

        public static string DefaultHorizonSource
        {
            get
            {
                // This is a bare name with no folder or extension, the same form as the Id values
                // that GetAvailableTextures produces.
                return WhiteGroundFileName;
            }
        }
        
        public HorizonTexturesProvider(IApplicationDirectories applicationDirectories)
        {
            AbsolutePath = Path.Combine(applicationDirectories.RendererTextures, "Horizons");
        }

        public string AbsolutePath { get; init; }

        public IEnumerable<IHorizonTexture> GetAvailableTextures()
        {
            // The iterator body runs only when enumeration starts, so a missing folder throws
            // then, not at the call. Only top-level files are listed.
            var filePaths = Directory.GetFiles(AbsolutePath).ToList();
            
            foreach (var filePath in filePaths)
            {
                var fileName = Path.Combine(BaseTexturePath, Path.GetFileName(filePath));
                // For example, a scanned file ...\Horizons\sky.hdr yields FileName
                // ..\Textures\Horizons\sky.hdr and Id sky.
                yield return new HorizonTexture(fileName, Path.GetFileNameWithoutExtension(fileName));
            }
        }

        private class HorizonTexture : IHorizonTexture
        {
            public HorizonTexture(string fileName, string id)
            {
                FileName = fileName;
                Id = id;
            }

            public string FileName { get; }

            public string Id { get; }
        }
    }
} 
