using System.Collections.Generic;

// Scenes downloaded together in one asset bundle, with their sizes in bytes
public class ScenesPack : Dictionary<string, long>
{
    public Pack name;
    public bool useFast;

    public ScenesPack(Pack name)
    {
        this.name = name;
    }
}
