// Stand-in for Unity's engine (not the real engine): a coroutine yields it to wait game time.
namespace UnityEngine
{
    public class WaitForSeconds
    {
        internal float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }
}
