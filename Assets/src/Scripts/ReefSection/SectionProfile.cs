/*
 * Plain serializable record of four mesh references, null by default, and an empty caption.
 */
using System;
using UnityEngine;
using System.IO.Compression;
using Newtonsoft.Json;

[System.Serializable]
public class SectionProfile
{
    public Mesh open = null;
    public Mesh openbase = null;
    public Mesh close = null;
    public Mesh outbase = null;
    public string caption = "";
}
