// Stand-in for Unity's engine (not the real engine): keeps the last trigger it was sent, which
// the host prints in place of the animation it would start.
namespace UnityEngine
{
    public class Animator : Component
    {
        public string lastTrigger { get; private set; }

        public void SetTrigger(string name)
        {
            lastTrigger = name;
            Debug.Log("Animator trigger: " + name);
        }
    }
}
