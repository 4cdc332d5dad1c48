// Stand-in for Unity's engine (not the real engine): a UI element's size and anchored position.
namespace UnityEngine
{
    public class RectTransform : Transform
    {
        public Vector2 sizeDelta;
        public Vector2 anchoredPosition;
    }
}
