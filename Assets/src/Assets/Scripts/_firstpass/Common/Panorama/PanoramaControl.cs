/*
 * Manages an environment backdrop: a child GameObject drawn as a cylinder strip, a sphere or a
 * hemisphere, using an unlit material. UpdateFromFS copies the stored settings, applies saved
 * colors if any, then runs Build3D. Build3D calls UpdateGo to create or reshape the mesh,
 * registers the renderer for material setup and, for old data, applies the shared panorama image.
 * SerializeToFS writes the settings back, and DestroyThis removes the backdrop from its floor's
 * flat.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PanoramaControl : SurfacedObject
{
    #region Variables
    /// <summary>
    /// angle (degrees of arc), height, radius and rotation (degrees about Y) shape the mesh in
    /// UpdateGo.
    /// </summary>
    public float angle = 180;
    public float height = 50;
    public float scale = 100;

    /// <summary>
    /// h_off, h_scale, v_off, v_scale and scale are only stored, reset and serialized in this
    /// class.
    /// </summary>
    public float h_off;
    public float h_scale;

    public float v_off;
    public float v_scale;

    public float radius = 100;
    public float rotation = 0f;

    public bool hidden;
    public bool isOld;
    public bool fromCatalog;

    public string url;
    public string caption;

    public EnvironmentType type;
    public Vector3 shiftPosition;

    /// <summary>
    /// Starts as common, so the first sphere or hemisphere build always copies its template mesh.
    /// </summary>
    private EnvironmentType previousBuildType = EnvironmentType.common;

    #endregion
    public override void ApplyVariables()
    {
        base.ApplyVariables();

        // Acts only when the instance's active state equals HiddenByGroup, meaning what is shown
        // disagrees with the hidden flag. The collider and the instance are then switched to
        // match.
        if(instanceGO != null && instanceGO.activeSelf == HiddenByGroup)
        {            
            Collider collider = GetComponent<Collider>();
            if(collider != null)
            {
                collider.enabled = !HiddenByGroup;
            }
            
            ActivateInstanceGO(!HiddenByGroup);
            if (URGui.in3D && instanceGO == null && !HiddenByGroup)
            {
                StartCoroutine(Build3D());                
            }

            return;
        }
    }


    public IEnumerator ApplyCommonOldPanoramaImage()
    {
        // Without a shared panorama file there is nothing to apply; a failed load leaves tex null
        // and also ends the coroutine.
        if (string.IsNullOrEmpty(EnvLoader.panoramaFile))
        {
            yield break;
        }

        Texture tex = null;

        yield return LoadManager.LoadTexture(EnvLoader.panoramaFile, (t) =>
        {
            tex = t;
            LoadManager.MarkTextureAsGUITexture(tex);
            tex.wrapMode = TextureWrapMode.Clamp;
        });

        if(tex == null)
        {
            yield break;
        }

        // Needs instanceGO to exist, so this must run after UpdateGo, as Build3D does.
        MeshRenderer sr = instanceGO.GetComponent<MeshRenderer>();
        if(sr != null)
        {
            MaterialBrokerStatic.SharedMaterialContainer(sr).mainTexture = tex;
            MaterialBrokerStatic.ApplyMaterialContainerChanges(sr);
        }
    }

    public void Build3DTest()
    {
        CommonHelper.RunCoroutine(Build3D());
    }

    public IEnumerator Build3D()
    {
        UpdateGo();

        if (instanceGO == null)
        {
            yield break;
        }

        instanceGO.transform.SetParent(transform);
        CUtility.TryAddComponent<ShowHintClickMe>(instanceGO).forGO = instanceGO;
        var ms = CUtility.TryAddComponent<MaterialSetter>(instanceGO);

        MeshRenderer renderer = instanceGO.GetComponent<MeshRenderer>();
        if(renderer != null)
        {
            // The texture starts empty; for old data, ApplyCommonOldPanoramaImage sets one further
            // down.
            MaterialBrokerStatic.SharedMaterialContainer(renderer).mainTexture = null;

            ms.confs = new List<MeshMatConfig>() { new MeshMatConfig() { mr = renderer, id = "environment", caption = LanguageManager.GetTranslateWord("environmetn material"), replaceOnlyTexture = true } };            
        }
        yield return SetupMatsTo(instanceGO, false);

        if (isOld)
        {
            yield return ApplyCommonOldPanoramaImage();
        }

        // The instance is marked set up and shown only after materials and any old image are
        // applied.
        setsSetuped = true;
        ActivateInstanceGO(!HiddenByGroup);
        
    }

    public void UpdateGo()
    {
        if (instanceGO == null)
        {
            // The instance gets its own copy of the handler's panorama material container and
            // casts no shadows. Outside render builds, the material name gets "_panoback"
            // appended.
            instanceGO = new GameObject("VrayEnv_Panorama_unlit");
            var _m = new MaterialContainer(EnvLoader.handler.panomatcontainer);
            if (UGlobalParameters.TypeOfRun != TypeWork.BuildForRender)
            {
                _m.name = _m.name + "_panoback";
            }

            MeshRenderer mr = instanceGO.AddComponent<MeshRenderer>();
            MaterialBrokerStatic.SetSharedMaterialContainer(mr, _m);
            mr.receiveShadows = false;
            mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        }

        instanceGO.transform.localPosition = Vector3.zero;
        var _filter = CUtility.TryAddComponent<MeshFilter>(instanceGO);
        switch (type)
        {
            // The strip bakes radius, height and rotation into a new mesh on every call, so its
            // transform keeps unit scale and zero rotation.
            case EnvironmentType.panorama:
                instanceGO.transform.localScale = Vector3.one;
                instanceGO.transform.eulerAngles = Vector3.zero;
                _filter.sharedMesh = CreatePanoMesh(angle, rotation, height, radius);
                break;
            case EnvironmentType.sphere:
                // Sphere and hemisphere reuse a template mesh, scaled by radius (the hemisphere by
                // half of it) and turned about Y. The template is copied only when the type
                // differs from the last build, and "(Clone)" is removed from the copy's name.
                instanceGO.transform.localScale = Vector3.one * radius;
                instanceGO.transform.eulerAngles = new Vector3(0, rotation, 0);

                if (previousBuildType != type)
                {
                    _filter.sharedMesh = Instantiate(EnvLoader.handler.sphere.GetComponent<MeshFilter>().sharedMesh);
                    _filter.sharedMesh.name = _filter.sharedMesh.name.Replace("(Clone)", "");
                }

                break;
            case EnvironmentType.hemisphere:
                instanceGO.transform.localScale = Vector3.one * radius * 0.5f;
                instanceGO.transform.eulerAngles = new Vector3(0, rotation, 0);

                if (previousBuildType != type)
                {
                    _filter.sharedMesh = Instantiate(EnvLoader.handler.hemisphere.GetComponent<MeshFilter>().sharedMesh);
                    _filter.sharedMesh.name = _filter.sharedMesh.name.Replace("(Clone)", "");
                }

                break;
        }

        previousBuildType = type;

        EnvLoader.UpdatePosition(instanceGO, myFloor);

        // Added on top of the position EnvLoader.UpdatePosition sets for the floor.
        instanceGO.transform.localPosition += shiftPosition;        
    }

    public override void Update3DPosition(Vector3 offset)
    {
        if (instanceGO == null)
        {
            return;
        }

        EnvLoader.UpdatePosition(instanceGO, myFloor);
    }

    /// <summary>
    /// Builds an open vertical strip on a circle of the given radius, centred on the Y axis and
    /// reaching from -height/2 to +height/2. Columns run one degree apart, from rotation + angle/2
    /// down to rotation - angle/2. Each column has a bottom and a top vertex at (r·sin a, y, -r·cos
    /// a), with a normal pointing back toward the axis. Angle 180 with rotation 0 spans +90° to
    /// -90°, about 181 columns.
    /// </summary>
    public static Mesh CreatePanoMesh(float _angle, float _currentRot, float _height, float radius)
    {
        _angle *= Mathf.Deg2Rad;
        _currentRot *= Mathf.Deg2Rad;

        float _step = Mathf.Deg2Rad; // степень на шаг

        float _startA = _currentRot + _angle * 0.5f;


        List<Vector3> _vers = new List<Vector3>();
        List<Vector3> _norms = new List<Vector3>();
        List<Vector2> _uvs = new List<Vector2>();

        while (_startA >= _currentRot - _angle * 0.5f)
        {
            _vers.Add(new Vector3(radius * Mathf.Sin(_startA), -_height * 0.5f, -radius * Mathf.Cos(_startA)));
            _norms.Add(-new Vector3(radius * Mathf.Sin(_startA), 0f, -radius * Mathf.Cos(_startA)));

            _vers.Add(new Vector3(radius * Mathf.Sin(_startA), _height * 0.5f, -radius * Mathf.Cos(_startA)));
            _norms.Add(-new Vector3(radius * Mathf.Sin(_startA), 0f, -radius * Mathf.Cos(_startA)));

            _startA -= _step;
        }

        int _segments = _vers.Count / 2;

        for (int i = 0; i < _segments; i++)
        {
            // u runs from 0 at the first column to 1 at the last, and v from 0 at the bottom to 1
            // at the top, so the image stretches once across the arc.
            _uvs.Add(new Vector2(i / (_segments - 1f), 0));
            _uvs.Add(new Vector2(i / (_segments - 1f), 1));
        }


        List<int> _tris = new List<int>();
        // Two triangles per neighbouring column pair: bottom i, top i, top i+1, and bottom i, top
        // i+1, bottom i+1.
        for (int i = 0; i < _segments - 1; i++)
        {
            _tris.Add(i * 2);
            _tris.Add(i * 2 + 1);
            _tris.Add((i + 1) * 2 + 1);

            _tris.Add(i * 2);
            _tris.Add((i + 1) * 2 + 1);
            _tris.Add((i + 1) * 2);
        }

        return new Mesh()
        {
            vertices = _vers.ToArray(),
            normals = _norms.ToArray(),
            uv = _uvs.ToArray(),
            triangles = _tris.ToArray()
        };
    }

    /// <summary>
    /// Dragging does nothing for this object, and IsOutOfLimit always reports false.
    /// </summary>
    public override void StartDrag()
    {
    }

    public override void SimpleDrag(Vector3 pos)
    {
    }

    public override bool IsOutOfLimit
    {
        get
        {
            return false;
        }
    }

    public void DestroyThisMan()
    {
        DestroyThis();
    }

    /// <summary>
    /// Restores the default settings; for a catalog item, the current type is kept.
    /// </summary>
    public void ToDefaultThisMan(bool _fromCatalog = false)
    {
        angle = 180;
        height = 50;

        h_off = 0;
        h_scale = 0;

        v_off = 0;
        v_scale = 0;

        scale = 100;
        rotation = 0;
        radius = 100;

        if (!_fromCatalog)
        {
            type = EnvironmentType.panorama;
        }

        shiftPosition = Vector3.zero;
    }

    /// <summary>
    /// Also clears the selection if it points here and removes this panorama from the floor's flat.
    /// </summary>
    public override void DestroyThis()
    {
        base.DestroyThis();
        if (instanceGO != null)
        {
            Destroy(instanceGO);
        }

        if (MultiselectManager.Selected == this)
        {
            MultiselectManager.Unselect();
        }

        myFloor.myFlat.RemovePanorama(this);
    }

    public override string Serialize()
    {
        return JSON.JsonEncodeH(SerializeToFS().GetHEnvironment(), true);
    }

    public FSEnvironment SerializeToFS()
    {
        return new FSEnvironment()
        {
            id = id,
            options = GetOptions(),
            angle = angle,
            height = height,
            hidden = hidden,
            h_off = h_off,
            h_scale = h_scale,
            radius = radius,
            rotation = rotation,
            scale = scale,
            type = (int)type,
            url = url,
            v_off = v_off,
            v_scale = v_scale,
            colors = GetColors(),
            position = shiftPosition,
            caption = caption,
            isold = isOld
        };
    }

    public override void Deserialize(string data, Action onDone, List<string> ids = null)
    {
        // The id list is created when missing and passed by reference into FSEnvironment.
        if(ids == null)
        {
            ids = new List<string>();
        }
        
        FSEnvironment fsf = new FSEnvironment(JSON.JsonDecodeH(data), ref ids);

        UpdateFromFS(fsf, onDone);
    }

    public void UpdateFromFS(FSEnvironment fsf, Action onDone)
    {
        SetupOptions(fsf.options);

        angle = fsf.angle;
        height = fsf.height;
        hidden = fsf.hidden;
        isOld = fsf.isold;
        h_off = fsf.h_off;
        h_scale = fsf.h_scale;
        radius = fsf.radius;
        rotation = fsf.rotation;
        scale = fsf.scale;
        type = (EnvironmentType)fsf.type;
        url = fsf.url;
        v_off = fsf.v_off;
        v_scale = fsf.v_scale;
        caption = fsf.caption;

        // Stored altitude is folded into the vertical part of the shift.
        shiftPosition = fsf.position + Vector3.up * fsf.altitude;


        // With saved colors, Build3D waits for SetupColors to finish. On either path, onDone runs
        // before CallOnObjectChange, and only after Build3D completes.
        if (fsf.colors != null && fsf.colors.Count > 0)
        {
            CommonHelper.RunCoroutine(SetupColors(fsf.colors, true), () =>
             {
                 setsSetuped = true;
                 CommonHelper.RunCoroutine(Build3D(), () =>
                 {
                     onDone?.Invoke();
                     CallOnObjectChange();
                     return;
                 });
            });
        }
        else
        {
            CommonHelper.RunCoroutine(Build3D(), () =>
            {
                onDone?.Invoke();
                CallOnObjectChange();
                return;
            });
        }        
    }

    public override void Select()
    {
        base.Select();
    }
}
