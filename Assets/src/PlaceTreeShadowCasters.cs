/// <summary>
/// An empty class with only a parameterless constructor and no behaviour.
/// </summary>
public class PlaceTreeShadowCasters
{

    public PlaceTreeShadowCasters()
    {
    }
}
