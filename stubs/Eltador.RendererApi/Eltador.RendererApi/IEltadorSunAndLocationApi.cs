// Stand-in for the renderer API: the date, place and sun API of a running renderer.
using Eltador.RendererApi.EltadorAPI;

namespace Eltador.RendererApi;

public interface IEltadorSunAndLocationApi
{
    EltadorResult SetFullDate(ref TimeData timeData);

    EltadorResult SetProjectLocation(ProjectLocation location);

    EltadorResult SetExplicitSun(ProjectLocation location, ExplicitSunPosition explicitSun);

    /// <summary>
    /// Sets the local date and time at the project location; an explicit sun is dropped.
    /// </summary>
    EltadorResult SetDateAndTime(DateTime dateTime);

    EltadorResult GetDate(ref TimeData timeData);

    EltadorResult SubscribeToDateParamsChanged(Action<TimeData> callback, ref IDisposable? subscription);
}
