/*
 * Holds a scene camera's pose, lens, clipping, depth-of-field and placement settings, and converts
 * them to and from a MainScene.PCamera and a Hashtable. SetValues copies a chosen subset of fields
 * from another camera in place. Clone makes a separate copy by passing through GetPCamera and the
 * MainScene.PCamera constructor. EqualsTo compares the fields that describe the view. The record
 * keeps fov in integer form and keeps clip and depth-of-field values as strings, while the
 * Hashtable keeps all of these as numbers.
 */
using System;
using System.Collections;
using UnityEngine;

[Serializable]
public class FSCamera
{
    // Components
    public string name = "camera";
    public Vector3 position;
    public Vector3 euler;
    public Vector3 targetPosition;
    public float fov;
    public int id;
    public int floorId;
    public int orientation, typeOfCam;
    public int roomId;
    /// <summary>
    /// Stored as aspectRatio in the record and as "aspectratio" in the Hashtable.
    /// </summary>
    public Vector2 ratio = new Vector2(16, 9);
    public Vector2 onMapShift = Vector2.zero;
    public bool isForPano;
    public bool editing, cutWalls, isJump;
    public bool dofEnabled;
    public bool showOnPlan = true;
    /// <summary>
    /// These initial values hold only for a default-constructed camera, because both loading
    /// constructors overwrite them.
    /// </summary>
    public float dof_focusLength = 1.0F;
    public float dof_aperture = 5.0F;
    public bool changed, clippingEnabled;
    public float nearClip = 0.01F;
    public float farClip = 1000.0F;
    /// <summary>
    /// Neither writer stores this field or editing, SetValues does not copy them, and a Clone gets
    /// them at their defaults.
    /// </summary>
    public FSCameraHandler myHandler;
    public string camAlias = "";

    //Constructors
    public FSCamera() { }

    public FSCamera(MainScene.PCamera pCam)
    {
        name = pCam.name;
        position = FUtilities.CreateV3(pCam.position);
        euler = FUtilities.CreateV3(pCam.euler);

        // The record holds fov in integer form, which IntToFloat converts here and GetPCamera
        // reverses with FloatToInt.
        fov = CUtility.IntToFloat(pCam.fov);
        dofEnabled = pCam.dof_enabled;
        // FloatTryParse must assign each out argument, so the field's initial value is replaced
        // even when the string does not parse.
        FUtilities.FloatTryParse(pCam.dof_focusLength, out dof_focusLength);
        FUtilities.FloatTryParse(pCam.dof_aperture, out dof_aperture);
        clippingEnabled = pCam.clippingEnabled;
        FUtilities.FloatTryParse(pCam.nearClip, out nearClip);
        FUtilities.FloatTryParse(pCam.farClip, out farClip);

        ratio = FUtilities.CreateV2(pCam.aspectRatio);
        onMapShift = FUtilities.CreateV2(pCam.onMapShift);
        // The record's ratio field carries the orientation int, not the aspect ratio.
        orientation = pCam.ratio;
        id = pCam.id;
        floorId = pCam.floorId;
        roomId = pCam.roomId;
        typeOfCam = pCam.type_of_cam;
        targetPosition = FUtilities.CreateV3(pCam.target_position);
        isForPano = pCam.isForPano;
        isJump = pCam.isJump;
        changed = pCam.changed;
        showOnPlan = pCam.showOnPlan;
        cutWalls = pCam.cutWalls;
        camAlias = pCam.camAlias;
    }

    public MainScene.PCamera GetPCamera()
    {
        MainScene.PCamera pCam = new MainScene.PCamera();
        pCam.name = name;
        pCam.position = FUtilities.CreatePVector3(position);
        pCam.euler = FUtilities.CreatePVector3(euler);

        pCam.fov = CUtility.FloatToInt(fov);
        pCam.clippingEnabled = clippingEnabled;
        // ToString formats with the current culture, and the MainScene.PCamera constructor parses
        // the text back with FloatTryParse.
        pCam.nearClip = nearClip.ToString();
        pCam.farClip = farClip.ToString();
        pCam.ratio = orientation;
        pCam.aspectRatio = FUtilities.CreatePVector2(ratio);
        pCam.onMapShift = FUtilities.CreatePVector2(onMapShift);
        pCam.isForPano = isForPano;
        pCam.id = id;
        pCam.floorId = floorId;
        pCam.roomId = roomId;
        pCam.type_of_cam = typeOfCam;
        pCam.target_position = FUtilities.CreatePVector3(targetPosition);
        pCam.dof_enabled = dofEnabled;
        pCam.dof_focusLength = dof_focusLength.ToString();
        pCam.dof_aperture = dof_aperture.ToString();
        pCam.changed = changed;
        pCam.showOnPlan = showOnPlan;
        pCam.isJump = isJump;
        pCam.cutWalls = cutWalls;
        pCam.camAlias = camAlias;

        return pCam;
    }

    public FSCamera(Hashtable hCam)
    {
        name = CUtility.TryGetString(hCam, "name", "");
        position = FUtilities.CreateV3(CUtility.TryGetHash(hCam, "position"));
        euler = FUtilities.CreateV3(CUtility.TryGetHash(hCam, "euler"));
        ratio = FUtilities.CreateV2(CUtility.TryGetHash(hCam, "aspectratio"));
        onMapShift = FUtilities.CreateV2(CUtility.TryGetHash(hCam, "onMapShift"));
        // Missing keys fall back to fov 60 and to depth-of-field values of 0, not the 1 and 5 the
        // field initializers use. Near clip falls back to 0.01 and far clip to
        // CamerasManager.defaultFarClip.
        fov = CUtility.TryGetFloat(hCam, "fov", 60f);
        dofEnabled = CUtility.TryGetBool(hCam, "dof_enabled", false);
        dof_focusLength = CUtility.TryGetFloat(hCam, "dof_focusLength", 0f);
        dof_aperture = CUtility.TryGetFloat(hCam, "dof_aperture", 0f);

        id = CUtility.TryGetInt(hCam, "id", 0);
        clippingEnabled = CUtility.TryGetBool(hCam, "clippingEnabled", false);
        cutWalls = CUtility.TryGetBool(hCam, "cutWalls", false);
        nearClip = CUtility.TryGetFloat(hCam, "nearClip", 0.01f);
        farClip = CUtility.TryGetFloat(hCam, "farClip", CamerasManager.defaultFarClip);
        // Read from the "orientation" key that GetHCamera writes.
        orientation = CUtility.TryGetInt(hCam, "orientation", 0);
        floorId = CUtility.TryGetInt(hCam, "floorId", 0);
        roomId = CUtility.TryGetInt(hCam, "roomId", 0);
        typeOfCam = CUtility.TryGetInt(hCam, "type_of_cam", 0);
        targetPosition = FUtilities.CreateV3(CUtility.TryGetHash(hCam, "target_position"));
        isForPano = CUtility.TryGetBool(hCam, "isForPano", false);
        isJump = CUtility.TryGetBool(hCam, "isJump", false);
        changed = CUtility.TryGetBool(hCam, "changed", false);
        // showOnPlan defaults to true when the key is missing, and the other flags default to
        // false.
        showOnPlan = CUtility.TryGetBool(hCam, "showOnPlan", true);
        camAlias = CUtility.TryGetString(hCam, "camAlias", "");
    }

    public Hashtable GetHCamera()
    {
        Hashtable hCam = new Hashtable();
        hCam.Add("name", name);
        hCam.Add("position", FUtilities.CreateHVector3(position));
        hCam.Add("onMapShift", FUtilities.CreateHVector2(onMapShift));
        hCam.Add("euler", FUtilities.CreateHVector3(euler));
        hCam.Add("aspectratio", FUtilities.CreateHVector2(ratio));
        hCam.Add("fov", fov);
        hCam.Add("isForPano", isForPano);
        hCam.Add("id", id);
        hCam.Add("floorId", floorId);
        hCam.Add("roomId", roomId);
        hCam.Add("type_of_cam", typeOfCam);
        hCam.Add("target_position", FUtilities.CreateHVector3(targetPosition));

        hCam.Add("dof_enabled", dofEnabled);
        hCam.Add("cutWalls", cutWalls);

        hCam.Add("dof_focusLength", dof_focusLength);
        hCam.Add("dof_aperture", dof_aperture);
        hCam.Add("changed", changed);
        hCam.Add("showOnPlan", showOnPlan);
        hCam.Add("isJump", isJump);

        hCam.Add("clippingEnabled", clippingEnabled);
        hCam.Add("nearClip", nearClip);
        hCam.Add("farClip", farClip);
        hCam.Add("orientation", orientation);
        hCam.Add("camAlias", camAlias);

        return hCam;
    }

    /// <summary>
    /// Copies name, pose, target, fov, clipping, depth of field, cutWalls, orientation, ratio,
    /// onMapShift and alias. id, floorId, roomId, typeOfCam, isForPano, isJump, changed and
    /// showOnPlan keep this camera's values.
    /// </summary>
    public void SetValues(FSCamera _c)
    {
        name = _c.name;
        position = _c.position;
        targetPosition = _c.targetPosition;
        euler = _c.euler;
        fov = _c.fov;
        dofEnabled = _c.dofEnabled;
        dof_focusLength = _c.dof_focusLength;
        dof_aperture = _c.dof_aperture;
        clippingEnabled = _c.clippingEnabled;
        nearClip = _c.nearClip;
        farClip = _c.farClip;
        cutWalls = _c.cutWalls;
        orientation = _c.orientation;
        ratio = _c.ratio;
        onMapShift = _c.onMapShift;
        onMapShift = _c.onMapShift;
        camAlias = _c.camAlias;
    }

    /// <summary>
    /// The round trip passes fov, clip and depth-of-field values through the integer and string
    /// conversions, so the copy holds the converted values.
    /// </summary>
    public FSCamera Clone()
    {
        return new FSCamera(GetPCamera());
    }

    /// <summary>
    /// Clip distances are compared only when clipping is enabled on both cameras, and
    /// depth-of-field values only when depth of field is enabled on both. fov, orientation, ratio
    /// and cutWalls are also compared, while ids, targetPosition and flags such as showOnPlan are
    /// ignored.
    /// </summary>
    public bool EqualsTo(FSCamera _c)
    {
        if (_c == null) return false;

        if (!name.Equals(_c.name)) return false;
        if (!position.EqualsAp(_c.position)) return false;
        if (!euler.EqualsAp(_c.euler)) return false;
        if (clippingEnabled != _c.clippingEnabled) return false;
        if (clippingEnabled)
        {
            if (nearClip != _c.nearClip || farClip != _c.farClip) return false;
        }
        if (dofEnabled != _c.dofEnabled) return false;
        if (dofEnabled)
        {
            if (dof_aperture != _c.dof_aperture || dof_focusLength != _c.dof_focusLength) return false;
        }

        return
           name.Equals(_c.name) &&
           position.EqualsAp(_c.position) &&
           euler.EqualsAp(_c.euler) &&
           fov == _c.fov &&
           orientation == _c.orientation &&
           ratio.EqualsAp(_c.ratio) &&
           cutWalls == _c.cutWalls;
    }
}
