// Stand-in for Unity's engine (not the real engine): an image.
namespace UnityEngine
{
    public class Texture2D : Object
    {
    }
}
