/*
 * Drives one list entry for a saved camera. `myCam` holds the committed settings and
 * `actualCamera` is a clone that is edited live. While this entry is `ProPanelGUI.showedCam`, its
 * `showCam` toggle is on and `CamerasManager.inCamera` is set, `Update` copies the scene camera's
 * state into `actualCamera` every frame. It then shows the `updateCamera` button whenever the
 * clone differs from `myCam`. `UpdateThisCamera` commits the clone into `myCam` and renders a
 * thumbnail, and `ResetThisCam` copies `myCam` back into the clone. `SetupCamera` must run first,
 * because it assigns `myCam`, `actualCamera`, `curCam` and `camFlat`, which most other members
 * read.
 */
using System.Collections;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FSCameraHandler : MonoBehaviour {
    public Toggle selected;
    public Toggle showCam;
    public Image prev;
    public TMP_InputField i_caption;
    public GameObject noPrev;
    public GameObject updateCamera;
    public GameObject bottomButtons;
    public FSCamera actualCamera;
    /// <summary>
    /// Set by the pointer enter and exit handlers; `CheckActiveElements` uses it to decide what is
    /// visible.
    /// </summary>
    bool hovered;
    public string CameraPreviewPath {
        get {
            // The file name is built from the camera id, project id and user id. For example, id
            // 3, project 7 and user 12 give "cam3_p7_u12.jpg" under `LocalPrefs.TexturesPath`. It
            // reads `myCam`, so it is only valid after `SetupCamera`.
            return Path.Combine(LocalPrefs.TexturesPath, string.Format("{0}.jpg", string.Format("cam{0}_p{1}_u{2}",
                myCam.id, UGlobalParameters.ProjectId, UGlobalParameters.CurrentUser.Id)));
        }
    }
    public FSCamera myCam;
    Camera curCam;
    Flat camFlat; //квартира, в которой создана айшка
    public void SetupCamera(FSCamera _c, Flat flat) {
        myCam = _c;
        myCam.myHandler = this;
        camFlat = flat;
        // Edits go into the clone, so `myCam` stays untouched until `UpdateThisCamera` commits
        // them; `hasChanges` compares the two.
        actualCamera = _c.Clone();
        actualCamera.myHandler = this;
        // Captured once here; `UpdateCamera` reads its transform each frame and `UpdatePreview`
        // uses it as the template for the screenshot camera.
        curCam = CCamera.current;
        UpdateStrings();
    }
    public void UpdateStrings() {
        i_caption.text = myCam.name;
    }
    public void Update() {
        // `this == null` is also true for a destroyed Unity object, so a destroyed handler does
        // nothing.
        if (this == null || showCam == null) return;

        if (ProPanelGUI.showedCam == this && showCam.isOn && CamerasManager.inCamera == true) {
            UpdateCamera(actualCamera);
            //если нет изменений по сравнению с последним кадром, где горит зеленая галка
            updateCamera.SetActive(hasChanges);
        }
    }

    public bool hasChanges {
        get {
            return !actualCamera.EqualsTo(myCam);
        }
    }
    public FSCamera GetCameraForRender() {
        return actualCamera;
    }

    public void OnPointerEnter() {
        hovered = true;
        CheckActiveElements();
    }

    public void OnPointerExit() {
        hovered = false;
        CheckActiveElements();
    }

    public void CheckActiveElements() {
        selected.gameObject.SetActive(hovered || selected.isOn);
        bottomButtons.SetActive(hovered);
    }

    public void ResetThisCam() {
        ResetThisCam(true);
    }

    /// <summary>
    /// Restores the clone from the committed camera and refreshes the button. If this camera is the
    /// one on screen, it clears the manager's current-camera state so that `OnShowCam(true)` shows
    /// it again with the restored values.
    /// </summary>
    public void ResetThisCam(bool _moveCam) {
        actualCamera.SetValues(myCam);
        updateCamera.SetActive(hasChanges);

        //если сброс камеры, которая сейчас на экране
        if (_moveCam && ProPanelGUI.showedCam == this) {
            CamerasManager.inCamera = false;
            CamerasManager.currCamera = null;
            OnShowCam(true);
        }
    }


    /// <summary>
    /// Обновляет выбранную камеру в настоящий момент
    /// </summary>
    /// <param name="_cam"></param>
    void UpdateCamera(FSCamera _cam) {
        // Unlike `UpdateThisCamera`, this writes only into the given camera. Depth of field and
        // the orbit target are copied only when their sources exist; otherwise the previous values
        // stay.
        _cam.euler = curCam.transform.eulerAngles;
        _cam.position = curCam.transform.position;
        _cam.nearClip = curCam.nearClipPlane;
        _cam.farClip = curCam.farClipPlane;
        _cam.fov = curCam.fieldOfView;

        if (CamerasManager.dof != null) {
            _cam.dofEnabled = CamerasManager.dof.enabled;
            _cam.dof_aperture = CamerasManager.dof.aperture;
            _cam.dof_focusLength = CamerasManager.dof.focalDistance;
        }

        if (MouseOrbit.handler != null && MouseOrbit.handler.target != null) {
            _cam.targetPosition = MouseOrbit.handler.target.position;
        }

        _cam.orientation = CamerasManager.currentRatio;
        _cam.clippingEnabled = CamerasManager.clipping.enabled;
        _cam.cutWalls = HiddenControlPanel.cutScene;
    }

    private void OnDisable() {
        // Hides the shared focus icon whenever this entry is disabled.
        if (CamerasManager.handler.focusIcon.gameObject.activeSelf) {
            CamerasManager.handler.focusIcon.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Обновить настройки текущей камеры (только локально).
    /// Если текущка камера - выбранная, она останется выбранной
    /// </summary>
    public void UpdateThisCamera() {
        // Commits first, so the preview and `hasChanges` see the new values. If `camFlat` is null,
        // `UpdatePreview` gets a null project and ends without a thumbnail.
        myCam.SetValues(actualCamera);
        StartCoroutine(UpdatePreview(this.curCam, camFlat?.MyProject));
        updateCamera.SetActive(hasChanges);
    }

    public void UpdateDOFParams() // обновление только для текста
    {
        UpdateStrings();
    }

    public IEnumerator UpdatePreview(Camera _c, Project proj) {
        if (proj == null) yield break;
        while (proj.Flat3DBuilder.All3DFloorsBuilded == false) yield return null;
        // Checked again after the wait, because the handler may have been disabled or cleared
        // meanwhile.
        if (!enabled || actualCamera == null) yield break;
        // A copy is rendered so the live view does not move. The clip planes are overridden only
        // when clipping is on; otherwise the copy keeps `_c`'s planes.
        Camera cc = ScreenShotManager.CopyCam(_c);
        cc.fieldOfView = actualCamera.fov;
        cc.transform.position = actualCamera.position;
        cc.transform.eulerAngles = actualCamera.euler;
        if (actualCamera.clippingEnabled) {
            cc.farClipPlane = actualCamera.farClip;
            cc.nearClipPlane = actualCamera.nearClip;
        }
        // Renders a 280×158 shot. On success the callback shows it, saves it as a JPG at
        // `CameraPreviewPath`, and then asks `LoadManager` to unload the texture for that file
        // URL.
        yield return ScreenShotManager.CreateScreenShotIE(cc, 280, 158, 2, (_t) => {
            if (_t != null) {
                SetTexturePreview(_t);
                FUtilities.SaveBytesToFile(_t.EncodeToJPG(), CameraPreviewPath);
                LoadManager.UnLoadGUITexture($"file:///{CameraPreviewPath}");
            }
        });
        if (cc != null) {
            Destroy(cc.gameObject);
        }
    }
    /// <summary>
    /// Reports false when no saved file exists, or when the loaded object is not a `Texture2D`.
    /// </summary>
    public IEnumerator UpdatePreviewLocal(System.Action<bool> callback) {
        if (!File.Exists(CameraPreviewPath)) {
            callback?.Invoke(false);
            yield break;
        }
        yield return LoadManager.LoadGUITexture($"file:///{CameraPreviewPath}", (tex) => {
            SetTexturePreview(tex as Texture2D);
            callback?.Invoke(tex as Texture2D != null);
        }, false);
    }

    /// <summary>
    /// A null texture is ignored, so the `noPrev` placeholder stays visible.
    /// </summary>
    private void SetTexturePreview(Texture2D tex) {
        if (tex != null) {
            prev.SetTextureToImage(tex, false);
            noPrev.SetActive(false);
        }
    }

    public void OnSelect(bool _select) {
        CamerasManager.handler.UpdateCamsForRender();
    }

    bool AllowEditCameras {
        get {
            return StoreManager.Tariff.Inited && StoreManager.Tariff.AllowUserCameras;
        }
    }

    /// <summary>
    /// Оба варианта вызывают этот метод - End edit и Select
    /// </summary>
    /// <param name="_name"></param>
    public void SubmitCamName(string _name) {
        // Sets both copies, so the name stays the same in the committed and the edited camera.
        myCam.name = actualCamera.name = _name;
    }

    public void ShowThisCam() {
        if (showCam != null) {
            showCam.isOn = true;
        }
    }

    /// <summary>
    /// When showing while not in 3D, `Busy` is raised and the switch to 3D runs first, then
    /// `ShowCam`. Clipping and ratio are applied right away, even before a deferred show finishes.
    /// Hiding clears the manager state only if this entry is the one shown.
    /// </summary>
    public void OnShowCam(bool _show) {
        if (_show) {
            if (!URGui.in3D) {
                UGlobalParameters.Busy = true;
                CommonHelper.RunCoroutine(URGui.handler.GoTo3D(),
                    () => {
                        UGlobalParameters.Busy = false;
                        ShowCam();
                    }
                );
            }
            else {
                ShowCam();
            }
            ProPanelGUI.handler.clipping.SetValue(actualCamera.clippingEnabled);
            CamerasManager.currentRatio = actualCamera.orientation;
        }
        else {
            if (ProPanelGUI.showedCam == this) {
                ProPanelGUI.showedCam = null;
                CamerasManager.currCamera = null;
                CamerasManager.inCamera = false;
            }
        }
    }

    private void ShowCam() {
        // `showedCam` is set only in the completion callback, so `Update` starts writing into the
        // clone only after the camera has been shown.
        CamerasManager.ShowCam(actualCamera, true, () => {
            ProPanelGUI.showedCam = this;
            CutPreparer.Prepare(1.4f, HiddenControlPanel.cutScene, false);
        });
    }

    public void DeleteCamera() {
        ConfirmBaloonGUI.handler.CreateConfirmationBaloon(LanguageManager.GetTranslateWord ("warning"), LanguageManager.GetTranslateWord ("confirm delete custom camera"), LanguageManager.GetTranslateWord ("217_yes"), LanguageManager.GetTranslateWord ("218_no"), null,
            () => {
                // After confirmation, removes the camera from its flat. If the view is currently
                // in this camera, the manager is reset before the entry is destroyed.
                CamerasManager.RemoveCam(camFlat, myCam);
                if (CamerasManager.inCamera) {
                    if (myCam.id == CamerasManager.currCamera.id) {
                        CamerasManager.Reset();
                    }
                }
                Destroy(gameObject);
            }, true, true);
    }

    public void UpdateCamName()
    {
        i_caption.text = myCam.name;
    }
}
