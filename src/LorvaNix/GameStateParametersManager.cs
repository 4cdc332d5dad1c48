using UnityEngine;

namespace LorvaNix
{
    /// <summary>
    /// Passes UI triggers ("ShowGameOver", "ShowRate", "HideRate") to the UI's Animator.
    /// </summary>
    public class GameStateParametersManager : MonoBehaviour
    {
        public static GameStateParametersManager Instance;

        [SerializeField] Animator animator;

        void Awake()
        {
            Instance = this;
        }

        public void SetTrigger(string triggerName)
        {
            animator.SetTrigger(triggerName);
        }
    }
}
