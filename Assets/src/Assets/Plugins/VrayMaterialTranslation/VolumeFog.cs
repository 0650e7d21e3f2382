/*
 * Holds fog volume settings as plain strings, with defaults stored as text rather than parsed
 * values.
 */
namespace VrayScene
{
    using UnityEngine;

    public class VolumeFog
    {
        public string name;
        /// <summary>
        /// Unlike the fields below, this has no default, so it stays null until assigned.
        /// </summary>
        public string color_tex;
        public string emission = "Color(0, 0, 0)";
        public string color = "Color(0.5, 0.5, 0.5)";
        public string color_mult = "0.1";
        public string ior = "1";
        public string bias = "0";
    }
}
