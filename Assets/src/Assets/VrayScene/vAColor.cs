// A color with alpha of the V-Ray scene file (see VRayScene): components as the scene writes them, compared by value.
namespace VrayScene
{
    public class vAColor
    {
        public string r = "0";
        public string g = "0";
        public string b = "0";
        public string a = "0";

        public override bool Equals(object obj)
        {
            vAColor c = obj as vAColor;
            return c != null && r == c.r && g == c.g && b == c.b && a == c.a;
        }

        public override int GetHashCode()
        {
            // Hashes the formatted text, so colors that Equals treats as equal share a hash; "1"
            // and "1.0" stay different.
            return ToString().GetHashCode();
        }

        public override string ToString()
        {
            return string.Format("AColor({0}, {1}, {2}, {3})", r, g, b, a);
        }
    }
}
