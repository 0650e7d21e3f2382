/*
 * Defines an empty MonoBehaviour component, so attaching it to a GameObject adds no behavior.
 */
using System.Xml.Serialization;
using UnityEngine;
using UnityEngine.UI;
using U = UnityEngine;


public class SVGExporter : MonoBehaviour {
}
