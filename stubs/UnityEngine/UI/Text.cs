// Stand-in for Unity's engine (not the real engine): a text label.
namespace UnityEngine.UI
{
    public class Text : Component
    {
        public string text;
    }
}
