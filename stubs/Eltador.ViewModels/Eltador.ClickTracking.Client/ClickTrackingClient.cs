// Stand-in for the click-tracking service's client: no network; each action is appended as one
// JSON line ({"type": ..., "action": ...}) to actions.jsonl in the ClickTracking folder of the
// services folder (Eltador.ServicesFolder).
using Eltador.ViewModels.ClickTracking;
using Newtonsoft.Json;

namespace Eltador.ClickTracking.Client;

public class ClickTrackingClient : IClickTrackingClient
{
    private static readonly Lock FileLock = new();

    public static string ActionsFile => Path.Combine(ServicesFolder.GetFolder("ClickTracking"), "actions.jsonl");

    public void Track(IUserAction action)
    {
        var line = JsonConvert.SerializeObject(new { type = action.GetType().Name, action });
        lock (FileLock)
        {
            File.AppendAllText(ActionsFile, line + Environment.NewLine);
        }
    }
}
