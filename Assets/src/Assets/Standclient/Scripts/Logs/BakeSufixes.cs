/*
 * Supplies fixed object-name suffixes, plus a lightmap-scale suffix built from a number:
 * ScaleInLightmap(4) gives "_scinlm_4".
 */
using System;
using UnityEngine;
using Object = System.Object;

public static class BakeSufixes
{
    public static string DontCastShadow { get { return "_dncastsh"; } }    
    public static string DontReceiveShadow { get { return "_dnreceivesh"; } }
    public static string ScaleInLightmap(float val = 2) { return string.Format("_scinlm_{0}", val); } // размер в пикселях на метр ЛМ
}
