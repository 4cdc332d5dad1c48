using UnityEngine;

namespace LorvaNix.DiceMatch
{
    /// <summary>
    /// A bonus button's look: usable, gift, offer an ad, or off. Its click is
    /// GamePlayManager.ActivateChangeBonus or ActivateRemoveBonus.
    /// </summary>
    public class ButtonToggleBonus : MonoBehaviour
    {
        [SerializeField] ButtonToggleBonusState buttonState = ButtonToggleBonusState.OFF;

        public void ChangeState(ButtonToggleBonusState newState)
        {
            buttonState = newState;
        }

        public ButtonToggleBonusState GetButtonState()
        {
            return buttonState;
        }
    }
}
