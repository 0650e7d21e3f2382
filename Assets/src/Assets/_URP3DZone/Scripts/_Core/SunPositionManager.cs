/*
 * Places and orients a sun light object for the current flat and exposes the light values used for
 * rendering. On a project change it copies the flat's sun rotation, intensity and coordinates onto
 * the object, while SetIntensity and the SunRotation setter write values back to the flat. While
 * drawing is on, each frame draws a GL line from the scene center to the sun icon and keeps the
 * north icon rayLength from the center in the flat's north direction. CountSunParams turns a date,
 * time, latitude and longitude into sun azimuth and altitude and rotates the object to match.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SunPositionManager : MonoBehaviour
{
    /// <summary>
    /// Set to the instance that last ran Awake; the static properties fall back to defaults when it
    /// is null.
    /// </summary>
    public static SunPositionManager handler;

    public float depth;
    public GameObject sunIconGO, helpPlane, northIcon;
    public Light sunLight;
    VRLightRectangle vrSun;
    Flat currentFlat;

    float rayLength = 0;
    bool drawSun, iconsAnimated;
    Light l;
    GameObject sun;
    public Material spritemat;
    public bool timeSetting;
    /// <summary>
    /// Factor between the scene light intensity and the VRLightRectangle intensity, used by
    /// SetIntensity and VraySunLightIntensity.
    /// </summary>
    static float unityToVrayKoef = 37;

    public static bool DrawSun
    {
        get { return handler != null && handler.drawSun; }
    }
    public static float SunLightIntensity
    {
        get { return (handler != null && handler.sunLight != null) ? handler.sunLight.intensity : 1f; }
    }
    public static float VraySunLightIntensity
    {
        // Derived from the scene light, not the flat: a flat intensity of 0.5 puts 2 on the light,
        // so this returns 2 * 37 = 74.
        get { return SunLightIntensity * unityToVrayKoef; }
    }
    public static bool VrayEnableAddEnvIntensity
    {
        get { return VrayAddEnvIntensity.Approximately(0, 0.0001f); }
    }

    public static float VrayAutoAddEnvKof
    {
        get
        {
            if (ProjectsManager.CurrentFlat == null)
                return 0;

            return ProjectsManager.CurrentFlat.GetOption("autoEnvironmentKof", 0f);
        }
    }
    public static float VrayAddEnvIntensity
    {
        // Clamped to 0..100; with no flat the result is 0.
        get { return Mathf.Clamp(ProjectsManager.CurrentFlat != null ? ProjectsManager.CurrentFlat.AddEnvironmentIntensity : 0, 0, 100); }
    }
    public static float VrayEnvIntensityMultiplier
    {
        get
        {
            // A negative flat value, or no flat at all (-1), falls back to the scene light
            // intensity.
            float res = (ProjectsManager.CurrentFlat != null) ? ProjectsManager.CurrentFlat.EnvironmentIntensity : -1;
            if (res < 0)
                res = SunLightIntensity;
            return res;
        }
    }

    void Awake()
    {
        handler = this;
    }

    void Start()
    {
        // Replaces any sunLight assigned in the Inspector with the first Light found on this
        // object or its children.
        sunLight = gameObject.GetComponentInChildren<Light>();
        vrSun = gameObject.GetComponentInChildren<VRLightRectangle>();
    }

    void OnEnable()
    {
        // Subscribed only while enabled, so a disabled manager ignores project changes.
        ProjectsManager.SubscribeOnCurrentProjectChange(OnCurrentProjectChange, false);
    }

    void OnDisable()
    {
        ProjectsManager.UnSubscribeOnCurrentProjectChange(OnCurrentProjectChange);
    }


    void OnCurrentProjectChange(Project project)
    {
        // A null project or a project without a flat leaves currentFlat null and the object
        // unchanged.
        currentFlat = project?.Flat;
        if (currentFlat != null)
        {
            UpdateCurrentEulers(currentFlat.sunRot);
            SetIntensity(currentFlat.sunIntensity);
            if (currentFlat.dateInfo != null)
                SetDateInf(currentFlat.dateInfo.coords);
        }
    }

    public void SetDateInf(Vector2 coords)
    {
        // CountSunParams reads x as latitude and y as longitude.
        myPos = coords;
    }

    public void RecountRects()
    {

        // Finds the object tagged SunLight once and caches it; CountSunGOPos reads its position.
        if (sun == null)
            sun = GameObject.FindGameObjectWithTag("SunLight");
    }


    Vector3 sceneCenter = Vector3.zero;
    /// <summary>
    /// Used until a flat with date info supplies its coordinates.
    /// </summary>
    Vector2 myPos = new Vector2(55.752220f, 37.615560f);

    public void StartDrawSun()
    {
        // Assumes a current flat with a current floor; the flag passed tells whether that floor
        // has any walls.
        var bounds = CameraControl.GetBoundsOfCurrentFloor(ProjectsManager.CurrentFlat.currentFloor.walls != null
            && ProjectsManager.CurrentFlat.currentFloor.walls.Count > 0, true);
        sceneCenter = bounds.center;
        // The center is dropped to ground level, so the sun line and north icon start from y = 0.
        sceneCenter.y = 0;
        // Half the bounds diagonal with the height doubled: a size of 10×3×4 gives sqrt(100 + 36 +
        // 16) / 2 ≈ 6.16.
        rayLength = new Vector3(bounds.size.x, bounds.size.y * 2f, bounds.size.z).magnitude / 2;
        transform.position = sceneCenter;

        drawSun = true;

        if (!iconsAnimated)
            StartCoroutine(AnimateIcons());
        ActivateControls(true);
    }

    IEnumerator AnimateIcons()
    {
        if (iconsAnimated) yield break;

        iconsAnimated = true;

        float _time = 0;
        while (_time <= 3.5f)
        {
            _time += Time.deltaTime * 2;
            yield return null;
        }
    }

    void Update()
    {
        if (drawSun)
        {
            // While drawSun is set, a new closure is handed to GLDrawer every frame; it draws an
            // orange line from this object to the sun icon.
            GLDrawer.AddDrawer(() =>
            {
                GL.Color(new Color(1f, 0.66f, 0f, 1f));
                GL.Begin(GL.LINES);
                {
                    GL.Vertex(transform.position);
                    GL.Vertex(sunIconGO.transform.position);
                }
                GL.End();
            });

            DrawControls();
        }
    }

    void CountSunGOPos()
    {
        if (!URGui.in3D)
        {
            // In plan view the icon is placed at the sun object's normalized local position scaled
            // to rayLength, then flattened to height 1. In 3D it goes to the screen point of a far
            // point in that direction.
            sunIconGO.transform.localPosition = (sun.transform.localPosition.normalized) * rayLength;
            sunIconGO.transform.position = new Vector3(sunIconGO.transform.position.x, 1f, sunIconGO.transform.position.z);
        }
        else
        {
            sunIconGO.transform.localPosition = CCamera.current.WorldToScreenPoint(sun.transform.localPosition.normalized * 10000);
        }
    }

    void ActivateControls(bool _activate)
    {

        sunIconGO.SetActive(_activate);
        if (northIcon != null)
            northIcon.SetActive(_activate);

        if (sunLight != null)
        {
            sunLight.enabled = _activate;
            if (sunLight.enabled)
                sunLight.shadows = LightShadows.Hard;
            else
                sunLight.shadows = LightShadows.Soft;
        }
    }

    void DrawControls()
    {
        if (northIcon != null)
        {
            // Rotates forward by northDir degrees about the up axis: northDir 90 puts the icon
            // rayLength along +x from this object. Requires currentFlat.
            northIcon.transform.position = Quaternion.AngleAxis(currentFlat.northDir, Vector3.up) * Vector3.forward * rayLength + transform.position;
            northIcon.transform.eulerAngles = new Vector3(northIcon.transform.eulerAngles.x, currentFlat.northDir, northIcon.transform.eulerAngles.z);
        }
    }

    public void StopDrawSun()
    {
        drawSun = false;

        ActivateControls(false);
    }

    public void SetIntensity(float _int)
    {
        if (sunLight != null)
        {
            // The flat stores the raw value, while the scene light gets it times 4: 0.5 gives
            // light intensity 2 and rectangle intensity 18.5.
            sunLight.intensity = SunMultyplicator(_int);
        }
        if (vrSun != null)
        {
            vrSun.intensity = _int * unityToVrayKoef;
        }
        if (currentFlat != null)
        {
            currentFlat.sunIntensity = _int;
        }

    }

    float SunMultyplicator(float value)
    {
        float mult = 4;

        return value * mult;
    }

    public static Vector3 SunRotation
    {
        get
        {
            if (handler != null)
            {
                // Prefers the flat's stored rotation over the object's current one.
                if (handler.currentFlat != null) return handler.currentFlat.sunRot;

                return handler.transform.eulerAngles;
            }
            return Vector3.zero;
        }
        set
        {
            if (handler != null)
            {
                // Writes the flat first and then rotates the object; this requires currentFlat
                // whenever a handler exists.
                handler.currentFlat.sunRot = value;
                handler.UpdateCurrentEulers(value);
            }
        }
    }

    void UpdateCurrentEulers(Vector3 sunRot)
    {
        // Acts on the static handler rather than this, which is the instance that last ran Awake.
        handler.transform.eulerAngles = sunRot;
        handler.RecountRects();
    }

    bool EnterPushed(string _fname)
    {
        // True for the names of the time, date and coordinate fields.
        return _fname.Equals("pro_hours")
        || _fname.Equals("pro_minutes")
        || _fname.Equals("pro_year")
        || _fname.Equals("pro_month")
        || _fname.Equals("pro_day")
        || _fname.Equals("pro_longitude")
        || _fname.Equals("pro_latitude");
    }


    void CountSunParams(DateTime _time)
    {

        //JD = 367 * YEAR - 7 * (YEAR + (MONTH + 9) / 12) / 4 + 275 * MONTH / 9 + DAY - 730530
        DateTime time = _time;
        // Day count built with integer division: 2000-01-01 gives 734000 - 3500 + 30 + 1 - 730530
        // = 1.
        int JD = 367 * time.Year - 7 * (time.Year + (time.Month + 9) / 12) / 4 + 275 * time.Month / 9 + time.Day - 730530;

        //L = 282.9404f + 4.70935E-5f * JD
        float L = 282.9404f + 4.70935E-5f * JD;

        //e = 0.016709 - 1.151E-9 * JD
        float e = 0.016709f - 1.151E-9f * JD;

        //M = 356.047 + 0.9856002585 * JD
        float M = 356.047f + 0.985600258f * JD;
        // rev folds angles into [0, 360).
        M = rev(M);
        //obl = 23.4393 - 3.563E-7 * JD
        float obl = 23.4393f - 3.563E-7f * JD;


        // w = L + M
        float w = L + M;
        w = rev(w);

        //E = M + (180 / PI) * e * sin M * (1 + e * cos M) 
        float E = M + (180 / Mathf.PI) * e * Mathf.Sin(M * Mathf.PI / 180) * (1 + e * Mathf.Cos(M * Mathf.PI / 180));


        //x = cos E - e
        //y = sin E * sqrt(1 - e * e)
        Vector2 pos = new Vector2(Mathf.Cos(E * Mathf.PI / 180) - e, Mathf.Sin(E * Mathf.PI / 180) * Mathf.Sqrt(1 - e * e));


        //r = sqrt(x * x + y * y)
        // v = atan2(y,x)
        float r = Mathf.Sqrt(pos.x * pos.x + pos.y * pos.y);
        float v = Mathf.Atan2(pos.y, pos.x) * 180 / Mathf.PI + L;
        v = rev(v);

        //xeclip = r * cos(v + w)
        //yeclip = r * sin(v + w)
        //zeclip = 0
        Vector3 eclip = new Vector3(r * Mathf.Cos(v * Mathf.PI / 180), r * Mathf.Sin(v * Mathf.PI / 180), 0);

        // xequat = xeclip
        // yequat = yeclip * cos(ecl) - zeclip * sin(ecl)
        // zequat = yeclip * sin(ecl) + zeclip * cos(ecl)
        Vector3 equat = new Vector3(eclip.x, eclip.y * Mathf.Cos(obl * Mathf.PI / 180) - eclip.z * Mathf.Sin(obl * Mathf.PI / 180),
                               eclip.y * Mathf.Sin(obl * Mathf.PI / 180) + eclip.z * Mathf.Cos(obl * Mathf.PI / 180));

        // w / 15 turns degrees into hours, and 12 hours is added.
        float gmst0 = w / 15 + 12;
        gmst0 = rev(gmst0);
        //RA = atan2( yequat, xequat )
        float RA = Mathf.Atan2(equat.y, equat.x) * 180 / Mathf.PI;
        //# atan2 returns degrees
        RA /= 15;
        // dec = atan2( zequat, sqrt(xequat*xequat+yequat*yequat) )
        float dec = Mathf.Atan2(equat.z, Mathf.Sqrt(equat.x * equat.x + equat.y * equat.y)) * 180 / Mathf.PI;
        // sidtime = gmst0 + UT.time() + longitude/15

        DateTime utcTime;
        if (DateTime.Now.Hour - DateTime.UtcNow.Hour > 0)
            utcTime = new DateTime(_time.Ticks - new TimeSpan(Mathf.Abs(DateTime.Now.Hour - DateTime.UtcNow.Hour), 0, 0).Ticks);
        else
            utcTime = new DateTime(_time.Ticks + new TimeSpan(-Mathf.Abs(DateTime.Now.Hour - DateTime.UtcNow.Hour), 0, 0).Ticks);

        TimeSpan t = new TimeSpan(utcTime.Hour, utcTime.Minute, utcTime.Second);
        // UTC time of day in fractional hours: 14:30:00 gives 14.5, and the date part is dropped.
        float UT = (float)t.TotalHours;
        // Hour angle in hours: sidereal time plus longitude / 15 minus RA, so a longitude of 37.5
        // adds 2.5 hours.
        float sidtime = gmst0 + UT + myPos.y / 15 - RA;
        // convert from hours to degrees

        sidtime *= 15;

        // az  = atan2(  sin(HA),  cos(HA) * sin(glat) - tan(dec) * cos(glat) )
        // alt = asin(  sin(glat) * sin(dec) + cos(glat) * cos(dec) * cos(HA) )


        Vector3 azalt = new Vector3(Mathf.Cos(sidtime * Mathf.PI / 180) * Mathf.Cos(dec * Mathf.PI / 180),
                                  Mathf.Sin(sidtime * Mathf.PI / 180) * Mathf.Cos(dec * Mathf.PI / 180),
                                  Mathf.Sin(dec * Mathf.PI / 180)
                               );


        // Rotates that vector about its y axis by the latitude (myPos.x) to get horizon
        // coordinates.
        Vector3 aa = new Vector3(azalt.x * Mathf.Sin(myPos.x * Mathf.PI / 180) - azalt.z * Mathf.Cos(myPos.x * Mathf.PI / 180),
                                 azalt.y,
                                 azalt.x * Mathf.Cos(myPos.x * Mathf.PI / 180) + azalt.z * Mathf.Sin(myPos.x * Mathf.PI / 180)
                               );

        float az = Mathf.Atan2(aa.y, aa.x) * 180 / Mathf.PI;

        float alt = Mathf.Asin(aa.z) * 180 / Mathf.PI;

        // The azimuth is offset by the flat's north direction so it follows scene north; this
        // needs currentFlat.
        az += currentFlat.northDir;

        // Yaw is set first and pitch second, so the altitude becomes the x rotation: alt 30 tilts
        // the object 30 degrees.
        transform.eulerAngles = new Vector3(transform.eulerAngles.x, az, transform.eulerAngles.z);
        transform.eulerAngles = new Vector3(alt, transform.eulerAngles.y, transform.eulerAngles.z);
    }

    float rev(float _input)
    {
        // C# % keeps the sign of the dividend, so -30 % 360 is -30 and adding 360 gives 330, while
        // 725 gives 5.
        _input = _input % 360;
        if (_input < 0) _input += 360;
        return _input;
    }

}
