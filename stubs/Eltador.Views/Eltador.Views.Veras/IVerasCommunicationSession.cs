// Stand-in for the maker's UI library: the message channel to the external AI web app.
namespace Eltador.Views.Veras;

public interface IVerasCommunicationSession
{
    event EventHandler RegisterAppRequested;
    event EventHandler AuthenticationRequested;
    event EventHandler<VerasImageRequest> ImageRequested;
    event EventHandler<VerasImageRequest> ImageWithLayersRequested;

    Task RegisterAppAsync(VerasRegisterAppRequest request);
    Task UpdateAuthenticationAsync(VerasAuthenticationRequest request);
    Task UpdateImageAsync(VerasUpdateImageRequest request);
    Task CancelImageAsync();
    Task NotifyErrorAsync(string errorMessage);
}
