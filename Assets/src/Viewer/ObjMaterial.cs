// A material written to the .mtl file of an OBJ export: its name and the file of its texture.
public class ObjMaterial
{
    /// <summary>
    /// The material's name as written in the .mtl file.
    /// </summary>
    public string name;
    public string textureName;
}
