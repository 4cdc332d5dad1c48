/*
 * Keeps the running score, the combo multiplier that scales every added point, and each bonus's
 * price and gift flags. MatchManager's cell removals call AddScore, and a multiplier of 0 (its
 * value after any reset) adds nothing, so the turn's AddComboMultiplicator calls must come before
 * them. Every change of score rewrites scoreText. comboText changes only through
 * ShowComboMultiplicator.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace LorvaNix.DiceMatch
{
    /// <summary>
    /// The score, the combo multiplier of the running turn, and the bonuses' prices and gifts.
    /// </summary>
    public class ScoreManager : MonoBehaviour
    {
        public static ScoreManager Instance;

        public int score;
        public Text scoreText;
        public Text comboText;

        [SerializeField] int bonusChangeStartPrice = 50;
        [SerializeField] int bonusRemoveStartPrice = 100;

        int comboMultiplicator;
        Dictionary<BonusType, int> bonusPrices = new Dictionary<BonusType, int>();
        Dictionary<BonusType, bool> bonusGiftsAvalible = new Dictionary<BonusType, bool>();
        Dictionary<BonusType, bool> bonusGiftsUsed = new Dictionary<BonusType, bool>();

        void Awake()
        {
            Instance = this;
            // Resetting in Awake fills both bonus prices before any Start runs; GetBonusPrice
            // indexes the dictionary and would throw for a bonus that has no price yet.
            ResetAllStats();
        }

        public void ResetAllStats()
        {
            score = 0;
            comboMultiplicator = 0;
            // Puts both prices back to their start values, undoing every raise made by BuyBonus.
            bonusPrices[BonusType.ChangeBonus] = GetStartPrice(BonusType.ChangeBonus);
            bonusPrices[BonusType.RemoveBonus] = GetStartPrice(BonusType.RemoveBonus);
            bonusGiftsAvalible.Clear();
            bonusGiftsUsed.Clear();
            UpdateAllStats();
        }

        public void UpdateAllStats()
        {
            scoreText.text = score.ToString();
        }

        public void SetScore(int newScore)
        {
            score = newScore;
            UpdateAllStats();
        }

        /// <summary>
        /// Adds the points times the combo multiplier.
        /// </summary>
        public void AddScore(int points)
        {
            // Example: 10 points at multiplier 3 add 30, and at multiplier 0 they add nothing.
            score += points * comboMultiplicator;
            UpdateAllStats();
        }

        public void ResetComboMultiplicator()
        {
            comboMultiplicator = 0;
        }

        public void AddComboMultiplicator(int steps)
        {
            comboMultiplicator += steps;
        }

        /// <summary>
        /// Shows the multiplier and returns true when it is above 1, that is after a cascade.
        /// </summary>
        public bool ShowComboMultiplicator()
        {
            // At 1 or less comboText keeps whatever it showed before.
            if (comboMultiplicator <= 1)
                return false;
            comboText.text = "x" + comboMultiplicator;
            return true;
        }

        public int GetBonusPrice(BonusType bonus)
        {
            return bonusPrices[bonus];
        }

        public void SetBonusPrice(BonusType bonus, int price)
        {
            bonusPrices[bonus] = price;
        }

        public bool GetBonusGiftAvalible(BonusType bonus)
        {
            bool avalible;
            // A bonus that was never set reads as false, because TryGetValue leaves the default
            // value when the key is missing.
            bonusGiftsAvalible.TryGetValue(bonus, out avalible);
            return avalible;
        }

        public void SetBonusGiftAvalible(BonusType bonus, bool avalible)
        {
            bonusGiftsAvalible[bonus] = avalible;
        }

        public bool GetBonusGiftUsed(BonusType bonus)
        {
            bool used;
            bonusGiftsUsed.TryGetValue(bonus, out used);
            return used;
        }

        public void SetBonusGiftUsed(BonusType bonus, bool used)
        {
            bonusGiftsUsed[bonus] = used;
        }

        public bool CanBuyBonus(BonusType bonus)
        {
            // A score equal to the price is enough.
            return score >= GetBonusPrice(bonus);
        }

        /// <summary>
        /// Pays the price; the price then rises by its start value.
        /// </summary>
        public void BuyBonus(BonusType bonus)
        {
            // The score is lowered without any check here, so CanBuyBonus is the gate.
            score -= GetBonusPrice(bonus);
            // Example with a ChangeBonus start price of 50: buying at score 120 leaves 70 and sets
            // the price to 100, and the next purchase costs 150.
            SetBonusPrice(bonus, GetBonusPrice(bonus) + GetStartPrice(bonus));
            UpdateAllStats();
        }

        int GetStartPrice(BonusType bonus)
        {
            // Every bonus other than ChangeBonus gets the remove start price.
            return bonus == BonusType.ChangeBonus ? bonusChangeStartPrice : bonusRemoveStartPrice;
        }
    }
}
