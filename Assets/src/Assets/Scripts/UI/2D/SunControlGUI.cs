/*
 * Drives a sun-lighting panel that reads and writes the current project's flat settings: date,
 * coordinates, sun rotation, sun, environment and added intensities, and north direction. It turns
 * a date and position into sun azimuth and altitude, and lets the user drag handles to set them by
 * hand. Each frame it places the on-screen sun icon, sun ray and north marker. ShowSettings and
 * CloseSettings pair up store and project-change subscriptions, and everything after the
 * subscription dereferences currentFlat without a null check. Presets come from
 * LightingPresetsManager as clickable tiles with a delayed hover tooltip, and the user's own
 * values are kept as the "userSunPreset" option.
 */
using System;
using System.Collections.Generic;
using System.Collections;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Analytics;

public class SunControlGUI : MonoBehaviour, IScreenAreaWindow
{
    /// <summary>
    /// Drag handles and their backgrounds: a handle's offset from its background center encodes
    /// azimuth or altitude, written by CalculateSunPositions and read back by UpdateAzimut and
    /// UpdateSunAltitude.
    /// </summary>
    public RectTransform sunAzimut;
    public RectTransform sunRise;
    public RectTransform sunAzimutBG;
    public RectTransform sunRiseBG;

    /// <summary>
    /// Container the panel is moved into by MoveToParent; OnEnable compares the parent against it
    /// before hiding the other right-side windows.
    /// </summary>
    public RectTransform sunParent;

    /// <summary>
    /// Text mirrors of curDate, myPos, the intensities and the north angle; UpdateStrings and
    /// UpdateDate fill them, and ApplyDateTime, ApplyPos and the On*StringChange handlers parse
    /// them back.
    /// </summary>
    public InputField i_hour;
    public InputField i_min;
    public InputField i_day;
    public InputField i_month;
    public InputField i_year;
    public InputField i_lat;
    public InputField i_long;
    public InputField i_intens;
    public InputField i_north;
    public InputField i_envIntens;
    public InputField i_AddEnvIntens;

    public Slider northRotSlider;
    public Slider intensitySlider;
    public Slider envIntensitySlider;
    public Slider addEnvIntensitySlider;

    public GameObject helpPlane;
    public GameObject northIcon;
    public GameObject envIntensityBlok;
    public GameObject addEnvIntensityBlok;
    public GameObject altitudeBlok;
    public GameObject presetPrefab;
    public GameObject userPreset;
    public GameObject intensityBlok;
    public GameObject accurateSettings;
    public GameObject presetTooltip;
    public GameObject autoEnvKofsBlock;

    public Image sunIconGO;
    public Light sunLight;
    public VRLightRectangle vrSun;

    /// <summary>
    /// sParent's euler angles are the sun rotation (x altitude, y azimuth) and it sits at the scene
    /// center; -sunObj.forward is used as the direction toward the sun.
    /// </summary>
    public Transform sParent;
    public Transform sunObj;

    /// <summary>
    /// Both groups must be interactable before a handle drag may start.
    /// </summary>
    public CanvasGroup myCG;
    public CanvasGroup azimutCG;

    public UI3DLine sunRay;
    public Toggle accurateToggle;
    public ScrollRect sRect;
    /// <summary>
    /// Toggle i maps to autoAddAnvKofs through TriangulatorD.GetCircleIndex.
    /// </summary>
    public Toggle[] addIntensToggles;

    /// <summary>
    /// Built with zero seconds; replaced by the flat's stored date when one exists.
    /// </summary>
    DateTime curDate;
    /// <summary>
    /// x is latitude and y longitude in degrees, matching the clamps in ApplyPos.
    /// </summary>
    Vector2 myPos = new Vector2(55.75222f, 37.61556f); //Москва
    Vector3 sceneCenter = Vector3.zero;
    /// <summary>
    /// Set by StartDrawSun; the distance from the scene center at which the 2D sun icon and the
    /// north marker are drawn.
    /// </summary>
    float rayLength;

    /// <summary>
    /// Layers whose hit between camera and sun dims the sun icon.
    /// </summary>
    int hitMask;

    /// <summary>
    /// Choices for the "autoEnvironmentKof" option; only 0 leaves the manual added-intensity block
    /// interactable.
    /// </summary>
    float[] autoAddAnvKofs = new float[] { 0, 0.5f, 1, 2 };

    /// <summary>
    /// Prefers this panel's light, falls back to SunPositionManager's, and returns null when
    /// neither instance exists.
    /// </summary>
    public static Light Sun
    {
        get
        {
            if (handler != null)
            {
                return handler.sunLight;
            }
            if (SunPositionManager.handler != null)
            {
                return SunPositionManager.handler.sunLight;
            }
            return null;
        }
    }
    /// <summary>
    /// No-op without an instance or when the panel is already visible; otherwise the setter runs
    /// the full show sequence.
    /// </summary>
    public static void ShowSettingsStatic()
    {
        if (handler == null || handler.ShowSetingsInScene)
        {
            return;
        }

        handler.ShowSetingsInScene = true;
    }

    /// <summary>
    /// Setter order matters: OnShowSettings subscribes or unsubscribes first, MoveToParent then
    /// activates and reparents into the container, and only then is this object toggled.
    /// </summary>
    public bool ShowSetingsInScene
    {
        get { return gameObject.activeInHierarchy; }
        set
        {
            OnShowSettings(value);
            MoveToParent(value);

            gameObject.SetActive(value);
        }
    }

    /// <summary>
    /// Toggles only the sun icon, north icon, light and ray, not the panel.
    /// </summary>
    public static bool ShowSun
    {
        set
        {
            if (handler == null)
            {
                return;
            }
            handler.ActivateControls(value);
        }
    }

    void Awake()
    {
        // The static handler lets the static members reach this single instance, so they do
        // nothing before Awake runs.
        hitMask = LayerMask.GetMask("Wall3D", "floor", "ceil", "3DMoveObjects");

        handler = this;

        UITMain.RightScreenAreaController.RegistryWindow(this);
    }

    void OnEnable()
    {
        // Other right-area windows are hidden only once the panel sits under its own container.
        if (transform.parent == sunParent)
            UITMain.RightScreenAreaController.HideAllEcept(this);
    }

    public void HideWindow()
    {
        if (ShowSetingsInScene)
        {
            ShowSetingsInScene = false;
        }
    }

    static SunControlGUI handler;
    Flat currentFlat;

    void OnCurrentProjectChange(Project project)
    {
        // A null project leaves currentFlat null.
        currentFlat = project?.Flat;
    }

    public void ShowSettings(bool showSun = true)
    {
        DateTime lNow = DateTime.Now;

        // Seconds are dropped so the minute fields round-trip exactly.
        curDate = new DateTime(lNow.Year, lNow.Month, lNow.Day, lNow.Hour, lNow.Minute, 0);

        // Subscribing comes before UpdateStrings because that and every later step read
        // currentFlat.
        ProjectsManager.SubscribeOnCurrentProjectChange(OnCurrentProjectChange);

        UpdateStrings();
        // Runs the per-frame update once immediately.
        Update();
        StartDrawSun(showSun);

        // Removed again in CloseSettings; the direct call applies the current tariff at once.
        StoreManager.OnUpdateStore += OnUpdateStore;
        OnUpdateStore();

        Analytics.CustomEvent("OpenSunSettings", new Dictionary<string, object>()
        {
            {"IsPro", StoreManager.Tariff.AllowControlSun }
        });

        CreatePresets();
        SetupAutoEnvTogles();

        // On the first open for a flat the current values become the user preset; if CreatePresets
        // already ran ApplyUserPreset with none stored, ApplyPreset fell back to these same
        // current values.
        if (currentFlat.HasOption("userSunPreset") == false)
        {
            SaveCurrentSettings();
        }
    }

    public void CloseSettings()
    {
        // Mirrors ShowSettings: drops both subscriptions, hides the sun controls, and lets the
        // tooltip hide itself after its delay.
        StoreManager.OnUpdateStore -= OnUpdateStore;
        ProjectsManager.UnSubscribeOnCurrentProjectChange(OnCurrentProjectChange);
        ActivateControls(false);

        OnPresetUnhover();
    }

    void OnUpdateStore(Hashtable data = null)
    {
        // Until the tariff is initialised, the three extra blocks stay hidden and the accurate
        // toggle keeps its state.
        if (StoreManager.Tariff.Inited == true)
        {
            if (StoreManager.Tariff.AllowControlSun == false)
            {
                accurateToggle.isOn = false;
                accurateToggle.interactable = false;
            }
            else
            {
                accurateToggle.interactable = true;
            }

            envIntensityBlok.SetActive(StoreManager.Tariff.AllowControlEnvironmentIntensity);
            addEnvIntensityBlok.SetActive(StoreManager.Tariff.AllowControlAddEnvironmentIntensity);
            autoEnvKofsBlock.SetActive(StoreManager.Tariff.AllowControlAddEnvironmentKof);
        }
        else
        {
            envIntensityBlok.SetActive(false);
            addEnvIntensityBlok.SetActive(false);
            autoEnvKofsBlock.SetActive(false);
        }
    }

    public void OnShowSettings(bool _show)
    {
        if (_show)
            ShowSettings();
        else
            CloseSettings();
    }

    /// <summary>
    /// Only switching on recalculates; switching off leaves the sun where it is.
    /// </summary>
    public void OnAccurateToggleChange(bool val)
    {
        if (val)
        {
            UpdateDate();
        }
    }

    public void MoveToParent(bool _val)
    {
        // On hide only the container is deactivated; the ShowSetingsInScene setter hides the panel
        // itself afterwards.
        sunParent.parent.gameObject.SetActive(_val);
        if (_val)
        {
            (transform as RectTransform).transform.SetParent(sunParent, false);
            gameObject.SetActive(true);
        }
    }

    void UpdateStrings()
    {
        // A stored dateInfo overrides both the clock time and the default coordinates.
        if (currentFlat.dateInfo != null)
        {
            myPos = currentFlat.dateInfo.coords;
            curDate = new DateTime(currentFlat.dateInfo.year, currentFlat.dateInfo.month, currentFlat.dateInfo.day, currentFlat.dateInfo.hour, currentFlat.dateInfo.minute, 0);
        }

        // "00.#" on an integer zero-pads to two digits, so 7 becomes "07"; "0000.#" gives a
        // four-digit year.
        i_hour.text = curDate.Hour.ToString("00.#");
        i_min.text = curDate.Minute.ToString("00.#");
        i_year.text = curDate.Year.ToString("0000.#");
        i_month.text = curDate.Month.ToString("00.#");
        i_day.text = curDate.Day.ToString("00.#");
        i_lat.text = myPos.x.ToString();
        i_long.text = myPos.y.ToString();

        // In administrator mode the slider max is 10, and OnIntensityStringChange clamps typed
        // values to twice the max, so up to 20.
        if (HiddenControlPanel.AdministaratorModeEnabled)
        {
            intensitySlider.maxValue = 10;
        }

        intensitySlider.SetValue(currentFlat.sunIntensity);
        i_intens.SetText(currentFlat.sunIntensity.ToString());
        // Also pushes the stored intensity to SunPositionManager.
        ApplyIntensity(currentFlat.sunIntensity);

        envIntensitySlider.SetValue(currentFlat.EnvironmentIntensity);
        i_envIntens.SetText(currentFlat.EnvironmentIntensity.ToString());

        addEnvIntensitySlider.SetValue(currentFlat.AddEnvironmentIntensity);
        i_AddEnvIntens.SetText(addEnvIntensitySlider.value.ToString());

        northRotSlider.value = currentFlat.northDir;
    }

    /// <summary>
    /// Common path for every date or position change: refresh fields, store dateInfo on the flat,
    /// then recompute the sun from curDate and myPos.
    /// </summary>
    void UpdateDate()
    {
        i_hour.text = curDate.Hour.ToString("00.#");
        i_min.text = curDate.Minute.ToString("00.#");
        i_year.text = curDate.Year.ToString("0000.#");
        i_month.text = curDate.Month.ToString("00.#");
        i_day.text = curDate.Day.ToString("00.#");

        currentFlat.dateInfo = CreateInfo();
        i_lat.text = myPos.x.ToString();
        i_long.text = myPos.y.ToString();
        CountSunParams(curDate);
    }

    FSSunDateInfo CreateInfo()
    {
        return new FSSunDateInfo()
        {
            coords = myPos,
            year = curDate.Year,
            month = curDate.Month,
            day = curDate.Day,
            hour = curDate.Hour,
            minute = curDate.Minute
        };
    }

    /// <summary>
    /// GetBoundsOfCurrentFloor receives true as its first argument only when the floor has walls.
    /// rayLength example: bounds size (10, 3, 8) gives vector (10, 6, 8), magnitude sqrt(200) ≈
    /// 14.14, times 0.75 ≈ 10.6.
    /// </summary>
    void StartDrawSun(bool showSun = true)
    {
        Bounds boundsOfRenderingFloor = CameraControl.GetBoundsOfCurrentFloor(currentFlat.currentFloor.walls != null && currentFlat.currentFloor.walls.Count > 0, true);
        sceneCenter = boundsOfRenderingFloor.center;
        sceneCenter.y = 0;

        rayLength = new Vector3(boundsOfRenderingFloor.size.x, boundsOfRenderingFloor.size.y * 2, boundsOfRenderingFloor.size.z).magnitude * 0.75f;

        sParent.position = sceneCenter;
        ActivateControls(showSun);
        CalculateSunPositions();
    }

    /// <summary>
    /// Places the handles from sParent's rotation, the inverse of UpdateAzimut and
    /// UpdateSunAltitude. The azimuth handle sits on a circle of half the background width, rotated
    /// by -yaw about z, so yaw 0 is straight below the center and yaw 90 is to the left. The
    /// altitude handle sits a full background width away along right, rotated by the pitch clamped
    /// to 0..90.
    /// </summary>
    void CalculateSunPositions()
    {
        sunAzimut.position = sunAzimutBG.position -
            (Quaternion.Euler(new Vector3(0, 0, -sParent.eulerAngles.y)) * Vector3.up) *
            (sunAzimutBG.rect.width * 0.5f * sunAzimutBG.lossyScale.x);

        sunRise.position = sunRiseBG.position +
            (Quaternion.Euler(new Vector3(0, 0, Mathf.Clamp(sParent.eulerAngles.x.ClampAngle180(), 0, 90))) * Vector3.right) *
            (sunRiseBG.rect.width * sunRiseBG.lossyScale.x);
    }

    void SetupAutoEnvTogles()
    {
        // A missing option counts as 0, which turns on the toggle whose coefficient is 0 and keeps
        // manual added intensity editable.
        float autoEnvValue = currentFlat.GetOption("autoEnvironmentKof", 0f);

        for (int i = 0; i < addIntensToggles.Length; i++)
        {
            addIntensToggles[i].SetValue(Extensions.Approximately(autoAddAnvKofs[TriangulatorD.GetCircleIndex(i, autoAddAnvKofs.Length)], autoEnvValue, 0.000001f));
        }

        EnableAddEnvIntensityBlock(Extensions.Approximately(autoEnvValue, 0, 0.000001f));
    }

    public bool EnableSunRay
    {
        // Works with no ray assigned: the getter reports false and the setter does nothing.
        get { return sunRay != null && sunRay.gameObject.activeSelf; }
        set
        {
            if (sunRay != null)
            {
                sunRay.gameObject.SetActive(value);
            }
        }
    }
    void ActivateControls(bool _activate)
    {
        if (sunIconGO != null)
        {
            sunIconGO.gameObject.SetActive(_activate);
        }
        if (northIcon != null)
        {
            northIcon.SetActive(_activate);
        }
        if (sunLight != null)
        {
            sunLight.enabled = _activate;
            // Shadows are hard while the light is on and switched to soft when it is off.
            sunLight.shadows = sunLight.enabled ? LightShadows.Hard : LightShadows.Soft;
        }
        EnableSunRay = _activate;
    }

    /// <summary>
    /// Public so ShowSettings can call it directly besides the engine's per-frame call.
    /// </summary>
    public void Update()
    {
        CountSunGOPos();
        DrawControls();
        ControlPresetTooltip();
    }

    /// <summary>
    /// In 2D the sun direction is flattened to the ground, placed rayLength from the center at
    /// height 1, and projected. The ray width scales with orthographic size so it keeps a steady
    /// screen thickness: scale 1, size 10, height 1000 gives 3*2*1*10/1000 = 0.06. In 3D the icon
    /// is hidden when the light is more than 90° off the camera's forward, and it is projected from
    /// a far point along the sun direction.
    /// </summary>
    void CountSunGOPos()
    {
        if (sunIconGO != null)
        {
            Vector3 l_dir3 = -sunObj.forward;
            Vector3 l_iconPos;

            if (URGui.in3D == false)
            {
                sunIconGO.enabled = true;

                l_dir3.y = 0;
                l_dir3 = l_dir3.normalized;
                l_dir3 = l_dir3 * rayLength + sParent.position;
                l_dir3.y = 1;

                if (sunRay != null)
                {
                    sunRay.point1 = sceneCenter;
                    sunRay.point2 = l_dir3;


                    sunRay.lineWidth = 3 * 2 * GLobalUI.GlobalUIScale * CCamera.current.orthographicSize / Screen.height;
                    sunRay.SetAllDirty();
                }

                l_iconPos = CCamera.current.WorldToScreenPoint(l_dir3);

            }
            else
            {
                if (Vector3.Angle(CCamera.current.transform.forward, sunLight.transform.position - CCamera.current.transform.position) > 90)
                {
                    sunIconGO.enabled = false;
                }
                else
                {
                    sunIconGO.enabled = true;
                }

                l_iconPos = CCamera.current.WorldToScreenPoint(-sunObj.forward * 10000 + sParent.position);
                if (sunRay != null)
                {
                    sunRay.point1 = sceneCenter;
                    sunRay.point2 = sunLight.transform.position;

                    sunRay.lineWidth = 0.08f;
                    sunRay.SetAllDirty();
                }
            }

            // Shifts the screen point by the render view's left and bottom offsets and drops
            // depth.
            l_iconPos = new Vector3(l_iconPos.x + RenderViewControl.Left, l_iconPos.y + RenderViewControl.Bottom, 0);
            sunIconGO.transform.position = l_iconPos;

            sunIconColor = sunIconGO.color;

            // A hit on walls, floors, ceilings or movable objects between camera and light makes
            // the icon half transparent.
            if (Physics.Raycast(new Ray(CCamera.current.transform.position, sunLight.transform.position - CCamera.current.transform.position), 10000, hitMask))
            {
                sunIconColor.a = 0.5f;
            }
            else
            {
                sunIconColor.a = 1;
            }

            sunIconGO.color = sunIconColor;
        }
    }

    /// <summary>
    /// Puts the north marker rayLength away along northDir and turns it to face that way. It scales
    /// with camera distance in 3D and with orthographic size in 2D, so it keeps a similar on-screen
    /// size.
    /// </summary>
    void DrawControls()
    {
        if (northIcon != null && currentFlat != null)
        {
            northIcon.transform.position = Quaternion.AngleAxis(currentFlat.northDir, Vector3.up) * Vector3.forward * rayLength + sParent.position;
            northIcon.transform.eulerAngles = new Vector3(northIcon.transform.eulerAngles.x, currentFlat.northDir, northIcon.transform.eulerAngles.z);

            if (URGui.in3D)
            {
                float l_dist = (northIcon.transform.position - CCamera.current.transform.position).magnitude;
                northIcon.transform.localScale = new Vector3(0.005f * l_dist, 1, 0.005f * l_dist);
            }
            else
            {
                float l_size = CCamera.current.orthographicSize;
                northIcon.transform.localScale = new Vector3(0.01f * l_size, 1, 0.01f * l_size);
            }
        }
    }

    Color sunIconColor;

    /// <summary>
    /// Every rotation change goes through here, so the flat's sunRot always tracks sParent.
    /// </summary>
    public Vector3 SunRotation
    {
        get { return sParent.eulerAngles; }
        set
        {
            sParent.eulerAngles = value;
            currentFlat.sunRot = value;
        }
    }

    /// <summary>
    /// The drag coroutine runs until the left mouse button is released.
    /// </summary>
    public void StartSettingSunRot()
    {
        if (myCG.interactable == false || azimutCG.interactable == false)
            return;
        CommonHelper.RunCoroutine(ChangeSunRot());
    }

    IEnumerator ChangeSunRot()
    {
        while (true)
        {
            if (InputVCR.handler.GetMouseButtonUp(0)) break;
            // Snaps the handle onto the circle of half the scaled background width, in the mouse's
            // direction.
            sunAzimut.position = (InputVCR.handler.mousePosition - sunAzimutBG.position).normalized * (sunAzimutBG.rect.width * 0.5f * sunAzimutBG.lossyScale.x) + sunAzimutBG.position;
            UpdateAzimut();
            yield return null;
        }
    }

    void UpdateAzimut()
    {
        // Signed angle from straight down to the handle, with the sign taken from the cross
        // product's z. Example: handle to the left gives angle 90 and cross z -1, so yaw is +90,
        // which matches CalculateSunPositions.
        float yTempRot = Vector3.Angle(-Vector3.up, sunAzimut.position - sunAzimutBG.position) * -Mathf.Sign(Vector3.Cross(-Vector3.up, sunAzimut.position - sunAzimutBG.position).z);
        SunRotation = new Vector3(sParent.eulerAngles.x, yTempRot, sParent.eulerAngles.z);
    }

    public void StartSettingAltitude()
    {
        if (myCG.interactable == false || azimutCG.interactable == false)
            return;
        CommonHelper.RunCoroutine(ChangeAltitude());
    }

    /// <summary>
    /// Mouse points in the lower-left quadrant are ignored; other points are clamped to at least
    /// the center on both axes, so the handle stays in the upper-right quarter. The settings are
    /// saved once, after release.
    /// </summary>
    IEnumerator ChangeAltitude()
    {
        while (true)
        {
            if (InputVCR.handler.GetMouseButtonUp(0)) break;
            Vector3 mPos = (InputVCR.handler.mousePosition - sunRiseBG.position).normalized * (sunRiseBG.rect.width * 0.5f) + sunRiseBG.position;
            if (mPos.x > sunRiseBG.position.x || mPos.y > sunRiseBG.position.y)
            {
                mPos = new Vector3(Mathf.Max(mPos.x, sunRiseBG.position.x), Mathf.Max(mPos.y, sunRiseBG.position.y), 0);
                sunRise.position = (mPos - sunRiseBG.position).normalized * (sunRiseBG.rect.width * sunRiseBG.lossyScale.x) + sunRiseBG.position;
                UpdateSunAltitude();
            }
            yield return null;
        }
        SaveCurrentSettings();
    }

    void UpdateSunAltitude()
    {
        // The angle from right is 0..90 because of that clamp: a handle straight up gives 90.
        float yTempRot = (Vector2.Angle(Vector2.right, sunRise.position - sunRiseBG.position));
        SunRotation = new Vector3(yTempRot, sParent.eulerAngles.y, sParent.eulerAngles.z);
    }

    /// <summary>
    /// The text box accepts up to twice the slider maximum, beyond what the slider itself shows.
    /// </summary>
    public void OnIntensityStringChange(string _val)
    {
        if (float.TryParse(_val, out float intensValue))
        {
            intensValue = Mathf.Clamp(intensValue, intensitySlider.minValue, intensitySlider.maxValue * 2);
            intensitySlider.SetValue(intensValue);
            i_intens.SetText(intensValue.ToString());
            ApplyIntensity(intensValue);
            SaveCurrentSettings();
        }
    }

    public void OnIntensityChange(float _v)
    {
        // Rounds to two decimals by formatting and parsing back, with the raw value as fallback:
        // 0.12345 becomes 0.12.
        _v = CUtility.ToFloat(_v.ToString("f2"), _v);
        i_intens.SetText(_v.ToString());
        ApplyIntensity(_v);
        SaveCurrentSettings();
    }

    /// <summary>
    /// The flat always stores the value; it reaches SunPositionManager only when this panel has a
    /// light and the manager exists.
    /// </summary>
    void ApplyIntensity(float _v)
    {
        currentFlat.sunIntensity = _v;

        if (sunLight == null)
        {
            return;
        }

        if (SunPositionManager.handler != null)
        {
            SunPositionManager.handler.SetIntensity(_v);
        }
    }

    public void OnEnvIntensityStringChange(string _val)
    {
        if (float.TryParse(_val, out float intensValue))
        {
            intensValue = Mathf.Clamp(intensValue, envIntensitySlider.minValue, envIntensitySlider.maxValue * 2);
            envIntensitySlider.SetValue(intensValue);
            i_envIntens.SetText(intensValue.ToString());
            ApplyEnvIntensity(intensValue);
            SaveCurrentSettings();
        }
    }

    public void OnEnvIntensityChange(float _v)
    {
        _v = CUtility.ToFloat(_v.ToString("f2"), _v);
        i_envIntens.SetText(_v.ToString());
        ApplyEnvIntensity(_v);
        SaveCurrentSettings();
    }

    void ApplyEnvIntensity(float _v)
    {
        currentFlat.EnvironmentIntensity = _v;
    }

    public void OnAddEnvIntensityStringChange(string _val)
    {
        float intensValue = 0;
        if (float.TryParse(_val, out intensValue))
        {
            // Unlike the other intensities, this one clamps to the slider's own maximum.
            intensValue = Mathf.Clamp(intensValue, addEnvIntensitySlider.minValue, addEnvIntensitySlider.maxValue);
            addEnvIntensitySlider.SetValue(intensValue);
            i_AddEnvIntens.SetText(intensValue.ToString());
            ApplyAddEnvIntensity(intensValue);
            SaveCurrentSettings();
        }
    }

    /// <summary>
    /// Off events are ignored; the first toggle found on decides the coefficient, and only 0
    /// re-enables manual added intensity.
    /// </summary>
    public void OnAddEnvAutoKoefChange(bool val)
    {
        if (val == false)
        {
            return;
        }

        for (int i = 0; i < addIntensToggles.Length; i++)
        {
            if (addIntensToggles[i].isOn)
            {
                float value = autoAddAnvKofs[TriangulatorD.GetCircleIndex(i, autoAddAnvKofs.Length)];
                currentFlat.SetOption("autoEnvironmentKof", value);
                EnableAddEnvIntensityBlock(Extensions.Approximately(value, 0, 0.000001f));
                return;
            }
        }
    }

    void EnableAddEnvIntensityBlock(bool interactable)
    {
        // Without a CanvasGroup on the block nothing changes.
        CanvasGroup cG = addEnvIntensityBlok.GetComponent<CanvasGroup>();
        if (cG != null)
        {
            cG.interactable = interactable;
        }
    }

    public void OnAddEnvIntensityChange(float _v)
    {
        _v = CUtility.ToFloat(_v.ToString("f2"), _v);
        i_AddEnvIntens.SetText(_v.ToString());
        ApplyAddEnvIntensity(_v);
        SaveCurrentSettings();
    }

    void ApplyAddEnvIntensity(float _v)
    {
        currentFlat.AddEnvironmentIntensity = _v;
    }

    public void OnNorthStringChange(string _val)
    {
        float intensValue = 0;
        if (float.TryParse(_val, out intensValue))
        {
            // Clamped and then routed through the same path as a slider move.
            intensValue = Mathf.Clamp(intensValue, northRotSlider.minValue, northRotSlider.maxValue);
            northRotSlider.SetValue(intensValue);
            OnNorthDirChange(intensValue);
        }
    }

    /// <summary>
    /// Shifts the yaw by the change in north so the sun keeps its bearing: north going from 0 to 30
    /// gives northDif -30, so yaw grows by 30. The azimuth background is turned by -northDir about
    /// z.
    /// </summary>
    public void OnNorthDirChange(float _v)
    {
        i_north.SetText(_v.ToString("f0"));
        float northDif = currentFlat.northDir - _v;
        currentFlat.northDir = _v;
        SunRotation = new Vector3(sParent.eulerAngles.x, sParent.eulerAngles.y - northDif, sParent.eulerAngles.z);

        sunAzimutBG.eulerAngles = new Vector3(sunAzimutBG.eulerAngles.x, sunAzimutBG.eulerAngles.y, -currentFlat.northDir);
    }

    public void ResetPosition()
    {
        // Altitude 42 and yaw 0.
        SunRotation = new Vector3(42, 0, 0);
        CalculateSunPositions();
    }

    /// <summary>
    /// Re-derives the rotation from the current handle positions, azimuth first and then altitude.
    /// </summary>
    void UpdateSunByDate()
    {
        UpdateAzimut();
        UpdateSunAltitude();
    }

    public void ChangeTime(int _time)
    {
        // DateTime arithmetic rolls over days: 23:50 plus 20 minutes is 00:10 the next day.
        curDate = curDate.AddMinutes(_time);
        UpdateDate();
    }

    public void ChangeDay(int _day)
    {
        curDate = curDate.AddDays(_day);
        UpdateDate();
    }

    public void ApplyDateTime()
    {
        try
        {
            // Any unparsable field or impossible date, such as month 13, falls back to the current
            // time, seconds included.
            curDate = new DateTime(int.Parse(i_year.text), int.Parse(i_month.text), int.Parse(i_day.text), int.Parse(i_hour.text), int.Parse(i_min.text), 0);
        }
        catch (System.Exception)
        {
            curDate = DateTime.Now;
        }
        UpdateDate();
    }

    public void ApplyPos()
    {
        float latitude = 0;
        // Both values must parse or myPos stays unchanged; UpdateDate runs in either case.
        if (float.TryParse(i_lat.text, out latitude) && float.TryParse(i_long.text, out float longitude))
        {
            latitude = Mathf.Clamp(latitude, -90, 90);
            longitude = Mathf.Clamp(longitude, -180, 180);

            myPos = new Vector2(latitude, longitude);
        }
        UpdateDate();
    }

    public void ChangeLattitude(float _lat)
    {
        // Wraps once by 180: 85 + 10 = 95 becomes -85.
        myPos.x += _lat;
        if (myPos.x > 90)
        {
            myPos.x -= 180;
        }
        else if (myPos.x < -90)
        {
            myPos.x += 180;
        }
        UpdateDate();
    }

    public void ChangeLongitude(float _long)
    {
        // Wraps once by 360: 175 + 10 = 185 becomes -175.
        myPos.y += _long;
        if (myPos.y > 180)
        {
            myPos.y -= 360;
        }
        else if (myPos.y < -180)
        {
            myPos.y += 360;
        }
        UpdateDate();
    }

    /// <summary>
    /// Works out the sun's equatorial position from a whole-day count d, built with integer
    /// division so time of day enters only through fHr. It then forms the hour angle from the
    /// entered time, converted to UTC, and the longitude, rotates into the horizon frame by
    /// latitude, and writes azimuth and altitude into SunRotation.
    /// </summary>
    void CountSunParams(DateTime _time)
    {
        DateTime dd = _time;
        int d = 367 * dd.Year - 7 * (dd.Year + (dd.Month + 9) / 12) / 4 + 275 * dd.Month / 9 + dd.Day - 730530;
        float w = 282.9404f + 4.70935f * 0.00001f * d;
        float e = 0.016709f - 1.151f * 0.000000001f * d;

        float m = 356.047f + 0.98560023f * d;
        m = rev(m);
        float oblEcl = 23.4393f - 3.563f * 0.0000001f * d;

        float l = w + m;
        l = rev(l);

        float E = m + 57.295776f * e * Mathf.Sin(m * Mathf.Deg2Rad) * (1 + e * Mathf.Cos(m * Mathf.Deg2Rad));

        Vector2 xv = new Vector2(Mathf.Cos(E * Mathf.Deg2Rad) - e, Mathf.Sin(E * Mathf.Deg2Rad) * Mathf.Sqrt((1 - e * e)));

        float r = Mathf.Sqrt(xv.x * xv.x + xv.y * xv.y);
        float v = Mathf.Atan2(xv.y, xv.x) * 57.29578f + w;
        v = rev(v);

        Vector3 xyz = new Vector3(r * Mathf.Cos(v * Mathf.Deg2Rad), r * Mathf.Sin(v * Mathf.Deg2Rad), 0);
        Vector3 xe = new Vector3(xyz.x, xyz.y * Mathf.Cos(oblEcl * Mathf.Deg2Rad) - xyz.z * Mathf.Sin(oblEcl * Mathf.Deg2Rad), xyz.y * Mathf.Sin(oblEcl * Mathf.Deg2Rad) + xyz.z * Mathf.Cos(oblEcl * Mathf.Deg2Rad));
        float RA = l / 15 + 12;
        RA = rev(RA);

        float RADec = Mathf.Atan2(xe.y, xe.x) * 57.29578f;
        RADec /= 15;

        float dec = Mathf.Atan2(xe.z, Mathf.Sqrt(xe.x * xe.x + xe.y * xe.y)) * 57.29578f;

        DateTime localTime;
        // Either branch subtracts the machine's UTC offset for that date, so curDate is read as
        // machine-local time and converted to UTC.
        if ((DateTime.Now.Hour - DateTime.UtcNow.Hour) > 0)
        {
            localTime = new DateTime(_time.Ticks - TimeZoneInfo.Local.GetUtcOffset(_time).Ticks);
        }
        else
        {
            localTime = new DateTime(_time.Ticks - TimeZoneInfo.Local.GetUtcOffset(_time).Ticks);
        }

        TimeSpan ts = new TimeSpan(localTime.Hour, localTime.Minute, localTime.Second);
        float fHr = (float)(ts.TotalHours);
        // Hours are combined first and then multiplied by 15 to give degrees for the trigonometry
        // below.
        float st = RA + fHr + myPos.y / 15 - RADec;
        st *= 15;

        Vector3 xh = new Vector3(Mathf.Cos(st * Mathf.Deg2Rad) * Mathf.Cos(dec * Mathf.Deg2Rad), Mathf.Sin(st * Mathf.Deg2Rad) * Mathf.Cos(dec * Mathf.Deg2Rad), Mathf.Sin(dec * Mathf.Deg2Rad));
        Vector3 xhh = new Vector3(xh.x * Mathf.Sin(myPos.x * Mathf.Deg2Rad) - xh.z * Mathf.Cos(myPos.x * Mathf.Deg2Rad), xh.y, xh.x * Mathf.Cos(myPos.x * Mathf.Deg2Rad) + xh.z * Mathf.Sin(myPos.x * Mathf.Deg2Rad));

        float AZ = Mathf.Atan2(xhh.y, xhh.x) * 57.29578f;
        float alt = Mathf.Asin(xhh.z) * 57.29578f;

        // The flat's north offset is added so azimuth agrees with OnNorthDirChange.
        AZ += currentFlat.northDir;

        // The second assignment reads the yaw the first one just wrote, so this order keeps both
        // angles.
        SunRotation = new Vector3(sParent.eulerAngles.x, AZ, sParent.eulerAngles.z);
        SunRotation = new Vector3(alt, sParent.eulerAngles.y, sParent.eulerAngles.z);
        CalculateSunPositions();
    }

    float rev(float _input)
    {
        // C# % keeps the sign of the dividend, hence the correction: -30 gives 330 and 725 gives
        // 5.
        _input = _input % 360;
        if (_input < 0)
            _input += 360;
        return _input;
    }

    /// <summary>
    /// Maps each instantiated preset tile to its banner.
    /// </summary>
    Dictionary<GameObject, DailyAdvice.Banner> presets;

    /// <summary>
    /// Does nothing until LightingPresetsManager is inited. Tiles whose banner id is still listed
    /// are reused, new ones are cloned, and tiles whose banner vanished are destroyed. The stored
    /// preset alias is applied only while creating its tile, or as the user preset for "user".
    /// </summary>
    void CreatePresets()
    {
        if (LightingPresetsManager.Inited == false)
        {
            return;
        }
        string curPrest = currentFlat.GetOption("sunPresetAlias", "user");
        if (presets == null)
        {
            presets = new Dictionary<GameObject, DailyAdvice.Banner>();
        }

        Dictionary<GameObject, DailyAdvice.Banner> newPresets = new Dictionary<GameObject, DailyAdvice.Banner>();

        for (int i = 0; i < LightingPresetsManager.Presets.Length; i++)
        {
            DailyAdvice.Banner sP = LightingPresetsManager.Presets[i];

            bool found = false;
            foreach (GameObject key in presets.Keys)
            {
                if (presets[key].id == sP.id)
                {
                    newPresets.Add(key, presets[key]);
                    found = true;
                    break;
                }
            }

            if (found == false)
            {
                // Clones go next to the template under the same parent and are activated
                // explicitly.
                GameObject g = GameObject.Instantiate(presetPrefab, presetPrefab.transform.parent);
                g.SetActive(true);

                if (sP.GetImage(76) == null)
                {
                    CommonHelper.RunCoroutine(sP.LoadImage(76), () =>
                    {
                        // The load finishes later, so it re-checks that the tile was not destroyed
                        // in the meantime.
                        if (g != null && sP != null)
                            g.BroadcastMessage("SetTextureWithName", new KeyValuePair<string, Texture2D>("Preview", sP.GetImage(76)), SendMessageOptions.DontRequireReceiver);
                    });
                }
                else
                {
                    g.BroadcastMessage("SetTextureWithName", new KeyValuePair<string, Texture2D>("Preview", sP.GetImage(76)), SendMessageOptions.DontRequireReceiver);
                }

                GUIElementSetter getTX = g.GetComponentInChildren<GUIElementSetter>(true);
                if (getTX != null)
                {
                    getTX.SetText_GES(sP.caption);
                }
                newPresets.Add(g, sP);
                // Each new tile goes to the top, so later presets end up above earlier ones.
                g.transform.SetAsFirstSibling();

                if (curPrest.Equals(sP.alias))
                {
                    EnableAllSettings(false);
                    ApplyPreset(sP.options);
                }
            }
        }

        foreach (GameObject key in presets.Keys)
        {
            if (newPresets.ContainsKey(key) == false)
            {
                Destroy(key);
            }
        }

        presets = newPresets;

        if (curPrest.Equals("user"))
        {
            userPreset.SendMessage("SetToggleWithName", new KeyValuePair<string, bool>("Custom", true), SendMessageOptions.DontRequireReceiver);
            ApplyUserPreset();
        }
        UpdateActivePreset();
    }

    public void SaveCurrentSettings()
    {
        // Stores altitude and the three intensities but not azimuth.
        currentFlat.SetOption("userSunPreset", CreateCurrentSettings());
    }

    /// <summary>
    /// Shows the manual blocks again; with no saved user preset, ApplyPreset falls back to the
    /// current values.
    /// </summary>
    void ApplyUserPreset()
    {
        EnableAllSettings(true);
        ApplyPreset(currentFlat.GetOption("userSunPreset"));
        currentFlat.SetOption("sunPresetAlias", "user");
    }

    Hashtable CreateCurrentSettings()
    {
        return new Hashtable()
        {
            { "altitude", currentFlat.sunRot.x },
            { "sunIntensity", currentFlat.sunIntensity },
            { "envIntensity", currentFlat.EnvironmentIntensity },
            { "addIntensity", currentFlat.AddEnvironmentIntensity }
        };
    }

    /// <summary>
    /// The tile named "Custom" stands for the user preset. Any other click hides the manual blocks,
    /// and only tiles found in presets change the alias and values.
    /// </summary>
    public void OnPresetClick(GameObject _t)
    {
        if (presets == null)
        {
            return;
        }
        if (_t.name.Equals("Custom"))
        {
            ApplyUserPreset();
        }
        else
        {
            EnableAllSettings(false);
            if (presets.ContainsKey(_t))
            {
                currentFlat.SetOption("sunPresetAlias", presets[_t].alias);
                ApplyPreset(presets[_t].options);
            }
        }
        UpdateActivePreset();
    }

    public void UpdateActivePreset()
    {
        // A missing alias counts as "user", so the custom tile is then the one highlighted.
        string activePreset = currentFlat.GetOption("sunPresetAlias", "user");
        if (presets != null)
        {
            foreach (GameObject key in presets.Keys)
            {
                if (presets[key].alias.Equals(activePreset))
                {
                    key.SendMessage("ActivateObjectWithName", new KeyValuePair<string, bool>("SelectedFrame", true), SendMessageOptions.DontRequireReceiver);
                }
                else
                {
                    key.SendMessage("ActivateObjectWithName", new KeyValuePair<string, bool>("SelectedFrame", false), SendMessageOptions.DontRequireReceiver);
                }
            }
        }
        userPreset.SendMessage("ActivateObjectWithName", new KeyValuePair<string, bool>("SelectedFrame", activePreset.Equals("user")), SendMessageOptions.DontRequireReceiver);
    }

    /// <summary>
    /// Missing keys take defaults (altitude 16, sun 0.05, environment 0.025, added 0.025) while yaw
    /// is kept. UpdateStrings then refreshes the fields and, if the flat has a stored date, resets
    /// curDate from it.
    /// </summary>
    void ApplyPreset(Hashtable data)
    {
        if (data == null)
        {
            data = CreateCurrentSettings();
        }
        SunRotation = new Vector3(CUtility.TryGetFloat(data, "altitude", 16), sParent.eulerAngles.y, sParent.eulerAngles.z);
        ApplyIntensity(CUtility.TryGetFloat(data, "sunIntensity", 0.05f));
        ApplyEnvIntensity(CUtility.TryGetFloat(data, "envIntensity", 0.025f));
        ApplyAddEnvIntensity(CUtility.TryGetFloat(data, "addIntensity", 0.025f));
        UpdateStrings();
        CalculateSunPositions();
    }

    void EnableAllSettings(bool _enable)
    {
        altitudeBlok.SetActive(_enable);
        intensityBlok.SetActive(_enable);
        accurateSettings.SetActive(_enable);
    }

    /// <summary>
    /// Fills the tooltip's description and parameter lines and loads the large preview on demand;
    /// the late callback only applies while the tooltip is still shown.
    /// </summary>
    void ApplyBanner(DailyAdvice.Banner b)
    {
        presetTooltip.SendMessage("SetTextWithName", new KeyValuePair<string, string>("Description", b.description));
        string paramsCaptions = string.Format("{0}: {1}\n{2}: {3}\n{4}: {5}°",
            LanguageManager.GetTranslateWord("environment intensity"), CUtility.TryGetFloat(b.options, "envIntensity", 0.025f),
            LanguageManager.GetTranslateWord("sun intensity"), CUtility.TryGetFloat(b.options, "sunIntensity", 0.05f),
            LanguageManager.GetTranslateWord("sun rise angle"), CUtility.TryGetFloat(b.options, "altitude", 0.05f));
        presetTooltip.SendMessage("SetTextWithName", new KeyValuePair<string, string>("Params", paramsCaptions));


        if (b.GetImage(200) == null)
        {
            CommonHelper.RunCoroutine(b.LoadImage(200), () =>
            {
                if (presetTooltip.activeSelf)
                    presetTooltip.BroadcastMessage("SetTextureWithName", new KeyValuePair<string, Texture2D>("Preview", b.GetImage(200)), SendMessageOptions.DontRequireReceiver);
            });
        }
        else
        {
            presetTooltip.BroadcastMessage("SetTextureWithName", new KeyValuePair<string, Texture2D>("Preview", b.GetImage(200)), SendMessageOptions.DontRequireReceiver);
        }
    }

    RectTransform hovered = null;
    DailyAdvice.Banner hoveredBanner = null;

    /// <summary>
    /// Stops overlapping ShowHintIE runs from stacking delays.
    /// </summary>
    bool waitForShowHint = false;

    public void OnPresetHover(GameObject _g)
    {
        // Objects that are not preset tiles, such as the custom tile, get no tooltip.
        if (presets == null || presets.ContainsKey(_g) == false)
        {
            return;
        }
        hovered = _g.transform as RectTransform;

        hoveredBanner = presets[_g];

        CommonHelper.RunCoroutine(ShowHintIE());
    }

    /// <summary>
    /// Hiding waits 0.2 s and happens only if no new hover came in, so moving between tiles keeps
    /// the tooltip up.
    /// </summary>
    public void OnPresetUnhover()
    {
        hoveredBanner = null;
        CommonHelper.RunCoroutine(UnHoverIE());
    }

    IEnumerator ShowHintIE()
    {
        if (waitForShowHint == true)
        {
            yield break;
        }
        waitForShowHint = true;

        // The delay applies only while the tooltip is hidden, so moving between tiles updates it
        // at once; hoveredBanner is checked again after waiting.
        if (presetTooltip.activeSelf == false)
        {
            yield return new WaitForSeconds(UGlobalParameters.hintAppearenceDelay);
        }
        if (hoveredBanner != null)
        {
            presetTooltip.SetActive(true);
            ApplyBanner(hoveredBanner);
        }
        waitForShowHint = false;
    }

    IEnumerator UnHoverIE()
    {
        yield return new WaitForSeconds(0.2f);
        if (hoveredBanner == null)
        {
            hovered = null;
            presetTooltip.SetActive(false);
        }
    }

    /// <summary>
    /// Each frame while shown, places the tooltip at the hovered tile's height just left of the
    /// scroll content. It flips to the right when there is not enough room: content x 100 and
    /// tooltip width 300 gives 96, below 300, so x becomes 96 + content width + 308. It is raised
    /// by its own height when too low.
    /// </summary>
    void ControlPresetTooltip()
    {
        if (presetTooltip.activeSelf == false)
        {
            return;
        }

        Vector2 tooltipSize = (presetTooltip.transform as RectTransform).rect.size * GLobalUI.GlobalUIScale;
        Vector2 contentSize = sRect.content.rect.size * GLobalUI.GlobalUIScale;

        Vector3 pos;
        pos = new Vector3();
        pos.y = hovered.position.y;
        pos.x = sRect.content.position.x - 4;
        if (pos.x < tooltipSize.x)
        {
            pos.x += contentSize.x + tooltipSize.x + 8;
        }
        if (pos.y < tooltipSize.y)
        {
            pos.y += tooltipSize.y;
        }
        presetTooltip.transform.position = pos;
    }

}
