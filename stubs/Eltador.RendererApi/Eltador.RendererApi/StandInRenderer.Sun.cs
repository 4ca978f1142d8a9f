// Stand-in for the native renderer: the date, place and sun of a running renderer (part of StandInRenderer).
using Eltador.RendererApi.EltadorAPI;

namespace Eltador.RendererApi;

internal sealed partial class StandInRenderer
{
    private readonly CallbackList<Action<TimeData>> _dateCallbacks = new();
    private TimeData _timeData;

    public EltadorResult SetFullDate(ref TimeData timeData) => UpdateDate(timeData);

    public EltadorResult SetProjectLocation(ProjectLocation location)
    {
        if (location is null)
        {
            return EltadorResult.InvalidArgument;
        }

        return UpdateDate(WithLocation(CurrentDate(), location) with { IsExplicitSun = false });
    }

    public EltadorResult SetExplicitSun(ProjectLocation location, ExplicitSunPosition explicitSun)
    {
        if (location is null || explicitSun is null)
        {
            return EltadorResult.InvalidArgument;
        }

        return UpdateDate(WithLocation(CurrentDate(), location) with
        {
            IsExplicitSun = true,
            SunAzimuth = explicitSun.Azimuth,
            SunAltitude = explicitSun.Altitude,
        });
    }

    public EltadorResult SetDateAndTime(DateTime dateTime) => UpdateDate(CurrentDate() with
    {
        Year = dateTime.Year,
        Month = dateTime.Month,
        Day = dateTime.Day,
        Hour = dateTime.Hour,
        Minute = dateTime.Minute,
        Second = dateTime.Second,
        IsExplicitSun = false,
    });

    public EltadorResult GetDate(ref TimeData timeData)
    {
        lock (_lock)
        {
            if (!_isAlive)
            {
                return EltadorResult.NotRunning;
            }

            timeData = _timeData;
            return EltadorResult.Ok;
        }
    }

    public EltadorResult SubscribeToDateParamsChanged(Action<TimeData> callback, ref IDisposable? subscription) =>
        Register(_dateCallbacks, callback, ref subscription);

    private TimeData CurrentDate()
    {
        lock (_lock)
        {
            return _timeData;
        }
    }

    /// <summary>
    /// Stores <paramref name="timeData"/>, with the sun placed by date, time and place unless it is
    /// explicit, and reports it to the date subscribers.
    /// </summary>
    private EltadorResult UpdateDate(TimeData timeData)
    {
        if (!SolarPosition.IsValid(timeData))
        {
            return EltadorResult.InvalidArgument;
        }

        if (!timeData.IsExplicitSun)
        {
            (double azimuth, double altitude) = SolarPosition.Compute(timeData);
            timeData.SunAzimuth = azimuth;
            timeData.SunAltitude = altitude;
        }

        lock (_lock)
        {
            if (!_isAlive)
            {
                return EltadorResult.NotRunning;
            }

            _timeData = timeData;
        }

        Log(RendererLogLevel.Debug,
            $"Sun: {timeData.Year:0000}-{timeData.Month:00}-{timeData.Day:00} {timeData.Hour:00}:{timeData.Minute:00} at {timeData.Latitude:0.###}, {timeData.Longitude:0.###}; azimuth {timeData.SunAzimuth:0.#}, altitude {timeData.SunAltitude:0.#}{(timeData.IsExplicitSun ? " (explicit)" : string.Empty)}");
        foreach (Action<TimeData> callback in _dateCallbacks.Snapshot())
        {
            Post(() => callback(timeData));
        }

        return EltadorResult.Ok;
    }

    private static TimeData WithLocation(TimeData timeData, ProjectLocation location) => timeData with
    {
        Latitude = location.Latitude,
        Longitude = location.Longitude,
        TimeZoneOffset = location.TimeZoneOffset,
        NorthAngle = location.NorthAngle,
    };

    /// <summary>
    /// Noon on 21 June at 0 degrees north and east, UTC.
    /// </summary>
    private static TimeData CreateDefaultTimeData()
    {
        var timeData = new TimeData { Year = 2024, Month = 6, Day = 21, Hour = 12 };
        (timeData.SunAzimuth, timeData.SunAltitude) = SolarPosition.Compute(timeData);
        return timeData;
    }
}
