// Stand-in for Unity's engine (not the real engine): how a sprite reacts to sprite masks.
namespace UnityEngine
{
    public enum SpriteMaskInteraction
    {
        None
    }
}
