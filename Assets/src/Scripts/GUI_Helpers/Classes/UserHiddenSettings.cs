/*
 * Plain holder for render and plan options. The numeric values are kept as strings with preset
 * defaults, and nothing here reads or saves them.
 */
using UnityEngine;

public class UserHiddenSettings {
    public bool renderToPNG;
    public bool disableLoadFurniture;
    public string strYAngleCamConstant = "45";
    public string strXAngleCamConstant = "45";
    public string renderWidth = "2000";
    public string renderHeight = "2000";
    public string planWidth = "2560";
    public string planHeight = "1920";
    public string planPadding = "50";
    public string planCamRotation = "0";
}
