// Stand-in for the CAD link library: the CAD host as the link hands it to the program, part by part.
using Eltador.Cad.Assets;
using Eltador.Cad.CustomObjects;
using Eltador.Cad.Documents;
using Eltador.Cad.EmbeddedData;
using Eltador.Cad.Materials;
using Eltador.Cad.RenderingSync;
using Eltador.Cad.SiteLocations;
using Eltador.Cad.Sounds;
using Eltador.Cad.Views;

namespace Eltador.Cad;

public interface ICad
{
    ICadEnvironment Environment { get; }
    ICadConfiguration Configuration { get; }
    ICadLicense License { get; }
    ICadAssets Assets { get; }
    ICadSound Sound { get; }
    ICadUploadManagement UploadManagement { get; }
    ICadSettings Settings { get; }
    ICadFeedbackDialog FeedbackDialog { get; }
    ICadAboutDialog AboutDialog { get; }
    ICadRenderingSync RenderingSync { get; }
    ICadDocuments Documents { get; }
    ICadEmbeddedData EmbeddedData { get; }
    ICadViews Views { get; }
    ICadStoredRenderings StoredRenderings { get; }
    ICadMaterials Materials { get; }
    ICadSiteLocations SiteLocations { get; }
    ICadCustomObjects CustomObjects { get; }
}
