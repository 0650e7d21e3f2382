/*
 * Starts a showroom viewer. On start it fixes the number culture, notifies the hosting web page
 * and raises render quality. InitParams decodes a JSON string, checks its lotId and waits for the
 * catalog to fetch that lot. It then moves the built object up onto the ground and aims the camera
 * and orbit script at it.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Globalization;

[Serializable]
/// Структура, которая прислали из шоурума
public class ShowRoomInitData
{
    /// Айди Лота
    public int lotId;
    /// Путь к файлу с описанием Unity объекта для лота
    public string unityXML;
    public string lotFile = string.Empty;
}


public class ShowRoomInicializator : MonoBehaviour
{
    void Start()
    {
        // Fixes number formatting and parsing on this thread to en-US, so decimals use a dot.
        Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US", false);
        
        // Application.ExternalCall invokes the unityReady function in the page that hosts the
        // player.
        Application.ExternalCall("unityReady");
        // Raises the quality level by six steps, with expensive changes applied because the
        // argument is true.
        for (int i = 0; i < 6; i++)
            QualitySettings.IncreaseLevel(true);
        QualitySettings.antiAliasing = 8;
        MaterialGUI.handler.gameObject.SetActive(false);

    }

    /// <summary>
    /// Загрузка параметров
    /// </summary>
    /// <param name="data"></param>
    public void InitParams(string data)
    {
        // Парсинг
        StartCoroutine(InitParamsIE(JSON.JsonDecodeH(data)));
    }


    private IEnumerator InitParamsIE(Hashtable hData)
    {
        if (hData == null) {
            Debug.Log("data is null!");
            yield break;
        }

        // A missing or empty lotId ends the coroutine with only a log message.
        string lotId = CUtility.TryGetString(hData, "lotId", "");
        if (string.IsNullOrEmpty(lotId))
        {
            Debug.Log("lotId is null!");
            yield break;
        }

        UGlobalParameters.TypeOfRun = TypeWork.ShowRoomClient;

        List<string> lotIds = new List<string> { lotId };
        // Waits for the catalog request to finish; the callback is empty, so the outcome is
        // checked afterwards through GetLotById.
        yield return StartCoroutine(CatalogObjectStatic.GetLotsByIds(lotIds, (SearchLotsResult sres) =>
        {
        }, null, true, null));

        if (CatalogObjectStatic.GetLotById(lotId) == null)
        {
            Debug.LogError("Lot not found!");
            yield break;
        }

        GameObject lot1 = null;


        // Не сломался ли
        if (lot1 == null)
        {
            Debug.LogError("Can't build lot!");
            yield break;
        }

        Bounds b = FUtilities.GetBoundsOfHierarchy(lot1);
        Debug.Log(b.center + " " + b.size);
        Vector3 oldSize = b.size;
        // Lifts the object so the bottom of its bounds sits at y = 0: with a center y of 1 and a
        // height of 4, the bottom is at -1 and the shift is +1.
        lot1.transform.position += new Vector3(0, b.size.y / 2 - b.center.y, 0);
        CameraControl.MoveTillVisible(Camera.main, b);
        Camera.main.transform.position += new Vector3(0, oldSize.y * 2, 1f);
        MouseOrbit mo = FindObjectOfType(typeof(MouseOrbit)) as MouseOrbit;
        mo.target.position = b.center;         
        mo.enabled = true;
        this.enabled = false;

    }
}
