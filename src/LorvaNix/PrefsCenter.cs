/*
 * Each property reads or writes one PlayerPrefs key with the same name as the property, giving 0,
 * false, None or an empty array when nothing is stored. RateUs keeps its value as the enum's
 * number, and SetRateUs writes it. The SaveGame keys hold one unfinished game: its move, its
 * score, each bonus's price and gift flags, and the cell and hand records.
 */
using UnityEngine;

namespace LorvaNix
{
    /// <summary>
    /// Everything the game keeps between runs, over PlayerPrefs. Bools are stored as 0 or 1, and
    /// string arrays as their records joined by commas; nothing saved reads back as an empty
    /// array.
    /// </summary>
    public static class PrefsCenter
    {
        /// <summary>
        /// Stored as its number (None 0, Later 1, Rated 2, BannedToShow 3), so reordering these
        /// members would change what already saved values mean.
        /// </summary>
        public enum RateUsStatus
        {
            None,
            Later,
            Rated,
            BannedToShow
        }

        static bool GetBool(string key)
        {
            // Only a stored 1 reads as true, and any other number or a missing key reads as false.
            return PlayerPrefs.GetInt(key, 0) == 1;
        }

        static void SetBool(string key, bool value)
        {
            PlayerPrefs.SetInt(key, value ? 1 : 0);
        }

        static string[] GetArray(string key)
        {
            string joined = PlayerPrefs.GetString(key, string.Empty);
            // Example: "a,b" gives two records. An empty string, which is also what a missing key
            // gives, returns an empty array rather than the single empty record that Split would
            // return.
            return joined.Length == 0 ? new string[0] : joined.Split(',');
        }

        static void SetArray(string key, string[] records)
        {
            // A record must not contain a comma, or GetArray will split it in two. An empty array
            // is stored as an empty string and reads back as empty.
            PlayerPrefs.SetString(key, string.Join(",", records));
        }

        public static bool LeaderboardAutoAuth
        {
            get { return GetBool("LeaderboardAutoAuth"); }
            set { SetBool("LeaderboardAutoAuth", value); }
        }

        public static int AppStartCount
        {
            get { return PlayerPrefs.GetInt("AppStartCount", 0); }
            set { PlayerPrefs.SetInt("AppStartCount", value); }
        }

        public static int GameStartCount
        {
            get { return PlayerPrefs.GetInt("GameStartCount", 0); }
            set { PlayerPrefs.SetInt("GameStartCount", value); }
        }

        public static RateUsStatus RateUs
        {
            // A stored number outside the enum is cast as it stands, without any check.
            get { return (RateUsStatus)PlayerPrefs.GetInt("RateUs", (int)RateUsStatus.None); }
        }

        public static void SetRateUs(RateUsStatus status)
        {
            PlayerPrefs.SetInt("RateUs", (int)status);
        }

        public static int LaterRateGameStartSaved
        {
            get { return PlayerPrefs.GetInt("LaterRateGameStartSaved", 0); }
            set { PlayerPrefs.SetInt("LaterRateGameStartSaved", value); }
        }

        public static bool SaveGameUnfinishedGame
        {
            get { return GetBool("SaveGameUnfinishedGame"); }
            set { SetBool("SaveGameUnfinishedGame", value); }
        }

        public static int SaveGameMove
        {
            get { return PlayerPrefs.GetInt("SaveGameMove", 0); }
            set { PlayerPrefs.SetInt("SaveGameMove", value); }
        }

        public static int SaveGameScore
        {
            get { return PlayerPrefs.GetInt("SaveGameScore", 0); }
            set { PlayerPrefs.SetInt("SaveGameScore", value); }
        }

        public static int SaveGameBonusChangePrice
        {
            get { return PlayerPrefs.GetInt("SaveGameBonusChangePrice", 0); }
            set { PlayerPrefs.SetInt("SaveGameBonusChangePrice", value); }
        }

        public static bool SaveGameBonusChangeGiftAvalible
        {
            get { return GetBool("SaveGameBonusChangeGiftAvalible"); }
            set { SetBool("SaveGameBonusChangeGiftAvalible", value); }
        }

        public static bool SaveGameBonusChangeGiftUsed
        {
            get { return GetBool("SaveGameBonusChangeGiftUsed"); }
            set { SetBool("SaveGameBonusChangeGiftUsed", value); }
        }

        public static int SaveGameBonusRemovePrice
        {
            get { return PlayerPrefs.GetInt("SaveGameBonusRemovePrice", 0); }
            set { PlayerPrefs.SetInt("SaveGameBonusRemovePrice", value); }
        }

        public static bool SaveGameBonusRemoveGiftAvalible
        {
            get { return GetBool("SaveGameBonusRemoveGiftAvalible"); }
            set { SetBool("SaveGameBonusRemoveGiftAvalible", value); }
        }

        public static bool SaveGameBonusRemoveGiftUsed
        {
            get { return GetBool("SaveGameBonusRemoveGiftUsed"); }
            set { SetBool("SaveGameBonusRemoveGiftUsed", value); }
        }

        public static string[] SaveGameCells
        {
            get { return GetArray("SaveGameCells"); }
            set { SetArray("SaveGameCells", value); }
        }

        public static string[] SaveGameHand
        {
            get { return GetArray("SaveGameHand"); }
            set { SetArray("SaveGameHand", value); }
        }
    }
}
