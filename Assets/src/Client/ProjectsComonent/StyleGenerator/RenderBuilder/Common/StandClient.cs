/*
 * Scene component that records its run type globally on Awake and registers itself as the static
 * instance that CurrentFloorToSvg renders through. Its static helpers read depth-of-field settings
 * from a semicolon-separated task string, and they add fallback lights to rooms that have no lamp
 * of their own. Each added light pairs a renderer rectangle light with a Unity spot light, and
 * only the Unity lights are returned.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class StandClient : MonoBehaviour
{
    /// <summary>
    /// Copied into UGlobalParameters.TypeOfRun on Awake.
    /// </summary>
    public TypeWork type = TypeWork.BuildForRender;
    public ScanRoomContainer src;
    private SupportedMaterialTypesManager supportedMaterialTypesManager;
    public const string AdditionalLightName = "AdditionalLight";
    public static float AdditionalLightSize { get; } = 0.03f;
    
    /// <summary>
    /// "a;usedof_2.8_3;b" yields aperture 2.8, focal distance 3 and true; the first part containing
    /// "usedof" is used, and without one both stay 1 and the result is false.
    /// </summary>
    public static bool GetDOFFromTaskString(string taskString, out float aperture, out float focalDistance)
    {
        aperture = 1;
        focalDistance = 1;
        if (!taskString.Contains("usedof")) { return false; }
        var taskParams = taskString.Split(';');
        var focalStr = "usedof";
        for (var i = 0; i < taskParams.Length; i++)
        {
            if (!taskParams[i].Contains(focalStr)) { continue; }
            aperture = CUtility.ToFloat(taskParams[i].Split('_')[1], 1);
            focalDistance = CUtility.ToFloat(taskParams[i].Split('_')[2], 1);
            return true;
        }
        return false;
    }
    /// <summary>
    /// Ignores the task string and always returns true with a fixed color.
    /// </summary>
    public static bool GetUpWallColorTaskString(string taskString, out string color)
    {
        color = "AColor(0.1, 0.1, 0.1, 1)";
        return true;
    }
    
    /// <summary>
    /// Set in Awake; when several instances exist, the last one to wake wins.
    /// </summary>
    private static StandClient handler = null;
    public static string TaskAction { get { return ""; } }

    public static string CurrentFloorToSvg(Floor floor, bool useCustomeBB, Bounds bb, bool showWallSizes = false,
        bool showFurnitures = true, bool showDimesionLines = true, float angle = 0, float padding = 0)
    {
        // Returns "" until an instance with a room container has woken.
        if (handler == null || handler.src == null)
        {
            return "";
        }

        return handler.src.FloorToSVG(floor, useCustomeBB, bb,
            false, false, showWallSizes, showFurnitures, showDimesionLines, angle, padding);
    }

    private void Awake()
    {
        UGlobalParameters.TypeOfRun = type;
        handler = this;
        supportedMaterialTypesManager = new SupportedMaterialTypesManager();
    }

    private void OnDestroy()
    {
        // Releases the manager created in Awake.
        supportedMaterialTypesManager.Dispose();
    }
    
    /// <summary>
    /// Empty body, so calls to it do nothing.
    /// </summary>
    public static void LogTimeMark(string mess, float time)
    {
    }

    public static List<Light> PlaceAdditionalLights(Flat flat)
    {
        var unity_lights = new List<Light>();
        var roomsWithLamp = new List<int>();
        // Collects the surfaced objects under the parent of the current floor's 2D root.
        var placedOrDeclaredLights = flat.currentFloor.root2DObject.transform.parent
            .GetComponentsInChildren<SurfacedObject>();
        if (placedOrDeclaredLights != null)
        {
            for (var i = 0; i < placedOrDeclaredLights.Length; ++i)
            {
                placedOrDeclaredLights[i].UpdateMyRoom();
                if(placedOrDeclaredLights[i] == null || placedOrDeclaredLights[i].myRoom == null) continue;
                // A room counts as lit if any of its objects is a light; each room id is recorded
                // once.
                if (!roomsWithLamp.Contains(placedOrDeclaredLights[i].myRoom.id) && placedOrDeclaredLights[i].IsLight)
                {
                    roomsWithLamp.Add(placedOrDeclaredLights[i].myRoom.id);
                }
            }
        }
        foreach (Floor floor in flat.floors)
        {
            if (floor == null || floor.rooms == null) continue;
            for (var i = 0; i < floor.rooms.Count; i++)
            {
                var room = floor.rooms[i];
                if (room == null) continue;
                // A room is skipped when it is already lit, has a closed or hidden ceiling, or
                // sets b_disableAutoLight.
                if (roomsWithLamp.Contains(room.id) || room.closeCeil || !room.showCeiling ||
                    room.GetOption("b_disableAutoLight", false))
                    continue;
                // One light is created for each point returned for the room.
                var points = UFWallsSolid.GetLinearPointsInRoom(room, 0.85f);
                for (var j = 0; j < points.Count; j++)
                {
                    var ledgo = new GameObject(StandClient.AdditionalLightName);
                    // The object is parented first so that the local position set next is relative
                    // to the floor.
                    floor.Place3DObjectUnderThis(ledgo, false);
                    Vector3 lightAngle = -Vector3.up;
                    ledgo.transform.localPosition = points[j];
                    ledgo.transform.forward = lightAngle;
                    VRLightRectangle vrLight = ledgo.AddComponent<VRLightRectangle>();
                    vrLight.u_size = vrLight.v_size = AdditionalLightSize;
                    vrLight.intensity = 500;
                    vrLight.noDecay = false;
                    vrLight.double_sided = false;
                    // Uses the world height after parenting; a light below the main camera is made
                    // invisible to the renderer.
                    vrLight.invisible = ledgo.transform.position.y < CCamera.main.transform.position.y;
                    // The paired Unity spot light is what the caller receives in the returned
                    // list.
                    var ulight = ledgo.AddComponent<Light>();
                    ulight.type = LightType.Spot;
                    ulight.intensity = 0.3f;
                    ulight.range = 3f;
                    ulight.spotAngle = 179f;
                    unity_lights.Add(ulight);
                }
            }
        }

        return unity_lights;
    }

}
