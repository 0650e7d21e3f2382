// A color of the V-Ray scene file (see VRayScene): components as the scene writes them, compared by value.
namespace VrayScene
{
    public class vColor
    {
        public string r = "0";
        public string g = "0";
        public string b = "0";

        public override bool Equals(object obj)
        {
            vColor c = obj as vColor;
            return c != null && r == c.r && g == c.g && b == c.b;
        }

        public override int GetHashCode()
        {
            // Hashes the formatted text, so equal colors share a hash; component strings compare
            // exactly, "1" differs from "1.0".
            return ToString().GetHashCode();
        }

        public override string ToString()
        {
            return string.Format("Color({0}, {1}, {2})", r, g, b);
        }
    }
}
