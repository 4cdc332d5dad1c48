// Stand-in for Unity's engine (not the real engine): scales the UI to the screen.
namespace UnityEngine.UI
{
    public class CanvasScaler : Component
    {
    }
}
