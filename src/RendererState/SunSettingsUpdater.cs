/*
 * Pushes CAD sun, location and time settings to the renderer's sun-and-location API, skipping the
 * call while live updates are off unless the caller overrides that check. SendCadSunPosition
 * converts a SunPosition into SunAndLocationSettings, sends it through SendSunAndLocation, and
 * remembers the position for GetSentCadSunPosition. Each send opens its own API scope and does
 * nothing if the sun-and-location API is unavailable. The static SendSunAndLocationSettings picks
 * which API calls to make from the fields that are set.
 */
using Eltador.Cad.Views;
using Eltador.RendererApi;
using Eltador.RendererApi.EltadorAPI;
using Eltador.ViewModels.Renderer;
using Eltador.ViewModels.ViewManagement;
using Eltador.ViewModels.WorldTransfer;

namespace Eltador.RendererHost.RendererState;

public class SunSettingsUpdater : ISunSettingsUpdater
{
    private readonly IEltadorInstance _eltadorInstance;
    private readonly ILiveUpdatesState _liveUpdatesState;

    /// <summary>
    /// Last position passed by SendCadSunPosition; stays null until a call gets past its gate.
    /// </summary>
    private SunPosition _sentSunPosition;

    public SunSettingsUpdater(IEltadorInstance eltadorInstance, ILiveUpdatesState liveUpdatesState)
    {
        _eltadorInstance = eltadorInstance;
        _liveUpdatesState = liveUpdatesState;
    }

    public void SendCadSunPosition(SunPosition sunPosition, bool ignoreLiveUpdateState = false)
    {
        // A null position, or live updates off without the override, sends nothing and leaves the
        // remembered position unchanged.
        if (sunPosition is null || (!ignoreLiveUpdateState && !_liveUpdatesState.LiveUpdatesEnabled))
            return;

        SunAndLocationSettings sunData = SunPositionConverter.ToSunAndLocationSettings(sunPosition);
        SendSunAndLocation(sunData, ignoreLiveUpdateState);

        // Recorded once the send is attempted, whether or not the API was available.
        _sentSunPosition = sunPosition;
    }

    public SunPosition GetSentCadSunPosition()
    {
        return _sentSunPosition;
    }

    public void SendSunAndLocation(SunAndLocationSettings sunPosition, bool ignoreLiveUpdateState = false)
    {
        if (sunPosition is null || (!ignoreLiveUpdateState && !_liveUpdatesState.LiveUpdatesEnabled))
            return;

        using IEltadorApiScope scope = _eltadorInstance.BeginApiScope();
        // If the API can't be obtained, the settings are dropped without an error.
        if (scope.TryGetSunAndLocationApi(out IEltadorSunAndLocationApi api))
        {
            SendSunAndLocationSettings(api, sunPosition);
        }
    }

    public void SendTimeData(TimeData timeData, bool ignoreLiveUpdateState = false)
    {
        if (!ignoreLiveUpdateState && !_liveUpdatesState.LiveUpdatesEnabled)
            return;

        using IEltadorApiScope scope = _eltadorInstance.BeginApiScope();
        if (scope.TryGetSunAndLocationApi(out IEltadorSunAndLocationApi api))
        {
            // The ref refers to this method's own copy of the struct, so the caller's value is
            // untouched.
            api.SetFullDate(ref timeData);
        }
    }

    public static EltadorResult? SendSunAndLocationSettings(
        IEltadorSunAndLocationApi api,
        SunAndLocationSettings sunPosition)
    {
        // Full time data wins: when present, location, explicit sun and DateTime are all ignored.
        if (sunPosition.FullTimeData.HasValue)
        {
            TimeData fullTimeData = sunPosition.FullTimeData.Value;
            return api.SetFullDate(ref fullTimeData);
        }

        // With both location and explicit sun, a single call is made and DateTime is ignored.
        if (sunPosition.Location != null && sunPosition.ExplicitSun != null)
        {
            // sun study mode
            return api.SetExplicitSun(sunPosition.Location, sunPosition.ExplicitSun);
        }

        EltadorResult? result = null;
        if (sunPosition.Location != null)
        {
            result = api.SetProjectLocation(sunPosition.Location);
            // A failed location call returns before any date or time is applied.
            if (result != EltadorResult.Okay)
            {
                return result;
            }
        }
        else if (sunPosition.ExplicitSun != null)
        {
            // An explicit sun without a location is paired with a default ProjectLocation.
            result = api.SetExplicitSun(new ProjectLocation(), sunPosition.ExplicitSun);
        }

        if (sunPosition.DateTime.HasValue)
        {
            // The date and time result replaces any earlier result; with no fields set, null is
            // returned.
            result = api.SetDateAndTime(sunPosition.DateTime.Value);
        }

        return result;
    }
}
