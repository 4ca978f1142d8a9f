// Stand-in for the native renderer: where the sun stands for a date, time and place (NOAA's approximate formulas).
using Eltador.RendererApi.EltadorAPI;

namespace Eltador.RendererApi;

internal static class SolarPosition
{
    public static bool IsValid(TimeData timeData) =>
        timeData.Year is >= 1 and <= 9999 &&
        timeData.Month is >= 1 and <= 12 &&
        timeData.Day >= 1 && timeData.Day <= DateTime.DaysInMonth(timeData.Year, timeData.Month) &&
        timeData.Hour is >= 0 and <= 23 &&
        timeData.Minute is >= 0 and <= 59 &&
        timeData.Second is >= 0 and <= 59 &&
        Math.Abs(timeData.Latitude) <= 90 &&
        Math.Abs(timeData.TimeZoneOffset) <= 14;

    /// <summary>
    /// Azimuth (degrees clockwise from north, 0 to 360) and altitude (degrees above the horizon).
    /// </summary>
    public static (double Azimuth, double Altitude) Compute(TimeData timeData)
    {
        var local = new DateTime(timeData.Year, timeData.Month, timeData.Day, timeData.Hour, timeData.Minute, timeData.Second);
        DateTime utc = local - TimeSpan.FromHours(timeData.TimeZoneOffset);
        double hour = utc.TimeOfDay.TotalHours;
        double gamma = 2 * Math.PI / 365 * (utc.DayOfYear - 1 + (hour - 12) / 24);

        double equationOfTime = 229.18 * (0.000075 + 0.001868 * Math.Cos(gamma) - 0.032077 * Math.Sin(gamma)
            - 0.014615 * Math.Cos(2 * gamma) - 0.040849 * Math.Sin(2 * gamma));
        double declination = 0.006918 - 0.399912 * Math.Cos(gamma) + 0.070257 * Math.Sin(gamma)
            - 0.006758 * Math.Cos(2 * gamma) + 0.000907 * Math.Sin(2 * gamma)
            - 0.002697 * Math.Cos(3 * gamma) + 0.00148 * Math.Sin(3 * gamma);

        double trueSolarMinutes = hour * 60 + equationOfTime + 4 * timeData.Longitude;
        double hourAngle = DegreesToRadians(trueSolarMinutes / 4 - 180);
        double latitude = DegreesToRadians(timeData.Latitude);

        double cosZenith = Math.Sin(latitude) * Math.Sin(declination) +
            Math.Cos(latitude) * Math.Cos(declination) * Math.Cos(hourAngle);
        double altitude = 90 - Calculator.RadianToDegree(Math.Acos(Math.Clamp(cosZenith, -1, 1)));

        // Measured from south towards west, then turned to north-based, clockwise.
        double azimuth = Calculator.RadianToDegree(Math.Atan2(
            Math.Sin(hourAngle),
            Math.Cos(hourAngle) * Math.Sin(latitude) - Math.Tan(declination) * Math.Cos(latitude))) + 180;
        return ((azimuth % 360 + 360) % 360, altitude);
    }

    private static double DegreesToRadians(double degrees) => degrees * Math.PI / 180;
}
