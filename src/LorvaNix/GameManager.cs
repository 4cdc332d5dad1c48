using LorvaNix.DiceMatch;
using UnityEngine;
using UnityEngine.UI;

namespace LorvaNix
{
    /// <summary>
    /// Holds the game state and the scene's camera and canvas. Its Start starts the program.
    /// </summary>
    public class GameManager : MonoBehaviour
    {
        public static GameManager Instance;

        public Camera mainCamera;
        public Canvas mainCanvas;
        public CanvasScaler mainCanvasScaler;
        public InitData initData = new InitData();

        [SerializeField] GameplayState currentState = GameplayState.Menu;

        void Awake()
        {
            Instance = this;
        }

        void Start()
        {
            RateManager.Instance.InitRate(initData);
            LeaderBoardManager.Instance.InitLeaderBoard(initData);
            // Counted after the leaderboard has read it, so the first start sees 0.
            PrefsCenter.AppStartCount += 1;
            ChangeState(GameplayState.Menu);
        }

        /// <summary>
        /// The Play button.
        /// </summary>
        public void PlayGame()
        {
            // Counted before the game starts, because StartANewGame asks RateManager.
            PrefsCenter.GameStartCount += 1;
            GamePlayManager.Instance.StartANewGame();
        }

        public void ChangeState(GameplayState newState)
        {
            currentState = newState;
            GamePlayManager.Instance.UpdateState();

            if (newState == GameplayState.GameOver)
                LeaderBoardManager.Instance.PostToLeaderboard(ScoreManager.Instance.score);
        }

        public GameplayState GetCurrentGameState()
        {
            return currentState;
        }

        public void SaveGame()
        {
            GamePlayManager.Instance.SaveGame();
        }

        public void RemoveSavedGame()
        {
            GamePlayManager.Instance.RemoveSavedGame();
        }

        public void PauseGame()
        {
            GamePlayManager.Instance.PauseGame();
        }

        /// <summary>
        /// The moves counter is GamePlayManager's minimal grid Y.
        /// </summary>
        public int GetMovesCount()
        {
            return GamePlayManager.Instance.GetMinimalGridY();
        }

        public void SetMovesCount(int moves)
        {
            GamePlayManager.Instance.SetMinimalGridY(moves);
        }
    }
}
