// Stand-in for Unity's engine (not the real engine): the root of the UI.
namespace UnityEngine
{
    public class Canvas : Component
    {
    }
}
