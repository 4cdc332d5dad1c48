// Stand-in for Unity's engine (not the real engine): draws a sprite; nothing is drawn here, the
// fields the game sets are only kept.
namespace UnityEngine
{
    public class SpriteRenderer : Component
    {
        public Vector2 size;
        public SpriteMaskInteraction maskInteraction;
        public int sortingOrder;
    }
}
