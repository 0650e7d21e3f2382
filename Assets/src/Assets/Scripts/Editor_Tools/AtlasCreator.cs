/*
 * Lays out textures as quads attached to the camera, where the user can drag them, reorder them by
 * depth and resize them, then packs them into one square RGBA32 atlas. Start builds one quad with
 * an AtlasElement for each texture. Update and StartDragElement pick a quad on the "floor" layer
 * and drag it, and the OnGUI buttons change the selected quad's depth or size. Depth is the draw
 * order: SortElements orders the list from farthest to nearest, so PackAtlas writes near quads
 * last, over far ones. OnPostRender outlines the atlas area and the selection.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class AtlasCreator : MonoBehaviour {
    public List<Texture2D> textures;
    /// <summary>
    /// Sorted by camera-space z, farthest first, after each reorder and before packing;
    /// MoveSelected relies on list neighbours being adjacent in depth.
    /// </summary>
    List<AtlasElement> elements;
    public Texture2D outPutAtlas;
    public int atlasSize = 1024;
    /// <summary>
    /// Depth gap between consecutive elements; MoveSelected swaps two elements by moving each of
    /// them this far.
    /// </summary>
    private static float stepDrawPriority = 0.1f;
    Material commonGLMaterial;
    /// <summary>
    /// Quad last hit when a drag started; it stays selected after release and is what the
    /// right-side buttons act on.
    /// </summary>
    Transform selectedTransform;

    void Start()
    {
        commonGLMaterial = GLDrawer.GLLineMaterial;

        elements = new List<AtlasElement>();

        for (int i = 0; i < textures.Count; i++)
        {
            // The index becomes the draw priority, so later textures sit nearer the camera and
            // cover earlier ones.
            AddElement(textures[i], i);
        }
    }

    void AddElement(Texture2D texture, float priorKof)
    {
        GameObject plane = GameObject.CreatePrimitive(PrimitiveType.Quad);
        plane.name = "element_" + texture.name;

        // StartDragElement raycasts only against this layer when picking.
        plane.layer = LayerMask.NameToLayer("floor");
        // Reading material gives this quad its own material instance, so the sharedMaterial set
        // next belongs to this quad alone and each quad shows its own texture.
        plane.GetComponent<Renderer>().material.shader = Shader.Find("Custom/ColoredUnlitTexture");
        plane.GetComponent<Renderer>().sharedMaterial.mainTexture = texture;
        plane.transform.parent = GetComponent<Camera>().transform;

        // Depth is 5 minus index times 0.1: index 0 sits at z 5 and index 3 at z 4.7.
        plane.transform.localPosition = Vector3.forward * (5 - priorKof * stepDrawPriority);
        plane.transform.localRotation = Quaternion.identity;
        // One local unit equals atlasSize pixels: a 256x512 texture in a 1024 atlas gets scale
        // 0.25 x 0.5.
        plane.transform.localScale = new Vector3(texture.width / (float)atlasSize, texture.height / (float)atlasSize, 1.0f);

        elements.Add(AtlasElement.Create(plane, texture, atlasSize));
    }

    void Update()
    {
        if (InputVCR.handler.GetMouseButtonDown(0))
        {
            StartCoroutine(StartDragElement());
        }
    }

    IEnumerator StartDragElement()
    {
        Camera thisCam = GetComponent<Camera>();
        Transform dragedObject;
        Vector3 delta = Vector3.zero;

        RaycastHit hit;
        int layerMask = 1 << LayerMask.NameToLayer("floor");

        if (Physics.Raycast(thisCam.ScreenPointToRay(InputVCR.handler.mousePosition), out hit, 1000, layerMask))
        {
            dragedObject = hit.collider.transform;
            selectedTransform = dragedObject;
            // Offset from the cursor's world point to the quad, so the quad keeps its grab point
            // instead of jumping to the cursor.
            delta = dragedObject.position - thisCam.ScreenToWorldPoint(InputVCR.handler.mousePosition);
        }
        else yield break;

        // Runs once per frame until the button is released; the quad keeps its depth while the
        // camera does not move.
        while (InputVCR.handler.GetMouseButton(0))
        {
            dragedObject.position = thisCam.ScreenToWorldPoint(InputVCR.handler.mousePosition) + delta;
            yield return null;
        }
    }

    void OnGUI()
    {
        if (GUILayout.Button("Pack"))
            StartCoroutine(PackAtlas());

        if (outPutAtlas != null)
            GUI.DrawTexture(new Rect(0, 30, 150, 150), outPutAtlas);

        // The editing buttons receive whether a selection exists, since each of them dereferences
        // selectedTransform.
        using (new GUIHelpers.SetEnabled(selectedTransform != null))
        {
            float hDOffset = 0;
            GUI.BeginGroup(new Rect(Screen.width - 160, 0, 150, 200));

            if (GUI.Button(new Rect(0, hDOffset, 100, 20), "ToDefault"))
            {
                ToDefault();
            }
            hDOffset += 30;
            if (GUI.Button(new Rect(0, hDOffset, 100, 20), "Up"))
            {
                MoveSelectedUp();
            }
            hDOffset += 22;
            if (GUI.Button(new Rect(0, hDOffset, 100, 20), "Down"))
            {
                MoveSelectedDown();
            }
            hDOffset += 30;
            if (GUI.Button(new Rect(0, hDOffset, 100, 20), "StretchWidth"))
            {
                StretchWidth();
            }
            GUI.EndGroup();
        }
    }

    void MoveSelectedUp()
    {
        MoveSelected(1);
    }
    void MoveSelectedDown()
    {
        MoveSelected(-1);
    }

    /// <summary>
    /// A positive sign moves the selection one step nearer the camera and a negative sign one step
    /// farther, by swapping depths with the list neighbour. Because the list is sorted farthest
    /// first, the last element is already nearest and index 0 already farthest, so those cases
    /// return. Example: selected at z 4.9 and next at 4.8; Up moves it to 4.8 and the neighbour to
    /// 4.9, then the list is resorted.
    /// </summary>
    void MoveSelected(float sign)
    {
        AtlasElement ethis = selectedTransform.GetComponent<AtlasElement>();
        int ind = elements.IndexOf(ethis);
        if (ind == elements.Count - 1 && sign > 0) return;
        if (ind == 0 && sign < 0) return;

        selectedTransform.transform.Translate(Vector3.forward * (-stepDrawPriority * sign), Space.Self);
        elements[ind + (int)sign].transform.Translate(Vector3.forward * (stepDrawPriority * sign), Space.Self);
        SortElements();
    }

    void StretchWidth()
    {
        // An x of 0 centres the quad and an x scale of 1 spans the full atlas width, while its y
        // and depth are kept.
        selectedTransform.localPosition = new Vector3(0, selectedTransform.localPosition.y, selectedTransform.localPosition.z);
        selectedTransform.localScale = new Vector3(1, selectedTransform.localScale.y, selectedTransform.localScale.z);
    }

    void ToDefault()
    {
        AtlasElement el = selectedTransform.GetComponent<AtlasElement>();
        el.ToDefault(atlasSize);
    }

    IEnumerator PackAtlas()
    {
        // Sorting first makes the loop paint from farthest to nearest, so nearer elements
        // overwrite overlapping pixels.
        SortElements();
        yield return null;

        outPutAtlas = new Texture2D(atlasSize, atlasSize, TextureFormat.RGBA32, true);
        foreach (AtlasElement el in elements)
        {
            el.PutPixelsToAtlas(outPutAtlas);
            // Copying one element per frame spreads the pixel work over several frames.
            yield return null;
        }
        // SetPixels changes only the CPU copy; Apply uploads it once, after every element is
        // written.
        outPutAtlas.Apply();
    }

    void SortElements()
    {
        // Descending localPosition.z, so the farthest element gets index 0.
        elements.Sort((AtlasElement a, AtlasElement b) => { return b.transform.localPosition.z.CompareTo(a.transform.localPosition.z); });
    }
    
    void OnPostRender()
    {
        GL.PushMatrix();
        commonGLMaterial.SetPass(0);
        GL.Begin(GL.LINES);

        GL.Color(Color.green);

        // Green frame covers local x and y from -0.5 to 0.5 in front of the camera, the range that
        // AtlasElement.Recalc maps onto atlas pixels.
        GL.Vertex(transform.TransformPoint(new Vector3(-1, 1, 1) * 0.5f));
        GL.Vertex(transform.TransformPoint(new Vector3(1, 1, 1) * 0.5f));
        GL.Vertex(transform.TransformPoint(new Vector3(1, 1, 1) * 0.5f));
        GL.Vertex(transform.TransformPoint(new Vector3(1, -1, 1) * 0.5f));
        GL.Vertex(transform.TransformPoint(new Vector3(1, -1, 1) * 0.5f));
        GL.Vertex(transform.TransformPoint(new Vector3(-1, -1, 1) * 0.5f));
        GL.Vertex(transform.TransformPoint(new Vector3(-1, -1, 1) * 0.5f));
        GL.Vertex(transform.TransformPoint(new Vector3(-1, 1, 1) * 0.5f));
        if (selectedTransform != null)
        {
            GL.Color(Color.red);
            float kof = 0.5f;
            // Red frame around the selected quad's own ±0.5 extent, offset 1.5 local units toward
            // the camera.
            GL.Vertex(selectedTransform.TransformPoint(new Vector3(-1, 1, -3) * kof));
            GL.Vertex(selectedTransform.TransformPoint(new Vector3(1, 1, -3) * kof));
            GL.Vertex(selectedTransform.TransformPoint(new Vector3(1, 1, -3) * kof));
            GL.Vertex(selectedTransform.TransformPoint(new Vector3(1, -1, -3) * kof));
            GL.Vertex(selectedTransform.TransformPoint(new Vector3(1, -1, -3) * kof));
            GL.Vertex(selectedTransform.TransformPoint(new Vector3(-1, -1, -3) * kof));
            GL.Vertex(selectedTransform.TransformPoint(new Vector3(-1, -1, -3) * kof));
            GL.Vertex(selectedTransform.TransformPoint(new Vector3(-1, 1, -3) * kof));
        }

        GL.End();
        GL.PopMatrix();
    }
}
