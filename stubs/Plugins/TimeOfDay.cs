// Stand-in for the Time of Day sky plugin (TOD_Sky, TOD_Time): a day/night clock that really advances
// with game time and raises its sunrise, sunset, new-day and day/night-change events; the sky itself
// is not drawn, so its light, ambient, reflection and cloud settings only hold values.
using System;
using UnityEngine;

[Serializable]
public class TOD_CycleParameters
{
    public float Hour = 12f;
    public int Day = 1;
    public int Month = 1;
    public int Year = 2000;

    public DateTime DateTime
    {
        get
        {
            var date = new DateTime(Mathf.Clamp(Year, 1, 9999), Mathf.Clamp(Month, 1, 12), 1);
            return date.AddDays(Mathf.Clamp(Day, 1, DateTime.DaysInMonth(date.Year, date.Month)) - 1)
                .AddHours(Mathf.Clamp(Hour, 0f, 24f - 1e-4f));
        }
        set
        {
            Year = value.Year;
            Month = value.Month;
            Day = value.Day;
            Hour = (float)value.TimeOfDay.TotalHours;
        }
    }
}

[Serializable]
public class TOD_LightParameters
{
    public float UpdateInterval;
}

[Serializable]
public class TOD_AmbientParameters
{
    public float UpdateInterval = 1f;
}

[Serializable]
public class TOD_ReflectionParameters
{
    public float UpdateInterval = 2f;
}

[Serializable]
public class TOD_CloudParameters
{
    public float Scattering = 1f;
    public float Brightness = 1.5f;
    public float Saturation = 1f;
}

// The other settings groups and the sun-rays effect's enums that the game's generated packers
// name; the game reads none of their values, so they hold none.
[Serializable] public class TOD_WorldParameters { }
[Serializable] public class TOD_AtmosphereParameters { }
[Serializable] public class TOD_DayParameters { }
[Serializable] public class TOD_NightParameters { }
[Serializable] public class TOD_SunParameters { }
[Serializable] public class TOD_MoonParameters { }
[Serializable] public class TOD_StarParameters { }
[Serializable] public class TOD_FogParameters { }

public class TOD_Rays
{
    public enum BlendModeType { }
    public enum ResolutionType { }
}

public class TOD_Sky : MonoBehaviour
{
    public const float SunriseHour = 6f;
    public const float SunsetHour = 18f;

    public static TOD_Sky Instance { get; private set; }

    public TOD_CycleParameters Cycle = new TOD_CycleParameters();
    public TOD_LightParameters Light = new TOD_LightParameters();
    public TOD_AmbientParameters Ambient = new TOD_AmbientParameters();
    public TOD_ReflectionParameters Reflection = new TOD_ReflectionParameters();
    public TOD_CloudParameters Clouds = new TOD_CloudParameters();

    /// <summary>Raised when the sky turns from day to night or back.</summary>
    public event Action ChangeDay;

    public bool IsDay => Cycle.Hour >= SunriseHour && Cycle.Hour < SunsetHour;
    public bool IsNight => !IsDay;

    private bool _wasDay;

    private void OnEnable()
    {
        Instance = this;
        _wasDay = IsDay;
    }

    private void OnDisable()
    {
        if (Instance == this)
            Instance = null;
    }

    private void LateUpdate()
    {
        if (IsDay == _wasDay)
            return;
        _wasDay = IsDay;
        ChangeDay?.Invoke();
    }
}

[RequireComponent(typeof(TOD_Sky))]
public class TOD_Time : MonoBehaviour
{
    public float DayLengthInMinutes = 30f;
    public bool ProgressTime = true;

    public event Action OnSunrise;
    public event Action OnSunset;
    public event Action OnDay;

    private TOD_Sky _sky;

    private void Awake()
    {
        _sky = GetComponent<TOD_Sky>();
    }

    private void Update()
    {
        if (!ProgressTime || _sky == null || DayLengthInMinutes <= 0f)
            return;

        var cycle = _sky.Cycle;
        float before = cycle.Hour;
        float after = before + Time.deltaTime / (DayLengthInMinutes * 60f) * 24f;
        if (after >= 24f)
        {
            cycle.DateTime = cycle.DateTime.Date.AddDays(1).AddHours(after - 24f);
            OnDay?.Invoke();
            before -= 24f;
        }
        else
        {
            cycle.Hour = after;
        }

        after = cycle.Hour;
        if (before < TOD_Sky.SunriseHour && after >= TOD_Sky.SunriseHour)
            OnSunrise?.Invoke();
        if (before < TOD_Sky.SunsetHour && after >= TOD_Sky.SunsetHour)
            OnSunset?.Invoke();
    }
}
