// Stand-in for the maker's UI library: the channel to the external AI web app, which is not
// hosted here. It keeps what the program sends, and the app's requests are raised through Request.
namespace Eltador.Views.Veras;

public class VerasCommunicationSession : IVerasCommunicationSession
{
    public event EventHandler? RegisterAppRequested;
    public event EventHandler? AuthenticationRequested;
    public event EventHandler<VerasImageRequest>? ImageRequested;
    public event EventHandler<VerasImageRequest>? ImageWithLayersRequested;

    public VerasRegisterAppRequest? Registration { get; private set; }
    public string? AccessToken { get; private set; }
    public List<VerasUpdateImageRequest> Images { get; } = [];
    public List<string> Errors { get; } = [];
    public int Cancellations { get; private set; }

    /// <summary>Raises the app's request by its message name: registerApp, authenticate, image or imageWithLayers.</summary>
    public void Request(string message, VerasImageRequest? imageRequest = null)
    {
        switch (message)
        {
            case "registerApp": RegisterAppRequested?.Invoke(this, EventArgs.Empty); break;
            case "authenticate": AuthenticationRequested?.Invoke(this, EventArgs.Empty); break;
            case "image": ImageRequested?.Invoke(this, imageRequest ?? new VerasImageRequest()); break;
            case "imageWithLayers": ImageWithLayersRequested?.Invoke(this, imageRequest ?? new VerasImageRequest()); break;
            default: throw new ArgumentException($"Unknown request {message}.", nameof(message));
        }
    }

    public Task RegisterAppAsync(VerasRegisterAppRequest request)
    {
        Registration = request;
        return Task.CompletedTask;
    }

    public Task UpdateAuthenticationAsync(VerasAuthenticationRequest request)
    {
        AccessToken = request.AccessToken;
        return Task.CompletedTask;
    }

    public Task UpdateImageAsync(VerasUpdateImageRequest request)
    {
        lock (Images)
        {
            Images.Add(request);
        }
        return Task.CompletedTask;
    }

    public Task CancelImageAsync()
    {
        Cancellations++;
        return Task.CompletedTask;
    }

    public Task NotifyErrorAsync(string errorMessage)
    {
        Errors.Add(errorMessage);
        return Task.CompletedTask;
    }
}
