/*
 * Runs one board of a dice-matching puzzle: it lays out a grid of background slots and a row of
 * hand slots from the camera size, deals two-cell dominoes from per-slot stacks, resolves each
 * turn and decides game over. A turn is a coroutine that repeats three steps in priority order
 * until none applies: shift cells along their column into empty slots, match orthogonally
 * connected runs of equal values, then clear the whole row of each special cell. Cells link both
 * ways to their background slot (holder and cellObject), and the cells list is the only roster the
 * turn, save and bonus code walk, so creation and destruction must keep it in step. Two paid or
 * gifted bonuses, redealing the hand and removing a picked cell, pause the turn flow through the
 * WaitingForBonusUsed state. Board, hand, score and bonus state can be written to PrefsCenter as
 * fixed-width strings and rebuilt from them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using LorvaNix.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace LorvaNix.DiceMatch
{
    /// <summary>
    /// Scene singleton that owns the board layout, the hand, the turn loop and the bonus flow;
    /// other components reach it through Instance and through the public getters, which return the
    /// layout values computed during setup.
    /// </summary>
    public class GamePlayManager : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake, so other scripts must not read it before this component has awoken; a
        /// second instance would replace the first.
        /// </summary>
        public static GamePlayManager Instance;


        /// <summary>
        /// The counter below is raised by one at the start of each turn and reset to zero on a new
        /// game; GetMinimalGridY and SetMinimalGridY expose the same field.
        /// </summary>
        [Header("GAME STATE")]
        [SerializeField] int movesCounter;
        /// <summary>
        /// True from NextTurn until the turn coroutine finishes; UpdateState reads it to decide
        /// whether WaitingForMoveEnd may turn into Playing.
        /// </summary>
        [SerializeField] bool moveInProgress;
        /// <summary>
        /// Which bonus is armed; reset to EMPTY by CancelAllBonuses.
        /// </summary>
        [SerializeField] BonusType currentBonus = BonusType.EMPTY;
        /// <summary>
        /// Polled every frame by RemoveBonusCoroutine; it is false while the player is choosing a
        /// cell to remove and turns true again through ChangeBonusTargetingCompleteState(true).
        /// </summary>
        bool bonusTargetingComplete = true;

        [Space(20)]
        [Header("GAME PARAMS")]
        public GameObject gameplayObj;
        public GameObject buttonBonusRemove;
        public GameObject buttonBonusChange;

        /// <summary>
        /// Column and row counts define the grid as numberOfColumns by numberOfVisibleRows slots;
        /// numberOfStacks is both the number of hand slots and the number of stacks dominoes are
        /// drawn from.
        /// </summary>
        public int numberOfColumns = 6;
        public int numberOfVisibleRows = 6;
        public int numberOfStacks = 3;
        public int numberOfDecks = 1;
        /// <summary>
        /// Minimum size of a connected group of equal values that FindChains accepts as a match.
        /// </summary>
        public int chainLength = 3;
        /// <summary>
        /// GetMaxCellValue never reports less than this value, even on an empty board.
        /// </summary>
        [Tooltip("Maximum value for no-probability-check cells")] public int lowerCellsValue = 3;
        public int higherCellsProbability = 20;

        /// <summary>
        /// Prefabs for a grid background slot, the holder object of a placed cell, a hand slot
        /// background and a domino.
        /// </summary>
        public GameObject gridCellBGPrefab;
        public GameObject gridCellPrefab;
        public GameObject handBGPrefab;
        public GameObject dominoPrefab;

        [Header("GAMEFIELD")]
        [Tooltip("in cell sizes")] public float minimalGap = 0.2f;
        [Tooltip("in screen heights")] public float maxGamefieldHeight = 0.6f;
        [Tooltip("top <---> bottom")] [Range(0.1f, 0.9f)] public float topBottomGapRatio = 0.25f;
        [Tooltip("in bottom gap heights")] public float maxStacksHeight = 0.5f;
        [Tooltip("top <---> bottom")] [Range(0.2f, 0.8f)] public float stacksVerticalPosition = 0.4f;
        [Tooltip("in cell sizes")] public float stacksMinimalGap = 0.1f;

        /// <summary>
        /// Sprite renderers whose sizes are set from the computed layout; backgroundStacks also
        /// supplies the width that the hand layout is derived from.
        /// </summary>
        [SerializeField] Transform background;
        [SerializeField] Transform backgroundStacks;

        /// <summary>
        /// World-space area the game uses: full visible height, width clamped to the gamefield
        /// width, centred on the camera.
        /// </summary>
        Rect screenRect;
        /// <summary>
        /// World size of one grid cell; every slot and cell is scaled by it and positioned in
        /// multiples of it.
        /// </summary>
        float diceGridScale;
        float sideGap;
        float scale_BG;
        /// <summary>
        /// World size of one cell in the hand area, where a domino spans two of these.
        /// </summary>
        float diceStackScale;
        float stackSideGap;
        float gridWidth;
        float gridHeight;

        /// <summary>
        /// Containers are recreated on every setup, so every object parented under them is thrown
        /// away when a new game starts.
        /// </summary>
        Transform gridBGContainer;
        Transform cellContainer;
        Transform handBGContainer;
        Transform handContainer;
        Transform dominoesContainer;
        Transform attractionPointsContainer;

        /// <summary>
        /// Written only through SetGridMoveFinished.
        /// </summary>
        bool cellsMoveFinished = true;

        /// <summary>
        /// Background slots in creation order, so index i holds column i % numberOfColumns and row
        /// i / numberOfColumns.
        /// </summary>
        List<Transform> cellsBG = new List<Transform>();
        /// <summary>
        /// One list per column; because slots are added in creation order, index r in a column list
        /// is the slot with lineY r, which CalculateMove depends on.
        /// </summary>
        List<List<Transform>> cellsBGColumns = new List<List<Transform>>();
        /// <summary>
        /// Every live grid cell; CreateCell adds to it and Cell_BeforeDestroy removes from it.
        /// </summary>
        [SerializeField] List<Transform> cells = new List<Transform>();

        /// <summary>
        /// Rebuilt on each pass of FindChains as a [column, row] lookup so the flood fill in
        /// CheckNeighbours can step to neighbours by index.
        /// </summary>
        CellBG[,] checkGamefield;

        List<Transform> handBGs = new List<Transform>();
        /// <summary>
        /// Always numberOfStacks entries, one per hand slot; null marks an empty slot, and
        /// DealDominoes refills only when every entry is null.
        /// </summary>
        List<GameObject> dominoesHand = new List<GameObject>();

        /// <summary>
        /// Dominoes created by the latest deck build or load; each new build replaces the list.
        /// </summary>
        List<GameObject> dominoesObjects = new List<GameObject>();
        List<Transform> stacks = new List<Transform>();

        /// <summary>
        /// Created as one empty list per stack during setup.
        /// </summary>
        List<List<GameObject>> attractionPoints = new List<List<GameObject>>();

        /// <summary>
        /// Scratch list that CheckNeighbours appends to during one flood fill.
        /// </summary>
        List<CellBG> chainCurrent = new List<CellBG>();
        public bool showSaveGameDebugLog;

        /// <summary>
        /// Animation timings in seconds; matchScale is handed out through GetMatchScale.
        /// </summary>
        [Header("Effects")]
        public float dealTime = 0.6f;
        /// <summary>
        /// Extra start delay per hand slot when dealing: slot i starts moving i * dealTimeDelay
        /// seconds later.
        /// </summary>
        public float dealTimeDelay = 0.2f;
        /// <summary>
        /// Time for a cell to travel numberOfVisibleRows - 1 rows; shorter moves take a
        /// proportional share, see MoveCells.
        /// </summary>
        public float gridMoveTime = 0.5f;
        public float matchTimeSimple = 0.5f;
        public float matchTimeSpecial = 0.5f;
        public float matchScale = 1.25f;
        /// <summary>
        /// Length of the shrink tween for cells removed by the remove bonus.
        /// </summary>
        public float destroyTime = 0.4f;
        public float maxTimeCoinCatch = 2f;
        public float maxTimeParticleTrail = 0.7f;

        /// <summary>
        /// Publishes the singleton as early as possible so later Start calls and UI handlers find
        /// it.
        /// </summary>
        private void Awake()
        {
            Instance = this;
        }

        /// <summary>
        /// Order matters: the grid needs screenRect from SetUpScreen, SetUpLevelBounds places the
        /// containers SetUpGrid creates, and CreateOneMoveDeck puts the stacks at the world
        /// positions of the hand backgrounds, which are only right once SetUpLevelBounds has moved
        /// their container.
        /// </summary>
        private void SetStartProperties()
        {
            gameplayObj.SetActive(true);

            SetUpScreen();
            SetUpGrid();
            SetUpLevelBounds();

            ScoreManager.Instance.ResetAllStats();
            CellContentHolder.Instance.PrepareAvailableContents();
            CreateOneMoveDeck();

            movesCounter = 0;
            ScoreManager.Instance.SetScore(0);
        }

        /// <summary>
        /// Derives the usable world rectangle from the orthographic camera and pins the two bonus
        /// buttons to its side edges.
        /// </summary>
        private void SetUpScreen()
        {
            Camera mainCamera = GameManager.Instance.mainCamera;
            Canvas canvas = GameManager.Instance.mainCanvas;
            CanvasScaler canvasScaler = GameManager.Instance.mainCanvasScaler;

            // Orthographic size is half the visible height. Example: size 5 and aspect 0.5625 give
            // height 10 and width 5.625.
            float height = 2f * mainCamera.orthographicSize;
            float width = height * mainCamera.aspect;

            //get visible area height & width
            float baseHeight = height;

            // With maxGamefieldHeight 0.6 the gamefield may use 6 of those 10 units; for 6
            // columns, 6 rows and gap 0.2 the width/height ratio is 1, so it wants 6 units of
            // width.
            float gamefieldRelativeHeight = height * maxGamefieldHeight;
            // The gamefield's width-to-height ratio times the height it may take.
            float gamefieldRelativeWidth = (numberOfColumns + minimalGap) / (numberOfVisibleRows + minimalGap) * gamefieldRelativeHeight;

            // Both branches keep the full visible height and end with the smaller of the visible
            // width and the wanted gamefield width, since in the else branch
            // gamefieldRelativeWidth * (width / gamefieldRelativeWidth) is just width. In the
            // example 5.625 < 6, so the width stays 5.625.
            if (width >= gamefieldRelativeWidth)
            {
                height = baseHeight;
                width = gamefieldRelativeWidth;
            }
            else
            {
                float scaleFactor = width / gamefieldRelativeWidth;
                width = gamefieldRelativeWidth * scaleFactor;
                height = baseHeight;
            }

            // The rectangle is centred on the camera position, so all later layout is relative to
            // wherever the camera sits.
            screenRect = new Rect(mainCamera.transform.position.x - width / 2f, mainCamera.transform.position.y - height / 2f, width, height);

            Vector2 canvasSize = canvas.GetComponent<RectTransform>().sizeDelta;
            // Canvas units per world unit, taken from the canvas height over the rect height; with
            // a 1920-unit canvas and a 10-unit rect this is 192.
            Vector3 normalized = new Vector3(canvasSize.y / screenRect.height, canvasSize.y / screenRect.height, 1f);

            // The change button is placed half the rect width to the left and the remove button
            // half to the right, converted to canvas units; e.g. 2.8125 world units become 540
            // canvas units.
            buttonBonusChange.GetComponent<RectTransform>().anchoredPosition = Vector3.Scale(normalized, new Vector3(-screenRect.width / 2f, 0, 0));
            buttonBonusRemove.GetComponent<RectTransform>().anchoredPosition = Vector3.Scale(normalized, new Vector3(screenRect.width / 2f, 0, 0));
        }

        /// <summary>
        /// Builds the background slots, their neighbour links, the hand slot backgrounds and the
        /// empty containers for cells, hand and attraction points, and computes the grid and hand
        /// scales.
        /// </summary>
        private void SetUpGrid()
        {
            // Width is split into numberOfColumns cells plus a gap of minimalGap cells. With width
            // 5.625, 6 columns and gap 0.2: scale_BG = 5.625 / 6.2 ≈ 0.907, sideGap ≈ 0.181, and
            // diceGridScale = (5.625 - 0.181) / 6 ≈ 0.907, the same value as scale_BG.
            sideGap = screenRect.width / (numberOfColumns + minimalGap) * minimalGap;
            scale_BG = screenRect.width / (numberOfColumns + minimalGap);
            diceGridScale = (screenRect.width - sideGap) / numberOfColumns;

            // Width/height ratio of the hand area: numberOfStacks two-cell dominoes plus a gap,
            // over a height of two cells plus a gap. With 3 stacks and gap 0.1 this is 6.1 / 2.1 ≈
            // 2.905.
            float stackArrayRatio = (numberOfStacks * 2f + stacksMinimalGap) / (2f + stacksMinimalGap);
            float gridDicesHeight = (numberOfVisibleRows + minimalGap) * diceGridScale;
            // Height left below the grid, times twice the distance of stacksVerticalPosition from
            // its nearer edge, so the hand area fits around that position. Example: (10 - 6.2 *
            // 0.907) * 0.75 * (0.4 * 2) ≈ 2.625.
            float bottomAreaHeight = (screenRect.height - gridDicesHeight) * (1f - topBottomGapRatio) * Mathf.Min(stacksVerticalPosition, 1f - stacksVerticalPosition) * 2;
            float stackBackgroundWidth = bottomAreaHeight * stackArrayRatio;
            // The width from height would be 2.625 * 2.905 ≈ 7.62; it is clamped to the rect width
            // 5.625 and the height follows from the ratio, about 1.94.
            stackBackgroundWidth = Mathf.Min(stackBackgroundWidth, screenRect.width);

            backgroundStacks.GetComponent<SpriteRenderer>().size = new Vector2(stackBackgroundWidth, stackBackgroundWidth / stackArrayRatio);
            // Same split as the grid: stackSideGap = 5.625 / 6.1 * 0.1 ≈ 0.092 and diceStackScale
            // = (5.625 - 0.092) / 6 ≈ 0.922.
            stackSideGap = backgroundStacks.GetComponent<SpriteRenderer>().size.x / (numberOfStacks * 2f + stacksMinimalGap) * stacksMinimalGap;
            diceStackScale = (backgroundStacks.GetComponent<SpriteRenderer>().size.x - stackSideGap) / (numberOfStacks * 2);

            // Destroying the previous container first lets a restart rebuild the grid without
            // duplicating slots.
            if (gridBGContainer != null)
                Destroy(gridBGContainer.gameObject);
            gridBGContainer = new GameObject("GridBG").transform;
            gridBGContainer.SetParent(gameplayObj.transform);

            cellsBG = new List<Transform>();
            // Slots are laid out row by row from the container origin; lineY grows with world y,
            // so row 0 is at the bottom of the grid.
            for (int i = 0; i < numberOfColumns * numberOfVisibleRows; i++)
            {
                GameObject nC = Instantiate(gridCellBGPrefab, gridBGContainer);
                CellBG nCScript = nC.GetComponent<CellBG>();
                nCScript.lineX = (i % numberOfColumns);
                nCScript.lineY = (i / numberOfColumns);
                nC.transform.localScale = new Vector3(diceGridScale, diceGridScale, 1);
                nC.transform.localPosition = new Vector3((nCScript.lineX) * diceGridScale, (nCScript.lineY) * diceGridScale, 0);

                cellsBG.Add(nC.transform);
            }

            // Groups the slots by column; each column list keeps creation order and so runs from
            // lineY 0 upward.
            cellsBGColumns = new List<List<Transform>>();
            for (int c = 0; c < numberOfColumns; c++)
            {
                List<Transform> t = new List<Transform>();
                foreach (var cellBG in cellsBG)
                {
                    CellBG cellBGScript = cellBG.GetComponent<CellBG>();
                    if (cellBGScript != null)
                    {
                        if (cellBGScript.lineX == c)
                            t.Add(cellBG);
                    }
                }
                cellsBGColumns.Add(t);
            }

            foreach (var cellBG in cellsBG)
            {
                CellBG cellBGObj = cellBG.GetComponent<CellBG>();

                // A top link is only set for rows below (numberOfDecks * 56 + 10) /
                // numberOfColumns in integer division. With 1 deck and 6 columns that limit is 11,
                // so every one of the 6 visible rows gets the check, and the top row finds no slot
                // above and gets null.
                if (cellBGObj.lineY < (numberOfDecks * 2 * 28 + 10) / numberOfColumns)
                {
                    Transform cCBG = cellsBG.Find(a => a.GetComponent<CellBG>().lineX == cellBGObj.lineX && a.GetComponent<CellBG>().lineY == cellBGObj.lineY + 1);
                    if (cCBG != null)
                    {
                        CellBG cellBGScript = cCBG.GetComponent<CellBG>();
                        if (cellBGScript != null)
                        {
                            cellBGObj.cellBGTop = cellBGScript;
                        }
                        else
                        {
                            cellBGObj.cellBGTop = null;
                        }
                    }
                    else
                    {
                        cellBGObj.cellBGTop = null;
                    }
                }

                // Each link is looked up by a linear search over all slots, so setup costs grow
                // with the square of the slot count; 36 slots mean about 36 searches of 36 items
                // per direction.
                if (cellBGObj.lineY > 0)
                {
                    Transform cCBG = cellsBG.Find(a => a.GetComponent<CellBG>().lineX == cellBGObj.lineX && a.GetComponent<CellBG>().lineY == cellBGObj.lineY - 1);
                    if (cCBG != null)
                    {
                        CellBG cellBGScript = cCBG.GetComponent<CellBG>();
                        if (cellBGScript != null)
                        {
                            cellBGObj.cellBGBottom = cellBGScript;
                        }
                        else
                        {
                            cellBGObj.cellBGBottom = null;
                        }
                    }
                    else
                    {
                        cellBGObj.cellBGTop = null;
                    }
                }

                if (cellBGObj.lineX > 0)
                {
                    Transform cCBG = cellsBG.Find(a => a.GetComponent<CellBG>().lineY == cellBGObj.lineY && a.GetComponent<CellBG>().lineX == cellBGObj.lineX - 1);
                    if (cCBG != null)
                    {
                        CellBG cellBGScript = cCBG.GetComponent<CellBG>();
                        if (cellBGScript != null)
                        {
                            cellBGObj.cellBGLeft = cellBGScript;
                        }
                        else
                        {
                            cellBGObj.cellBGLeft = null;
                        }
                    }
                    else
                    {
                        cellBGObj.cellBGTop = null;
                    }
                }

                if (cellBGObj.lineX < numberOfColumns - 1)
                {
                    Transform cCBG = cellsBG.Find(a => a.GetComponent<CellBG>().lineY == cellBGObj.lineY && a.GetComponent<CellBG>().lineX == cellBGObj.lineX + 1);
                    if (cCBG != null)
                    {
                        CellBG cellBGScript = cCBG.GetComponent<CellBG>();
                        if (cellBGScript != null)
                        {
                            cellBGObj.cellBGRight = cellBGScript;
                        }
                        else
                        {
                            cellBGObj.cellBGRight = null;
                        }
                    }
                    else
                    {
                        cellBGObj.cellBGTop = null;
                    }
                }
            }

            // The cell list starts empty; cells are added later by CreateCell, for example while
            // loading a saved board.
            if (cellContainer != null)
                Destroy(cellContainer.gameObject);
            cellContainer = new GameObject("Cells").transform;
            cellContainer.SetParent(gameplayObj.transform);

            cells = new List<Transform>();

            if (handBGContainer != null)
                Destroy(handBGContainer.gameObject);
            handBGContainer = new GameObject("HandBGs").transform;
            handBGContainer.SetParent(gameplayObj.transform);

            handBGs = new List<Transform>();
            // Hand slots sit in one row because i < numberOfStacks keeps lineY at 0; each slot is
            // two cells wide, so slot i is at x = 2 * i * diceStackScale from the container
            // origin.
            for (int i = 0; i < numberOfStacks; i++)
            {
                GameObject nH = Instantiate(handBGPrefab, handBGContainer);
                HandBG nHScript = nH.GetComponent<HandBG>();
                nHScript.lineX = i % (numberOfStacks);
                nHScript.lineY = i / (numberOfStacks);
                nH.transform.localScale = new Vector3(diceStackScale, diceStackScale, 1);
                nH.transform.localPosition = new Vector3((nHScript.lineX * 2) * diceStackScale, (nHScript.lineY * 2) * diceStackScale, 0);

                handBGs.Add(nH.transform);
            }

            if (handContainer != null)
                Destroy(handContainer.gameObject);
            handContainer = new GameObject("Hand").transform;
            handContainer.SetParent(gameplayObj.transform);

            // One null entry per hand slot, meaning every slot starts empty and the first deal
            // fills all of them.
            dominoesHand = new List<GameObject>();
            for (int i = 0; i < numberOfStacks; i++)
            {
                dominoesHand.Add(null);
            }

            if (attractionPointsContainer != null)
                Destroy(attractionPointsContainer.gameObject);
            attractionPointsContainer = new GameObject("AttractionPointsContainer").transform;
            attractionPointsContainer.SetParent(gameplayObj.transform);

            attractionPoints = new List<List<GameObject>>();
            for (int i = 0; i < numberOfStacks; i++)
            {
                attractionPoints.Add(new List<GameObject>());
            }
        }

        /// <summary>
        /// Places the grid, its background, the hand area and the hand slots inside screenRect
        /// using the sizes SetUpGrid computed.
        /// </summary>
        private void SetUpLevelBounds()
        {
            gridWidth = (numberOfColumns + minimalGap) * diceGridScale;
            gridHeight = (numberOfVisibleRows + minimalGap) * diceGridScale;
            // Height left over by the grid is split by topBottomGapRatio. With 4.375 left and
            // ratio 0.25, about 1.09 goes above and 3.28 below.
            float topGapHeight = (screenRect.height - gridHeight) * topBottomGapRatio;
            float bottomGapHeight = (screenRect.height - gridHeight) * (1f - topBottomGapRatio);

            // The container origin is the centre of the bottom-left slot, so slot (0, 0) sits half
            // a cell plus half the side gap in from the rect corner, lifted by the bottom gap.
            gridBGContainer.position = new Vector3(screenRect.xMin + sideGap / 2f + diceGridScale / 2f, screenRect.yMin + sideGap / 2f + diceGridScale / 2f + bottomGapHeight);

            cellContainer.position = new Vector3(screenRect.xMin + sideGap / 2f + diceGridScale / 2f, screenRect.yMin + diceGridScale / 2f + bottomGapHeight);

            background.GetComponent<SpriteRenderer>().size = new Vector2((numberOfColumns + minimalGap) * scale_BG, (numberOfVisibleRows + minimalGap) * scale_BG);
            // The y here is the midpoint between the grid band's bottom (yMin + bottom gap) and
            // its top (yMax - top gap); x is fixed at world zero.
            background.position = new Vector3(0, (screenRect.yMax + screenRect.yMin + bottomGapHeight - topGapHeight) / 2f, 0);

            // The tooltip reads position from top to bottom, hence 1 - stacksVerticalPosition:
            // with 0.4 the hand area sits 60% of the way up the bottom gap.
            backgroundStacks.position = new Vector3(0, screenRect.yMin + bottomGapHeight * (1f - stacksVerticalPosition), 0);

            handContainer.position = new Vector3(0f, 0f);
            // Starts at the left edge of the hand background plus half its side gap and one stack
            // cell, which is the centre of the first two-cell slot.
            handBGContainer.position = new Vector3(-(backgroundStacks.GetComponent<SpriteRenderer>().size.x / 2f) + stackSideGap / 2f + diceStackScale, screenRect.yMin + bottomGapHeight * (1f - stacksVerticalPosition), 0);
        }

        /// <summary>
        /// Reacts to the current GameManager state; hand sorting is refreshed first whatever the
        /// state.
        /// </summary>
        public void UpdateState()
        {
            GameplayState currentState = GameManager.Instance.GetCurrentGameState();

            UpdateDominoesSorting();

            switch (currentState)
            {
                // Saves only when no unfinished game is flagged; SaveGame sets the flag, and the
                // turn coroutine calls GameManager.RemoveSavedGame while it is set before
                // returning to Playing.
                case GameplayState.Playing:
                    CancelAllBonuses();
                    if (!PrefsCenter.SaveGameUnfinishedGame)
                        GameManager.Instance.SaveGame();
                    break;

                case GameplayState.Paused:
                    CancelAllBonuses();
                    break;

                // Unpausing goes through this state, so a resume in the middle of a turn waits,
                // while a resume between turns switches straight back to Playing.
                case GameplayState.WaitingForMoveEnd:
                    CancelAllBonuses();
                    if (!moveInProgress)
                    {
                        GameManager.Instance.ChangeState(GameplayState.Playing);
                    }
                    break;

                case GameplayState.GameOver:
                    CancelAllBonuses();
                    UI_Manager.Instance.gameStateController.SetTrigger("ShowGameOver");
                    break;

                // The only handled state that leaves an armed bonus in place; it just refreshes
                // the buttons.
                case GameplayState.WaitingForBonusUsed:
                    RefreshBonusButtons();
                    break;
                case GameplayState.Menu:
                    CancelAllBonuses();
                    gameplayObj.SetActive(false);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Sets up a fresh board and stats, then either rebuilds the saved board or starts with an
        /// empty one.
        /// </summary>
        public void StartANewGame()
        {
            SetStartProperties();
            RateManager.Instance.ShowRatePanel();

            // The choice depends on the unfinished-game flag at this moment, so clearing it first
            // forces a fresh start.
            if (PrefsCenter.SaveGameUnfinishedGame)
                StartGameFromLoad();
            else
                StartGame();
        }
        public void StartGame()
        {
            NextTurn();
        }
        /// <summary>
        /// A loaded game with at least one cell resumes with a turn, so any pending moves or
        /// matches resolve before play.
        /// </summary>
        public void StartGameFromLoad()
        {
            LoadGame();
            //move cells
            if (cells.Count > 0)
            {
                NextTurn();
            }
            else
            {
                // A save without cells is treated as no save: the flag is cleared so the recursive
                // StartANewGame takes the fresh-game path instead of loading again.
                PrefsCenter.SaveGameUnfinishedGame = false;
                StartANewGame();
            }
        }

        /// <summary>
        /// Only changes state; the game-over panel is shown by UpdateState when it handles
        /// GameOver.
        /// </summary>
        void GameOver()
        {
            GameManager.Instance.ChangeState(GameplayState.GameOver);
        }

        /// <summary>
        /// While paused, UpdateState cancels any armed bonus.
        /// </summary>
        public void PauseGame()
        {
            GameManager.Instance.ChangeState(GameplayState.Paused);
        }

        public void UnPauseGame()
        {
            GameManager.Instance.ChangeState(GameplayState.WaitingForMoveEnd);
        }

        /// <summary>
        /// Serialises moves, score, both bonuses' price and gift flags, every grid cell and every
        /// hand slot into PrefsCenter and raises the unfinished-game flag; LoadGame reads the same
        /// fields back.
        /// </summary>
        public void SaveGame()
        {
            StringBuilder stringBuilder = new StringBuilder();
            ////SAVE GAME DATA
            Quasarlog.Log("Save Game Data");

            //0. GAME DATA
            int prefsMove = GameManager.Instance.GetMovesCount();
            if (showSaveGameDebugLog)
                Quasarlog.Log("0. Moves: " + prefsMove);
            // Reads values from GameManager and ScoreManager rather than from this class's own
            // counters, so the save holds whatever those managers report.
            int prefsScore = ScoreManager.Instance.score;
            if (showSaveGameDebugLog)
                Quasarlog.Log("1. Score: " + prefsScore);

            int prefsBonusChangePrice = ScoreManager.Instance.GetBonusPrice(BonusType.ChangeBonus);
            if (showSaveGameDebugLog)
                Quasarlog.Log("1. BonusChangePrice: " + prefsBonusChangePrice);
            bool prefsBonusChangeGiftAvalible = ScoreManager.Instance.GetBonusGiftAvalible(BonusType.ChangeBonus);
            if (showSaveGameDebugLog)
                Quasarlog.Log("1. BonusChangeGiftAvalible: " + prefsBonusChangeGiftAvalible);
            bool prefsBonusChangeGiftUsed = ScoreManager.Instance.GetBonusGiftUsed(BonusType.ChangeBonus);
            if (showSaveGameDebugLog)
                Quasarlog.Log("1. BonusChangeGiftAvalible: " + prefsBonusChangeGiftUsed);

            int prefsBonusRemovePrice = ScoreManager.Instance.GetBonusPrice(BonusType.RemoveBonus);
            if (showSaveGameDebugLog)
                Quasarlog.Log("1. BonusRemovePrice: " + prefsBonusRemovePrice);
            bool prefsBonusRemoveGiftAvalible = ScoreManager.Instance.GetBonusGiftAvalible(BonusType.RemoveBonus);
            if (showSaveGameDebugLog)
                Quasarlog.Log("1. BonusRemoveGiftAvalible: " + prefsBonusRemoveGiftAvalible);
            bool prefsBonusRemoveGiftUsed = ScoreManager.Instance.GetBonusGiftUsed(BonusType.RemoveBonus);
            if (showSaveGameDebugLog)
                Quasarlog.Log("1. BonusRemoveGiftAvalible: " + prefsBonusRemoveGiftUsed);

            //0. GAMEPLAY DATA
            //0.1 save cells
            string[] prefsCells = new string[cells.Count];
            int _index = 0;


            //CELLS
            foreach (Transform cell in cells)
            {
                // Each cell becomes a seven-character string: a type letter, the two-character
                // sub-type name and two-digit column and row. An S3 simple cell at column 2, row 5
                // is written "SS30205".
                prefsCells[_index] = string.Empty;

                Cell setCell = cell.GetComponent<Cell>();

                // A cell of any other complex type leaves its string empty, and LoadGame would
                // fail on it when it reads the first character.
                switch (setCell.complexType)
                {
                    case CellComplexType.EMPTY:
                        // Same length as the other entries; LoadGame maps the leading digit to
                        // EMPTY and skips creating a cell.
                        prefsCells[_index] += "0000000";
                        break;

                    case CellComplexType.SIMPLE:
                        prefsCells[_index] += "S";
                        // LoadGame reads exactly two characters for the sub-type, so this format
                        // only round-trips while every sub-type name written here is two
                        // characters long, like S1 to S6 and RD.
                        prefsCells[_index] += setCell.subType.ToString();
                        prefsCells[_index] += setCell.lineX.ToString("00");
                        prefsCells[_index] += setCell.lineY.ToString("00");
                        break;

                    case CellComplexType.BONUS:
                        prefsCells[_index] += "B";
                        prefsCells[_index] += setCell.subType.ToString();
                        prefsCells[_index] += setCell.lineX.ToString("00");
                        prefsCells[_index] += setCell.lineY.ToString("00");
                        break;

                    default:
                        break;
                }

                _index += 1;
            }

            //CELLS LOG
            for (int i = 0; i < prefsCells.Length; i++)
            {
                if (showSaveGameDebugLog)
                    Quasarlog.Log("1. Cells: " + prefsCells[i]);
            }

            //HAND
            string[] prefsHand = new string[dominoesHand.Count];
            // One entry per hand slot in slot order, with empty slots written as seven zeros.
            _index = 0;

            foreach (var dominoGO in dominoesHand)
            {
                prefsHand[_index] = stringBuilder.ToString();
                // Each entry is a rotation digit, then "S" and a sub-type for each half: rotation
                // 2 with halves S1 and S4 is "2SS1SS4". The marker is always "S", so both halves
                // come back as SIMPLE on load.
                if (dominoGO == null)
                {
                    stringBuilder = new StringBuilder();
                    stringBuilder.Append("0000000");
                    prefsHand[_index] = stringBuilder.ToString();

                    _index += 1;
                    continue;
                }


                Domino dominoScript = dominoGO.GetComponent<Domino>();
                stringBuilder = new StringBuilder();
                // LoadGame reads only one character for rotation, so this relies on
                // currentRotation printing as a single digit.
                stringBuilder.Append(dominoScript.currentRotation.ToString());
                stringBuilder.Append("S");
                stringBuilder.Append(dominoScript.cell_1.subType.ToString());
                stringBuilder.Append("S");
                stringBuilder.Append(dominoScript.cell_2.subType.ToString());
                prefsHand[_index] = stringBuilder.ToString();

                _index += 1;
            }

            //HAND LOG
            for (int i = 0; i < prefsHand.Length; i++)
            {
                if (showSaveGameDebugLog)
                    Quasarlog.Log("3. Hand: " + prefsHand[i]);
            }

            ////SAVE DATA TO PREFS

            //SAVE GAME DATA
            PrefsCenter.SaveGameMove = prefsMove;
            // All values are collected first and written together at the end, so a failure while
            // building the strings leaves the previous save untouched.
            PrefsCenter.SaveGameScore = prefsScore;

            PrefsCenter.SaveGameBonusChangePrice = prefsBonusChangePrice;
            PrefsCenter.SaveGameBonusChangeGiftAvalible = prefsBonusChangeGiftAvalible;
            PrefsCenter.SaveGameBonusChangeGiftUsed = prefsBonusChangeGiftUsed;

            PrefsCenter.SaveGameBonusRemovePrice = prefsBonusRemovePrice;
            PrefsCenter.SaveGameBonusRemoveGiftAvalible = prefsBonusRemoveGiftAvalible;
            PrefsCenter.SaveGameBonusRemoveGiftUsed = prefsBonusRemoveGiftUsed;

            //SAVE GAME GAMEPLAY
            PrefsCenter.SaveGameCells = prefsCells;
            PrefsCenter.SaveGameHand = prefsHand;
            // Raising this flag makes the next StartANewGame take the load path.
            PrefsCenter.SaveGameUnfinishedGame = true;
        }
        /// <summary>
        /// Restores counters and bonus state, rebuilds grid cells at their saved slots, rebuilds
        /// the hand dominoes onto the stacks and deals them, then clears the save flag; it expects
        /// SetUpGrid and PrepareDeckHolders to have run.
        /// </summary>
        public void LoadGame()
        {
            int prefsMove = PrefsCenter.SaveGameMove;
            int prefsScore = PrefsCenter.SaveGameScore;
            int prefsBonusChangePrice = PrefsCenter.SaveGameBonusChangePrice;
            bool prefsBonusChangeGiftAvalible = PrefsCenter.SaveGameBonusChangeGiftAvalible;
            bool prefsBonusChangeGiftUsed = PrefsCenter.SaveGameBonusChangeGiftUsed;
            int prefsBonusRemovePrice = PrefsCenter.SaveGameBonusRemovePrice;
            bool prefsBonusRemoveGiftAvalible = PrefsCenter.SaveGameBonusRemoveGiftAvalible;
            bool prefsBonusRemoveGiftUsed = PrefsCenter.SaveGameBonusRemoveGiftUsed;
            string[] prefsCells = PrefsCenter.SaveGameCells;
            string[] prefsHand = PrefsCenter.SaveGameHand;

            // Restored through the managers' setters, the same ones SaveGame read from.
            GameManager.Instance.SetMovesCount(prefsMove);
            ScoreManager.Instance.SetScore(prefsScore);
            ScoreManager.Instance.SetBonusPrice(BonusType.ChangeBonus, prefsBonusChangePrice);
            ScoreManager.Instance.SetBonusGiftAvalible(BonusType.ChangeBonus, prefsBonusChangeGiftAvalible);
            ScoreManager.Instance.SetBonusGiftUsed(BonusType.ChangeBonus, prefsBonusChangeGiftUsed);
            ScoreManager.Instance.SetBonusPrice(BonusType.RemoveBonus, prefsBonusRemovePrice);
            ScoreManager.Instance.SetBonusGiftAvalible(BonusType.RemoveBonus, prefsBonusRemoveGiftAvalible);
            ScoreManager.Instance.SetBonusGiftUsed(BonusType.RemoveBonus, prefsBonusRemoveGiftUsed);

            //REBUILD CELLS
            for (int i = 0; i < prefsCells.Length; i++)
            {
                // Each entry is consumed left to right by cutting the front off with Substring:
                // one type letter, two sub-type characters, two column digits, two row digits.
                string _s = prefsCells[i];

                CellComplexType _cellComplexType;
                // Any letter other than S or B, including the leading zero of an empty entry, maps
                // to EMPTY.
                switch (_s[0].ToString())
                {
                    case "S":
                        _cellComplexType = CellComplexType.SIMPLE;
                        break;

                    case "B":
                        _cellComplexType = CellComplexType.BONUS;
                        break;

                    default:
                        _cellComplexType = CellComplexType.EMPTY;
                        break;
                }
                _s = _s.Substring(1);

                // Enum.Parse accepts either a member name or a numeric string, so "00" from an
                // empty entry parses to the member with value 0 rather than throwing.
                CellSubType _cellSubType = (CellSubType)Enum.Parse(typeof(CellSubType), _s.Substring(0, 2));
                _s = _s.Substring(2);

                int _lineX = 0;
                // A failed parse is only logged; the coordinate stays 0 and the entry carries on.
                bool result = int.TryParse(_s.Substring(0, 2), out _lineX);
                if (!result)
                {
                    Quasarlog.Log("String could not be parsed.");
                }
                _s = _s.Substring(2);

                int _lineY = 0;
                result = int.TryParse(_s.Substring(0, 2), out _lineY);
                if (!result)
                {
                    Quasarlog.Log("String could not be parsed.");
                }

                // The cell's look comes from CellContentHolder; the complex type switched on below
                // is the one in the returned params set, not the parsed letter.
                CellParamsSet _cellParams = CellContentHolder.Instance.GenerateParamsSetForNewCell(_cellComplexType, _cellSubType);

                switch (_cellParams.cellComplexType)
                {
                    case CellComplexType.EMPTY:
                        break;

                    case CellComplexType.SIMPLE:
                    case CellComplexType.BONUS:
                        // Entries whose coordinates match no slot are skipped silently.
                        Transform _cellBGObj = cellsBG.Find(a => a.GetComponent<CellBG>().lineX == _lineX && a.GetComponent<CellBG>().lineY == _lineY);
                        if (_cellBGObj != null)
                        {
                            CellBG _cellBG = _cellBGObj.GetComponent<CellBG>();
                            CreateCell(_cellParams, _cellBG);
                        }
                        break;
                }
            }

            // The hand is reset to all-empty slots so DealDominoes at the end refills every slot.
            if (handContainer != null)
                Destroy(handContainer.gameObject);
            handContainer = new GameObject("Hand").transform;
            handContainer.SetParent(gameplayObj.transform);

            dominoesHand = new List<GameObject>();
            for (int i = 0; i < numberOfStacks; i++)
            {
                dominoesHand.Add(null);
            }

            // Cleared rather than replaced; after the loop it holds only the non-empty saved hand
            // entries, in saved order.
            dominoesObjects.Clear();
            for (int i = 0; i < prefsHand.Length; i++)
            {
                string _s = prefsHand[i];

                // Empty slots are skipped, so the list is compacted: a saved hand [A, empty, C]
                // gives [A, C].
                if (_s == "0000000")
                    continue;

                // Dominoes are first created under dominoesContainer and moved onto a stack
                // further down.
                GameObject nextDominoGO = Instantiate(dominoPrefab, dominoesContainer);

                int _rotationIndex = 0;
                // Same left-to-right cutting as for cells: one rotation digit, then type letter
                // and two sub-type characters for each half.
                bool result = int.TryParse(_s.Substring(0, 1), out _rotationIndex);
                if (!result)
                {
                    Quasarlog.Log("String could not be parsed.");
                }
                _s = _s.Substring(1);

                CellComplexType _cell_1_complexType;
                switch (_s[0].ToString())
                {
                    case "S":
                        _cell_1_complexType = CellComplexType.SIMPLE;
                        break;

                    case "B":
                        _cell_1_complexType = CellComplexType.BONUS;
                        break;

                    default:
                        _cell_1_complexType = CellComplexType.EMPTY;
                        break;
                }
                _s = _s.Substring(1);

                CellSubType _cell_1_subType = (CellSubType)Enum.Parse(typeof(CellSubType), _s.Substring(0, 2));
                _s = _s.Substring(2);

                CellComplexType _cell_2_complexType;
                switch (_s[0].ToString())
                {
                    case "S":
                        _cell_2_complexType = CellComplexType.SIMPLE;
                        break;

                    case "B":
                        _cell_2_complexType = CellComplexType.BONUS;
                        break;

                    default:
                        _cell_2_complexType = CellComplexType.EMPTY;
                        break;
                }
                _s = _s.Substring(1);

                CellSubType _cell_2_subType = (CellSubType)Enum.Parse(typeof(CellSubType), _s.Substring(0, 2));

                CellParamsSet _cell_1_params = CellContentHolder.Instance.GenerateParamsSetForNewCell(_cell_1_complexType, _cell_1_subType);
                CellParamsSet _cell_2_params = CellContentHolder.Instance.GenerateParamsSetForNewCell(_cell_2_complexType, _cell_2_subType);

                Domino _domino = nextDominoGO.GetComponent<Domino>();
                _domino.OnPlaced += Domino_OnPlaced;
                _domino.OnDestroyed += Domino_OnDestroyed;

                // Halves are parented under rotationCenter, half a unit either side of it, so
                // Rotate turns the pair about its middle.
                GameObject _cell_1Go = Instantiate(_cell_1_params.cellPrefab, _domino.rotationCenter.gameObject.transform);
                _cell_1Go.transform.localPosition = new Vector3(-0.5f, 0, 0);
                DominoCell _cell_1 = _cell_1Go.GetComponent<DominoCell>();
                _cell_1.complexType = _cell_1_params.cellComplexType;
                _cell_1.subType = _cell_1_params.cellSubType;

                // Turns off sprite masking on every renderer in the half, so the domino is drawn
                // in full wherever it sits.
                foreach (var spriteRenderer in _cell_1.GetComponentsInChildren<SpriteRenderer>())
                {
                    spriteRenderer.maskInteraction = SpriteMaskInteraction.None;
                }

                nextDominoGO.GetComponent<Domino>().cell_1 = _cell_1;

                GameObject _cell_2Go = Instantiate(_cell_2_params.cellPrefab, _domino.rotationCenter.gameObject.transform);
                _cell_2Go.transform.localPosition = new Vector3(0.5f, 0, 0);
                DominoCell _cell_2 = _cell_2Go.GetComponent<DominoCell>();
                _cell_2.complexType = _cell_2_params.cellComplexType;
                _cell_2.subType = _cell_2_params.cellSubType;

                foreach (var spriteRenderer in _cell_2.GetComponentsInChildren<SpriteRenderer>())
                {
                    spriteRenderer.maskInteraction = SpriteMaskInteraction.None;
                }

                nextDominoGO.GetComponent<Domino>().cell_2 = _cell_2;

                // Restores the saved orientation; DealDominoes will later apply a new random
                // rotation when it deals this domino.
                _domino.Rotate(_rotationIndex);

                dominoesObjects.Add(nextDominoGO);
            }

            // Stacks are filled from the end of the list with index i % numberOfStacks. With [A,
            // C] and 3 stacks, C goes to stack 1 and A to stack 0, and those stacks feed hand
            // slots 1 and 0.
            for (int i = (dominoesObjects.Count - 1); i >= 0; i--)
            {
                int _cachedIndex = i % numberOfStacks;

                StackController stackController = stacks[_cachedIndex].GetComponent<StackController>();
                stackController.PutTopDomino(dominoesObjects[i]);

                dominoesObjects[i].transform.parent = stacks[_cachedIndex];
                // Placed at the stack's world position and scaled to hand size before dealing.
                dominoesObjects[i].transform.position = stacks[_cachedIndex].position;
                dominoesObjects[i].transform.localScale = new Vector3(diceStackScale, diceStackScale, 1f);
            }

            //DEAL DOMINOES
            DealDominoes(false);
            // false stops DealDominoes from building a new deck, so only the rebuilt dominoes are
            // dealt; the save flag is then cleared.
            RemoveSavedGame();
        }

        /// <summary>
        /// Clears only the flag; the stored strings stay in PrefsCenter.
        /// </summary>
        public void RemoveSavedGame()
        {
            PrefsCenter.SaveGameUnfinishedGame = false;
        }

        /// <summary>
        /// Recreates the container for undealt dominoes and one stack object per hand slot with a
        /// StackController.
        /// </summary>
        void PrepareDeckHolders()
        {
            if (dominoesContainer != null)
                Destroy(dominoesContainer.gameObject);
            dominoesContainer = new GameObject("Dominoes").transform;
            dominoesContainer.SetParent(gameplayObj.transform);
            // Dealt dominoes start their tween from this container position, 0.667 screen heights
            // below world zero.
            dominoesContainer.position = new Vector3(0, -0.667f * screenRect.height);

            // Old stacks and their dominoes are destroyed before new ones are made, so a restart
            // starts with empty stacks.
            foreach (var stack in stacks)
            {
                Destroy(stack.gameObject);
            }

            stacks = new List<Transform>();
            for (int i = 0; i < numberOfStacks; i++)
            {
                Transform stack = new GameObject("Stack" + i).transform;
                stack.SetParent(dominoesContainer);
                stack.gameObject.AddComponent<StackController>();
                // Each stack sits two units below its hand slot; this needs SetUpLevelBounds to
                // have moved the hand slots first.
                stack.position = handBGs[i].position;
                stack.position -= new Vector3(0f, 2f);

                stacks.Add(stack);
            }
        }
        /// <summary>
        /// Builds a complete deck of numberOfDecks sets from CellContentHolder in one go, shuffles
        /// it and spreads it over the stacks; halves are parented directly to the domino object.
        /// </summary>
        void CreateFullDeck(int numberOfDecks = 3)
        {
            PrepareDeckHolders();

            // This parameter shadows the numberOfDecks field, so the inspector value is not used
            // here; the default is 3.
            Deck newDeck = CellContentHolder.Instance.BuildNewFullDeck(numberOfDecks);

            dominoesObjects = new List<GameObject>();
            foreach (DominoContent dominoCont in newDeck.dominoesContent)
            {
                GameObject nextDominoGo = Instantiate(dominoPrefab, dominoesContainer);
                Domino d = nextDominoGo.GetComponent<Domino>();
                d.OnPlaced += Domino_OnPlaced;
                d.OnDestroyed += Domino_OnDestroyed;

                GameObject cell_1Go = Instantiate(dominoCont.cellParams_1.cellPrefab, d.gameObject.transform);
                cell_1Go.transform.localPosition = new Vector3(-0.5f, 0, 0);
                DominoCell cell_1 = cell_1Go.GetComponent<DominoCell>();
                cell_1.complexType = dominoCont.cellParams_1.cellComplexType;
                cell_1.subType = dominoCont.cellParams_1.cellSubType;
                foreach (var spriteRenderer in cell_1.GetComponentsInChildren<SpriteRenderer>())
                {
                    spriteRenderer.maskInteraction = SpriteMaskInteraction.None;
                }

                nextDominoGo.GetComponent<Domino>().cell_1 = cell_1;

                GameObject cell_2Go = Instantiate(dominoCont.cellParams_2.cellPrefab, d.gameObject.transform);
                cell_2Go.transform.localPosition = new Vector3(0.5f, 0, 0);
                DominoCell cell_2 = cell_2Go.GetComponent<DominoCell>();
                cell_2.complexType = dominoCont.cellParams_2.cellComplexType;
                cell_2.subType = dominoCont.cellParams_2.cellSubType;
                foreach (var spriteRenderer in cell_2.GetComponentsInChildren<SpriteRenderer>())
                {
                    spriteRenderer.maskInteraction = SpriteMaskInteraction.None;
                }

                nextDominoGo.GetComponent<Domino>().cell_2 = cell_2;

                dominoesObjects.Add(nextDominoGo);
            }

            // DataUtils.Shuffle reorders the list, and the loop below then deals round robin: 7
            // dominoes over 3 stacks give stack 0 three and stacks 1 and 2 two each.
            DataUtils.Shuffle(dominoesObjects);

            for (int i = 0; i < dominoesObjects.Count; i++)
            {
                int _cachedIndex = i % numberOfStacks;

                StackController stackController = stacks[_cachedIndex].GetComponent<StackController>();
                stackController.PutTopDomino(dominoesObjects[i]);

                dominoesObjects[i].transform.parent = stacks[_cachedIndex];
                dominoesObjects[i].transform.position = stacks[_cachedIndex].position;
                dominoesObjects[i].transform.localScale = new Vector3(diceStackScale, diceStackScale, 1f);
            }
        }

        /// <summary>
        /// Only prepares empty stacks; dominoes are added one deck per deal by
        /// IncrementOneMoveDeck.
        /// </summary>
        void CreateOneMoveDeck()
        {
            PrepareDeckHolders();
        }
        /// <summary>
        /// Asks CellContentHolder for one more small deck and distributes its shuffled dominoes
        /// round robin onto the stacks; called by DealDominoes before each refill of the hand.
        /// </summary>
        void IncrementOneMoveDeck()
        {
            // Replaces dominoesObjects with the new deck's dominoes; dominoes already on the
            // stacks stay there but are no longer in this list.
            Deck newDeck = CellContentHolder.Instance.BuildNewOneMoveDeck(1);

            dominoesObjects = new List<GameObject>();
            foreach (DominoContent dominoCont in newDeck.dominoesContent)
            {
                GameObject nextDominoGo = Instantiate(dominoPrefab, dominoesContainer);
                Domino d = nextDominoGo.GetComponent<Domino>();
                d.OnPlaced += Domino_OnPlaced;
                d.OnDestroyed += Domino_OnDestroyed;

                // Halves go under rotationCenter here, as in LoadGame, so Rotate turns the pair
                // about its middle.
                GameObject cell_1Go = Instantiate(dominoCont.cellParams_1.cellPrefab, d.rotationCenter.gameObject.transform);
                cell_1Go.transform.localPosition = new Vector3(-0.5f, 0, 0);
                DominoCell cell_1 = cell_1Go.GetComponent<DominoCell>();
                cell_1.complexType = dominoCont.cellParams_1.cellComplexType;
                cell_1.subType = dominoCont.cellParams_1.cellSubType;
                foreach (var spriteRenderer in cell_1.GetComponentsInChildren<SpriteRenderer>())
                {
                    spriteRenderer.maskInteraction = SpriteMaskInteraction.None;
                }

                nextDominoGo.GetComponent<Domino>().cell_1 = cell_1;

                GameObject cell_2Go = Instantiate(dominoCont.cellParams_2.cellPrefab, d.rotationCenter.gameObject.transform);
                cell_2Go.transform.localPosition = new Vector3(0.5f, 0, 0);
                DominoCell cell_2 = cell_2Go.GetComponent<DominoCell>();
                cell_2.complexType = dominoCont.cellParams_2.cellComplexType;
                cell_2.subType = dominoCont.cellParams_2.cellSubType;
                foreach (var spriteRenderer in cell_2.GetComponentsInChildren<SpriteRenderer>())
                {
                    spriteRenderer.maskInteraction = SpriteMaskInteraction.None;
                }

                nextDominoGo.GetComponent<Domino>().cell_2 = cell_2;

                dominoesObjects.Add(nextDominoGo);
            }

            // Shuffled before dealing, so which stack a domino ends up on depends on the shuffle,
            // not on deck order.
            DataUtils.Shuffle(dominoesObjects);

            for (int i = 0; i < dominoesObjects.Count; i++)
            {
                int _cachedIndex = i % numberOfStacks;

                StackController stackController = stacks[_cachedIndex].GetComponent<StackController>();
                stackController.PutTopDomino(dominoesObjects[i]);

                dominoesObjects[i].transform.parent = stacks[_cachedIndex];
                dominoesObjects[i].transform.position = stacks[_cachedIndex].position;
                dominoesObjects[i].transform.localScale = new Vector3(diceStackScale, diceStackScale, 1f);
            }
        }

        /// <summary>
        /// Starts a turn: the bonus buttons are refreshed, the turn is marked in progress, the
        /// counter rises and the state changes before the coroutine runs.
        /// </summary>
        void NextTurn()
        {
            RefreshBonusButtons();

            // Set before the state change so UpdateState, handling WaitingForMoveEnd, does not
            // switch straight back to Playing.
            moveInProgress = true;
            movesCounter += 1;

            GameManager.Instance.ChangeState(GameplayState.WaitingForMoveEnd);
            ScoreManager.Instance.UpdateAllStats();

            // Every caller reaches the resolution through here, including placing a domino, the
            // bonus coroutines and the ad path.
            StartCoroutine(NextTurnCoroutine());
        }

        /// <summary>
        /// Resolves the board step by step, then deals, then decides between game over and Playing;
        /// the combo multiplier counts how many match or special steps fired during this turn.
        /// </summary>
        IEnumerator NextTurnCoroutine()
        {
            bool moveRoutineInProgress = true;
            ScoreManager.Instance.ResetComboMultiplicator();

            // Each pass runs at most one kind of step, in priority order moves, then chains, then
            // specials, and the loop ends on the first pass where none applied. Example: a
            // placement makes a chain, the match leaves gaps, the next pass shifts cells, the pass
            // after that finds no chain or special and ends the loop.
            while (moveRoutineInProgress)
            {
                bool canMoveCells = false;
                // CalculateMove also relinks cells to their new slots, so the tweens started by
                // MoveCells only have to catch up visually.
                canMoveCells = CalculateMove();

                if (canMoveCells)
                {
                    float moveTime = MoveCells();
                    // Waits for the longest move tween plus a small margin so the next chain
                    // search sees cells in their settled places.
                    yield return new WaitForSeconds(moveTime + 0.01f);
                }

                bool combosFound = false;
                if (!canMoveCells)
                {
                    // Chains are only searched once cells are settled, so a match never uses a
                    // cell that is still moving.
                    combosFound = FindChains();
                    if (combosFound)
                    {
                        // Each match step raises the multiplier by one, so chained reactions in
                        // one turn score higher.
                        ScoreManager.Instance.AddComboMultiplicator(1);
                        MatchManager.Instance.Match();
                        yield return new WaitForSeconds(MatchManager.Instance.matchTime + 0.01f);
                    }
                }

                bool specialsFound = false;
                if (!canMoveCells && !combosFound)
                {
                    // Special cells fire only on a pass with no move and no chain, so normal
                    // matches are all resolved first.
                    specialsFound = ActivateSpecialCells();
                    if (specialsFound)
                    {
                        ScoreManager.Instance.AddComboMultiplicator(1);
                        MatchManager.Instance.Match();
                        yield return new WaitForSeconds(MatchManager.Instance.matchTime + 0.01f);
                    }
                }

                // Any step that fired may have opened gaps or new matches, so another pass
                // follows.
                if (canMoveCells || combosFound || specialsFound)
                {
                    moveRoutineInProgress = true;
                }
                else
                {
                    moveRoutineInProgress = false;
                }
            }

            // Both flags are cleared once per turn after resolving, so they only describe what
            // happened during this turn.
            ClearJustPlacedFlags();
            ClearJustMovedFlags();

            // Gives an extra second when ShowComboMultiplicator returns true, before the hand is
            // dealt.
            if (ScoreManager.Instance.ShowComboMultiplicator())
            {
                yield return new WaitForSeconds(1);
            }


            // Returns 0 and deals nothing if any hand domino is still in a slot.
            float dealTime = DealDominoes();
            yield return new WaitForSeconds(dealTime + 0.01f);

            RefreshBonusButtons();

            // Clearing the saved game here, before switching to Playing, lets UpdateState write a
            // fresh save for the new position.
            if (PrefsCenter.SaveGameUnfinishedGame)
                GameManager.Instance.RemoveSavedGame();

            // The loss test runs after the deal, on the settled board.
            if (CheckLoose())
            {
                GameOver();
            }
            else
            {
                GameManager.Instance.ChangeState(GameplayState.Playing);
            }

            // Cleared last, after the state change, so any UpdateState triggered by that change
            // still sees the turn as running.
            moveInProgress = false;
            yield return null;
        }

        /// <summary>
        /// Refills the hand only when every slot is empty: optionally adds one new deck to the
        /// stacks, then moves the top domino of stack i into slot i with a staggered tween, and
        /// returns how long the deal animation lasts.
        /// </summary>
        float DealDominoes(bool incrementDeck = true)
        {
            float maxWaitTime = 0;

            // Any occupied slot returns 0 at once, so a partly used hand is never topped up and no
            // new deck is built.
            for (int i = 0; i < numberOfStacks; i++)
            {
                GameObject dominoGO = dominoesHand[i];
                if (dominoGO != null)
                    return maxWaitTime;
            }

            // LoadGame passes false because the saved dominoes are already on the stacks.
            if (incrementDeck)
                IncrementOneMoveDeck();

            // A stack with no dominoes leaves its slot null, so a following turn will reach the
            // refill again.
            for (int i = 0; i < numberOfStacks; i++)
            {
                GameObject dominoGO = dominoesHand[i];
                if (dominoGO == null)
                {
                    StackController stackController = stacks[i].GetComponent<StackController>();
                    if (stackController.GetDominoesCount() > 0)
                    {
                        GameObject domGo = stackController.GetTopDomino();

                        dominoesHand[i] = domGo;
                        dominoGO = dominoesHand[i];

                        dominoGO.transform.parent = handContainer;
                        // Every dealt domino starts at the container position, not at its stack,
                        // and tweens from there to its slot.
                        dominoGO.transform.position = dominoesContainer.position;

                        // Slot i starts i * dealTimeDelay later, giving a left-to-right deal.
                        CurveTweenManager.Instance.AddObject(dominoGO.transform, handBGs[i].position, dealTime, dealTimeDelay * i, "OutSine", false, false);

                        // With dealTime 0.6, delay 0.2 and 3 slots, the last domino arrives at 0.6
                        // + 0.4 = 1.0 seconds, and that is returned.
                        maxWaitTime = Mathf.Max(maxWaitTime, dealTime + dealTimeDelay * i);

                        Domino domElement = dominoGO.GetComponent<Domino>();
                        // Random.Range with integer bounds excludes the upper one, so the rotation
                        // index is 0 to 3.
                        if (domElement != null)
                            domElement.Rotate(UnityEngine.Random.Range(0, 4));
                    }
                }
            }

            return maxWaitTime;
        }

        /// <summary>
        /// Computes for every cell how many slots it must shift toward higher lineY to close empty
        /// slots in its column, relinks each cell to its target slot and reports whether any cell
        /// moves.
        /// </summary>
        bool CalculateMove()
        {
            bool canMoveCells = false;
            foreach (var column in cellsBGColumns)
            {
                // Each column is walked from its top row (highest lineY) down, counting empty
                // slots passed so far; an occupied slot gets that count as its move.
                int offSet = 0;
                for (int r = column.Count - 1; r >= 0; r--)
                {
                    CellBG cellBGScript = column[r].GetComponent<CellBG>();

                    if (cellBGScript.isOccupied)
                    {
                        // Example with 6 rows: rows 5 and 3 empty, rows 4 and 2 filled. Row 4 gets
                        // 1 and moves to row 5; row 2 gets 2 and moves to row 4.
                        cellBGScript.cellObject.movesToMake = offSet;

                        if (offSet > 0)
                        {
                            canMoveCells = true;
                        }
                    }
                    else
                    {
                        offSet += 1;
                    }
                }
            }

            // Relinking also runs top row first, so the upper cell leaves its slot before a lower
            // cell claims it; going bottom up, the upper cell's relink would clear the lower
            // cell's fresh link.
            foreach (var column in cellsBGColumns)
            {
                for (int r = column.Count - 1; r >= 0; r--)
                {
                    CellBG cellBGScript = column[r].GetComponent<CellBG>();

                    if (cellBGScript.isOccupied)
                    {
                        ReLinkCell(cellBGScript.cellObject);
                    }
                }
            }

            return canMoveCells;
        }

        /// <summary>
        /// Returns true, meaning the game is lost, when no empty slot has an empty orthogonal
        /// neighbour, so no pair of adjacent free slots exists for a two-cell domino.
        /// </summary>
        bool CheckLoose()
        {
            bool canMove = false;

            // Reads the slots from the container's children and uses the neighbour links set up in
            // SetUpGrid.
            CellBG[] bgs = gridBGContainer.GetComponentsInChildren<CellBG>();

            foreach (var bg in bgs)
            {
                // Example: on a full board except for two free slots side by side, the first of
                // them finds its free neighbour and the game goes on; two isolated free slots end
                // it.
                if (!bg.isOccupied)
                {
                    if (bg.cellBGTop != null)
                    {
                        if (!bg.cellBGTop.isOccupied)
                        {
                            canMove = true;
                            break;
                        }
                    }

                    if (bg.cellBGRight != null)
                    {
                        if (!bg.cellBGRight.isOccupied)
                        {
                            canMove = true;
                            break;
                        }
                    }

                    if (bg.cellBGBottom != null)
                    {
                        if (!bg.cellBGBottom.isOccupied)
                        {
                            canMove = true;
                            break;
                        }
                    }

                    if (bg.cellBGLeft != null)
                    {
                        if (!bg.cellBGLeft.isOccupied)
                        {
                            canMove = true;
                            break;
                        }
                    }
                }
            }


            return !canMove;
        }

        /// <summary>
        /// Looks only at cells whose row equals movesCounter or movesCounter + 1, and returns false
        /// if any of them has the EMPTY sub-type.
        /// </summary>
        bool CheckCanMoveGrid()
        {
            bool canMove = true;

            List<Transform> cGrid = cells.FindAll(x => x.GetComponent<Cell>().lineY == movesCounter || x.GetComponent<Cell>().lineY == movesCounter + 1);
            foreach (var c in cGrid)
            {
                Cell cScript = c.GetComponent<Cell>();
                if (cScript.subType == CellSubType.EMPTY)
                {
                    canMove = false;
                    break;
                }
            }

            return canMove;
        }

        /// <summary>
        /// Calls UpdateSorting on every domino still in the hand; UpdateState runs it on every
        /// state change.
        /// </summary>
        void UpdateDominoesSorting()
        {
            foreach (var dom in dominoesHand)
            {
                if (dom != null)
                {
                    Domino domScript = dom.GetComponent<Domino>();
                    if (domScript != null)
                    {
                        domScript.UpdateSorting();
                    }
                }
            }
        }
        /// <summary>
        /// Starts a linear tween for every cell to its holder's position and returns the longest
        /// tween time so the caller can wait for it.
        /// </summary>
        float MoveCells()
        {
            float maxDelayTime = 0;
            ClearJustMovedFlags();

            foreach (var cell in cells)
            {
                Cell cScript = cell.GetComponent<Cell>();
                if (cScript != null)
                {
                    Vector3 movePosition = cScript.holder.transform.position;
                    // Time is proportional to rows travelled: with 6 rows and gridMoveTime 0.5, a
                    // 5-row move takes 0.5 seconds and a 1-row move 0.1.
                    float moveTime = (float)cScript.movesToMake / (numberOfVisibleRows - 1);

                    if (maxDelayTime < gridMoveTime * moveTime)
                        maxDelayTime = gridMoveTime * moveTime;

                    // Cells with no move still get a zero-length tween to their own slot, which
                    // snaps them onto it.
                    CurveTweenManager.Instance.AddObject(cell, movePosition, gridMoveTime * moveTime, 0f, "Linear", false, false);

                    if (cScript.movesToMake > 0)
                        cScript.justMoved = true;
                }

                cScript.movesToMake = 0;
            }

            return maxDelayTime;
        }

        /// <summary>
        /// Looks for connected groups of at least chainLength cells of one value, trying values 1
        /// to 6 in order, hands the accepted groups to MatchManager and stops after the first value
        /// that produced any.
        /// </summary>
        bool FindChains()
        {
            bool findedChain = false;

            // Only one value is matched per call; if 2s and 5s both form chains, the 2s match now
            // and the 5s are found on the next pass of the turn loop.
            for (int i = 1; i <= 6; i++)
            {
                CellSubType cType = CellSubType.S1;
                switch (i)
                {
                    case 1:
                        cType = CellSubType.S1;
                        break;
                    case 2:
                        cType = CellSubType.S2;
                        break;
                    case 3:
                        cType = CellSubType.S3;
                        break;
                    case 4:
                        cType = CellSubType.S4;
                        break;
                    case 5:
                        cType = CellSubType.S5;
                        break;
                    case 6:
                        cType = CellSubType.S6;
                        break;
                    default:
                        break;
                }

                // The lookup and the flags are rebuilt for every value, so nothing from a previous
                // value's search carries over.
                checkGamefield = new CellBG[numberOfColumns, numberOfVisibleRows];

                CellBG[] cNs = gridBGContainer.GetComponentsInChildren<CellBG>();
                foreach (var c in cNs)
                {
                    c.flagChecked = false;
                    c.flagMerge = false;
                    checkGamefield[c.lineX, c.lineY] = c;
                }

                // Both the comparator and MatchManager are reset per value, so only groups of the
                // value that finally matches are handed on.
                CellBGGroupComparator.GetInstance().Reset();
                MatchManager.Instance.Reset();

                MatchManager.Instance.matchTime = matchTimeSimple;

                // Repeats the full scan while FindConcurentGroups returns true; each round
                // registers the matchable groups and resets the comparator.
                bool groupsReCheck = true;
                while (groupsReCheck)
                {
                    for (int i1 = 0; i1 < checkGamefield.GetLength(0); i1++)
                    {
                        for (int j = 0; j < checkGamefield.GetLength(1); j++)
                        {
                            if (checkGamefield[i1, j] != null)
                            {
                                chainCurrent = new List<CellBG>();
                                CellComplexType checkComplexType = checkGamefield[i1, j].GetComplexType();
                                CellSubType checkSubType = checkGamefield[i1, j].GetSubType();

                                // A fill starts only from a non-bonus cell of the current value,
                                // but CheckNeighbours compares sub-types only, so bonus cells with
                                // that sub-type can join the group.
                                if (checkComplexType != CellComplexType.BONUS && checkSubType != CellSubType.EMPTY && checkSubType == cType)
                                {
                                    CheckNeighbours(checkGamefield[i1, j], checkComplexType, checkSubType);

                                    // Example with chainLength 3: three S2 cells in an L shape
                                    // touching orthogonally give a chain of 3 and become one
                                    // group; two touching S2 cells are ignored.
                                    if (chainCurrent.Count >= chainLength)
                                    {
                                        CellBGGroup cGroup = new CellBGGroup();
                                        foreach (var cellBG in chainCurrent)
                                        {
                                            cGroup.AddTile(cellBG);
                                        }
                                        CellBGGroupComparator.Instance.AddGroup(cGroup);
                                    }

                                    // Bonus cells are unmarked after each fill, so one bonus cell
                                    // can be counted by several separate groups, while ordinary
                                    // cells stay marked and belong to one group only.
                                    foreach (var cellBG in cNs)
                                    {
                                        if (cellBG.GetComplexType() == CellComplexType.BONUS)
                                            cellBG.flagChecked = false;
                                    }
                                }
                            }
                        }
                    }

                    // The comparator decides from the registered groups whether another round is
                    // needed; all marks are cleared before the next round.
                    groupsReCheck = CellBGGroupComparator.Instance.FindConcurentGroups();

                    foreach (var cellBG in cNs)
                    {
                        cellBG.flagChecked = false;
                    }

                    // Only groups the comparator flagged matchable are passed to MatchManager.
                    foreach (var cellBGGroup in CellBGGroupComparator.Instance.CellBGGroups)
                    {
                        if (cellBGGroup.matchable)
                        {
                            MatchManager.Instance.AddMatchGroup(cellBGGroup);
                            findedChain = true;
                        }
                    }

                    CellBGGroupComparator.Instance.Reset();
                }

                // Leaves the value loop as soon as one value matched, so MatchManager holds only
                // that value's groups.
                if (findedChain)
                    break;
            }
            CellBGGroupComparator.Instance.Reset();
            return findedChain;
        }

        /// <summary>
        /// Recursive flood fill: adds the tile to chainCurrent and visits its four neighbours
        /// whenever the tile's sub-type equals the one searched for.
        /// </summary>
        void CheckNeighbours(CellBG currentTile, CellComplexType checkComplexType, CellSubType checkSubType)
        {
            if (currentTile == null)
            {
                return;
            }

            // Marked tiles end the recursion, so each tile joins the current chain at most once
            // and the fill cannot loop.
            if (currentTile.flagChecked)
            {
                return;
            }

            // Tiles with flagMerge are skipped; FindChains clears this flag per value but does not
            // set it.
            if (currentTile.flagMerge)
            {
                return;
            }

            // The tile is marked before recursing, so neighbours reached again through another
            // path stop at the flagChecked test.
            if (currentTile.GetSubType() == checkSubType)
            {
                checkGamefield[currentTile.lineX, currentTile.lineY].flagChecked = true;
                chainCurrent.Add(checkGamefield[currentTile.lineX, currentTile.lineY]);

                // Bounds come from checkGamefield's dimensions, so edge tiles skip the missing
                // side.
                if (currentTile.lineY > 0)
                    CheckNeighbours(checkGamefield[currentTile.lineX, currentTile.lineY - 1], checkComplexType, checkSubType);
                if (currentTile.lineX < checkGamefield.GetLength(0) - 1)
                    CheckNeighbours(checkGamefield[currentTile.lineX + 1, currentTile.lineY], checkComplexType, checkSubType);
                if (currentTile.lineY < checkGamefield.GetLength(1) - 1)
                    CheckNeighbours(checkGamefield[currentTile.lineX, currentTile.lineY + 1], checkComplexType, checkSubType);
                if (currentTile.lineX > 0)
                    CheckNeighbours(checkGamefield[currentTile.lineX - 1, currentTile.lineY], checkComplexType, checkSubType);
            }
        }

        /// <summary>
        /// Clears justMoved on every cell; MoveCells calls it first so the flag only marks cells
        /// moved by the latest step.
        /// </summary>
        void ClearJustMovedFlags()
        {
            foreach (var cell in cells)
            {
                Cell cScript = cell.GetComponent<Cell>();
                if (cScript != null)
                {
                    cScript.justMoved = false;
                }
            }
        }

        /// <summary>
        /// Clears justPlaced on every cell once the turn has resolved.
        /// </summary>
        void ClearJustPlacedFlags()
        {
            foreach (var cell in cells)
            {
                Cell cScript = cell.GetComponent<Cell>();
                if (cScript != null)
                {
                    cScript.justPlaced = false;
                }
            }
        }
        /// <summary>
        /// Builds one match group per RD cell holding that cell and every other cell in the same
        /// row, gives them all to MatchManager and switches the match time to the special timing.
        /// </summary>
        bool ActivateSpecialCells()
        {
            bool findedSpecial = false;
            List<Cell> specialCells = new List<Cell>();

            foreach (Transform cell in cells)
            {
                Cell cScript = cell.GetComponent<Cell>();
                // Collected first so the row groups below can scan the full cells list without
                // changing it.
                if (cScript != null && cScript.subType == CellSubType.RD)
                {
                    specialCells.Add(cScript);
                }
            }

            List<CellBGGroup> groups = new List<CellBGGroup>();
            List<Cell> tempList = new List<Cell>();
            foreach (var specialCell in specialCells)
            {
                if (specialCell.subType == CellSubType.RD)
                {
                    // The group is marked matchable and anchored on the special cell directly,
                    // with no comparator round involved.
                    CellBGGroup newGroup = new CellBGGroup();

                    newGroup.AddTile(specialCell.holder);
                    newGroup.dirtyFlag = false;
                    newGroup.matchable = true;
                    newGroup.anchorTile = specialCell.holder;

                    foreach (var cell in cells)
                    {
                        Cell cScript = cell.GetComponent<Cell>();
                        if (cScript != null)
                        {
                            // Only the row is compared, so every cell in that row joins, whatever
                            // its value or type. Two RD cells in one row give two groups that
                            // overlap.
                            if (cScript != specialCell && cScript.lineY == specialCell.lineY)
                            {
                                newGroup.AddTile(cScript.holder);
                            }
                        }
                    }

                    groups.Add(newGroup);
                }
            }

            // Reset even when there are no special cells, so no groups from an earlier step are
            // left in MatchManager.
            MatchManager.Instance.Reset();
            foreach (var cellsGroup in groups)
            {
                MatchManager.Instance.AddMatchGroup(cellsGroup);
            }

            if (groups.Count > 0)
            {
                MatchManager.Instance.matchTime = matchTimeSpecial;
                findedSpecial = true;
            }

            return findedSpecial;
        }

        /// <summary>
        /// Starts a shrink-to-zero tween for every occupied slot flagged for destruction and
        /// returns the tween length if any slot was flagged, else 0.
        /// </summary>
        float DestroyCellsActivate()
        {
            float destroyTime = 0;

            foreach (Transform cell in cellsBG)
            {
                CellBG cBG = cell.GetComponent<CellBG>();

                if (cBG != null)
                {
                    if (cBG.cellObject != null)
                    {
                        if (cBG.flagDestroy)
                        {
                            // The local shadows the field; this.destroyTime is the configured
                            // length, and every flagged cell uses it.
                            if (destroyTime < this.destroyTime)
                            {
                                destroyTime = this.destroyTime;
                            }
                            CurveTweenScaleManager.Instance.AddObject(cBG.cellObject.transform, Vector3.zero, this.destroyTime, 0f, "InElastic", false, false);
                        }
                    }
                }
            }
            return destroyTime;
        }

        /// <summary>
        /// Second half of the removal, run once the shrink tweens are done: each flagged slot is
        /// reset and its cell destroyed.
        /// </summary>
        void DestroyCellsClear()
        {
            foreach (Transform cell in cellsBG)
            {
                CellBG cBG = cell.GetComponent<CellBG>();

                if (cBG != null)
                {
                    if (cBG.cellObject != null)
                    {
                        if (cBG.flagDestroy)
                        {
                            // The cell is held in a local before ResetCellBG runs, so it can still
                            // be destroyed after the slot is reset.
                            Cell cellObject = cBG.cellObject;
                            cBG.ResetCellBG();
                            cellObject.DestroyCell(0f);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the per-game turn counter.
        /// </summary>
        public int GetMinimalGridY()
        {
            return movesCounter;
        }

        public float GetDiceGridScale()
        {
            return diceGridScale;
        }
        public float GetDiceStackScale()
        {
            return diceStackScale;
        }
        public Rect GetScreenRect()
        {
            return screenRect;
        }
        public Vector2 GetGridVisibleSize()
        {
            return new Vector2(gridWidth, gridHeight);
        }

        public Vector3 GetBackgroundPosition()
        {
            return background.transform.position;
        }
        /// <summary>
        /// A rectangle of the visible grid size centred on the background sprite.
        /// </summary>
        public Rect GetBackgroundRect()
        {
            Rect returnRect = new Rect(background.transform.position.x - gridWidth / 2f, background.transform.position.y - gridHeight / 2f, gridWidth, gridHeight);
            return returnRect;
        }

        /// <summary>
        /// Returns the highest value from 2 to 6 found on the board, but never less than max(1,
        /// lowerCellsValue). Example: lowerCellsValue 3 and an S5 somewhere give 5; a board of only
        /// S1 and S2 gives 3.
        /// </summary>
        public int GetMaxCellValue()
        {
            int maxValue = Mathf.Max(1, lowerCellsValue);
            foreach (Transform cell in cells)
            {
                Cell c = cell.GetComponent<Cell>();

                if (c != null)
                {
                    switch (c.subType)
                    {
                        case CellSubType.S2:
                            if (maxValue < 2)
                                maxValue = 2;
                            break;
                        case CellSubType.S3:
                            if (maxValue < 3)
                                maxValue = 3;
                            break;
                        case CellSubType.S4:
                            if (maxValue < 4)
                                maxValue = 4;
                            break;
                        case CellSubType.S5:
                            if (maxValue < 5)
                                maxValue = 5;
                            break;
                        case CellSubType.S6:
                            if (maxValue < 6)
                                maxValue = 6;
                            break;
                        default:
                            break;
                    }
                }
            }

            return maxValue;
        }

        public BonusType GetCurrentBonus()
        {
            return currentBonus;
        }

        public float GetMatchScale()
        {
            return matchScale;
        }

        /// <summary>
        /// Stores the flag only; nothing in this class reads it back.
        /// </summary>
        public void SetGridMoveFinished(bool newBool)
        {
            cellsMoveFinished = newBool;
        }

        public void SetMinimalGridY(int newValue)
        {
            movesCounter = newValue;
        }
        /// <summary>
        /// Clears the attracting state on every background slot.
        /// </summary>
        public void ResetCellsBGAttraction()
        {
            foreach (var cellBG in cellsBG)
            {
                CellBG _cellBGScript = cellBG.GetComponent<CellBG>();
                if (_cellBGScript != null)
                    _cellBGScript.ChangeAttractingState(false);
            }
        }

        /// <summary>
        /// Raised by a hand domino when it is placed: its slot is emptied, it leaves the domino
        /// list and a new turn starts.
        /// </summary>
        void Domino_OnPlaced(MonoBehaviour sender)
        {
            int index = dominoesHand.FindIndex(a => a == sender.gameObject);
            // FindIndex returns -1 when the sender is not in the hand, and indexing with that
            // throws.
            dominoesHand[index] = null;

            dominoesObjects.Remove(sender.gameObject);

            NextTurn();
        }

        /// <summary>
        /// Empties the slot of a destroyed hand domino without starting a turn; the change bonus
        /// relies on a separate NextTurn.
        /// </summary>
        void Domino_OnDestroyed(MonoBehaviour sender)
        {
            int index = dominoesHand.FindIndex(a => a == sender.gameObject);
            dominoesHand[index] = null;

            dominoesObjects.Remove(sender.gameObject);
        }

        /// <summary>
        /// Places a cell on a background slot: with a prefab it creates a holder from
        /// gridCellPrefab at the slot's position and scale, puts the content prefab inside it and
        /// links cell and slot both ways; without a prefab it resets the slot.
        /// </summary>
        public void CreateCell(CellParamsSet paramsSet, CellBG cellBG)
        {
            if (paramsSet.cellPrefab != null)
            {
                GameObject nC = Instantiate(gridCellPrefab, cellContainer);
                nC.transform.localScale = cellBG.transform.localScale;
                nC.transform.position = cellBG.transform.position;

                Cell nCScript = nC.GetComponent<Cell>();
                // The handler keeps the cells list in step with destruction, which
                // RemoveBonusCoroutine's count comparison relies on.
                nCScript.BeforeDestroy += Cell_BeforeDestroy;

                GameObject cellObject = Instantiate(paramsSet.cellPrefab, nC.transform);
                // The slot is marked occupied at once, so CalculateMove and CheckLoose see the new
                // cell before any animation.
                cellBG.isOccupied = true;
                cellBG.cellObject = nCScript;
                nCScript.holder = cellBG;
                nCScript.complexType = paramsSet.cellComplexType;
                nCScript.subType = paramsSet.cellSubType;
                nCScript.lineX = cellBG.lineX;
                nCScript.lineY = cellBG.lineY;

                cells.Add(nC.transform);
            }
            else
            {
                // With no prefab the slot is reset and no cell is added.
                cellBG.ResetCellBG();
            }
        }

        /// <summary>
        /// Removes the cell from the roster that turns, saves and bonuses walk.
        /// </summary>
        public void Cell_BeforeDestroy(Cell c)
        {
            cells.Remove(c.transform);
        }

        /// <summary>
        /// Linear search over all slots; returns null for coordinates outside the grid.
        /// </summary>
        public CellBG GetCellBGFromPosition(int x, int y)
        {
            Transform cellObj = cellsBG.Find(a => a.GetComponent<CellBG>().lineX == x && a.GetComponent<CellBG>().lineY == y);
            if (cellObj != null)
            {
                return cellObj.GetComponent<CellBG>();
            }
            return null;
        }

        /// <summary>
        /// Moves a cell's link movesToMake rows up its column; only the links change, and MoveCells
        /// moves the object afterwards.
        /// </summary>
        public void ReLinkCell(Cell c)
        {
            if (c.movesToMake != 0)
            {
                CellBG newHolder = GetCellBGFromPosition(c.lineX, c.lineY + c.movesToMake);
                // A target outside the grid leaves the cell and both slots unchanged.
                if (newHolder == null)
                    return;

                // The old slot is cleared before the new one is claimed; CalculateMove's top-down
                // order keeps this from clearing a slot another cell has just taken.
                c.holder.isOccupied = false;
                c.holder.cellObject = null;
                newHolder.isOccupied = true;
                newHolder.cellObject = c;
                c.holder = newHolder;
                c.lineX = c.holder.lineX;
                c.lineY = c.holder.lineY;
            }
        }

        /// <summary>
        /// Centre of grid slot (x, y) in container space, offset half a cell in x only.
        /// </summary>
        Vector3 GetCellPosition(int x, int y)
        {
            Vector3 pos = new Vector3((x + 0.5f) * diceGridScale, y * diceGridScale, 0f);
            return pos;
        }

        /// <summary>
        /// Stores the targeting state and passes it to every cell, so all cells switch into or out
        /// of target mode together.
        /// </summary>
        public void ChangeBonusTargetingCompleteState(bool newState = true)
        {
            bonusTargetingComplete = newState;

            foreach (var cell in cells)
            {
                Cell cellComponent = cell.GetComponent<Cell>();
                cellComponent.ChangeBonusTargetingCompleteState(newState);
            }
        }

        /// <summary>
        /// Stops any pending remove targeting, disarms the bonus and refreshes both buttons;
        /// UpdateState calls it on most state changes.
        /// </summary>
        public void CancelAllBonuses()
        {
            CancelRemoveBonus();
            currentBonus = BonusType.EMPTY;
            ChangeBonusTargetingCompleteState(true);
            RefreshBonusButtons();
        }

        /// <summary>
        /// Sets each bonus button to GIFT, NORMAL, AD or OFF from ScoreManager's gift and price
        /// state and from the noads purchase.
        /// </summary>
        public void RefreshBonusButtons()
        {
            // With noads bought, the order is gift, then buyable, then off, and AD is never shown.
            bool noAds = IAPManager.Instance.GetProductPurchasedState("noads");
            if (noAds)
            {
                if (ScoreManager.Instance.GetBonusGiftAvalible(BonusType.RemoveBonus) && !ScoreManager.Instance.GetBonusGiftUsed(BonusType.RemoveBonus))
                {
                    buttonBonusRemove.GetComponent<ButtonToggleBonus>().ChangeState(ButtonToggleBonusState.GIFT);
                }
                else if (ScoreManager.Instance.CanBuyBonus(BonusType.RemoveBonus))
                {
                    buttonBonusRemove.GetComponent<ButtonToggleBonus>().ChangeState(ButtonToggleBonusState.NORMAL);
                }
                else
                {
                    buttonBonusRemove.GetComponent<ButtonToggleBonus>().ChangeState(ButtonToggleBonusState.OFF);
                }

                if (ScoreManager.Instance.GetBonusGiftAvalible(BonusType.ChangeBonus) && !ScoreManager.Instance.GetBonusGiftUsed(BonusType.ChangeBonus))
                {
                    buttonBonusChange.GetComponent<ButtonToggleBonus>().ChangeState(ButtonToggleBonusState.GIFT);
                }
                else if (ScoreManager.Instance.CanBuyBonus(BonusType.ChangeBonus))
                {
                    buttonBonusChange.GetComponent<ButtonToggleBonus>().ChangeState(ButtonToggleBonusState.NORMAL);
                }
                else
                {
                    buttonBonusChange.GetComponent<ButtonToggleBonus>().ChangeState(ButtonToggleBonusState.OFF);
                }
                return;
            }

            // Without noads, a buyable bonus shows NORMAL ahead of any gift.
            if (ScoreManager.Instance.CanBuyBonus(BonusType.RemoveBonus))
            {
                buttonBonusRemove.GetComponent<ButtonToggleBonus>().ChangeState(ButtonToggleBonusState.NORMAL);
            }
            else
            {
                // If not buyable: AD when no gift is available and none was used, GIFT when one is
                // available and unused, otherwise OFF. Example: not buyable with the gift already
                // used shows OFF.
                if (!ScoreManager.Instance.GetBonusGiftAvalible(BonusType.RemoveBonus) && !ScoreManager.Instance.GetBonusGiftUsed(BonusType.RemoveBonus))
                {
                    buttonBonusRemove.GetComponent<ButtonToggleBonus>().ChangeState(ButtonToggleBonusState.AD);
                }
                else if (ScoreManager.Instance.GetBonusGiftAvalible(BonusType.RemoveBonus) && !ScoreManager.Instance.GetBonusGiftUsed(BonusType.RemoveBonus))
                {
                    buttonBonusRemove.GetComponent<ButtonToggleBonus>().ChangeState(ButtonToggleBonusState.GIFT);
                }
                else
                {
                    buttonBonusRemove.GetComponent<ButtonToggleBonus>().ChangeState(ButtonToggleBonusState.OFF);
                }
            }

            if (ScoreManager.Instance.CanBuyBonus(BonusType.ChangeBonus))
            {
                buttonBonusChange.GetComponent<ButtonToggleBonus>().ChangeState(ButtonToggleBonusState.NORMAL);
            }
            else
            {
                if (!ScoreManager.Instance.GetBonusGiftAvalible(BonusType.ChangeBonus) && !ScoreManager.Instance.GetBonusGiftUsed(BonusType.ChangeBonus))
                {
                    buttonBonusChange.GetComponent<ButtonToggleBonus>().ChangeState(ButtonToggleBonusState.AD);
                }
                else if (ScoreManager.Instance.GetBonusGiftAvalible(BonusType.ChangeBonus) && !ScoreManager.Instance.GetBonusGiftUsed(BonusType.ChangeBonus))
                {
                    buttonBonusChange.GetComponent<ButtonToggleBonus>().ChangeState(ButtonToggleBonusState.GIFT);
                }
                else
                {
                    buttonBonusChange.GetComponent<ButtonToggleBonus>().ChangeState(ButtonToggleBonusState.OFF);
                }
            }
        }

        //USE BONUSES

        public void ActivateChangeBonus()
        {
            // Pressing during a bonus does nothing here, unlike the remove button, which cancels
            // its own bonus.
            if (GameManager.Instance.GetCurrentGameState() == GameplayState.WaitingForBonusUsed)
            {
                return;
            }

            // Blocked while the player holds or drags a hand domino, so the hand is not replaced
            // mid-gesture.
            foreach (GameObject dominoGo in dominoesHand)
            {
                if (dominoGo != null)
                {
                    Domino domScript = dominoGo.GetComponent<Domino>();
                    if (domScript != null)
                    {
                        if (domScript.IsPressedOrDragging())
                            return;
                    }
                }
            }

            // Acts only in Playing; in other states only the buttons are refreshed.
            if (GameManager.Instance.GetCurrentGameState() == GameplayState.Playing)
            {
                Quasarlog.Log(" Change Bonus used.");

                // NORMAL and GIFT differ only in how the bonus is paid for, which
                // ChangeBonusCoroutine decides from isGift.
                if (buttonBonusChange.GetComponent<ButtonToggleBonus>().GetButtonState() == ButtonToggleBonusState.NORMAL)
                {
                    currentBonus = BonusType.ChangeBonus;
                    AudioManager.Instance.PlaySound("SkillActivation");
                    AnalyticsManager.Instance.Gameplay_Bonus_Change();
                    GameManager.Instance.ChangeState(GameplayState.WaitingForBonusUsed);
                    StartCoroutine(ChangeBonusCoroutine());
                }
                else if (buttonBonusChange.GetComponent<ButtonToggleBonus>().GetButtonState() == ButtonToggleBonusState.GIFT)
                {
                    currentBonus = BonusType.ChangeBonus;
                    AudioManager.Instance.PlaySound("SkillActivation");
                    AnalyticsManager.Instance.Gameplay_Bonus_Change();
                    GameManager.Instance.ChangeState(GameplayState.WaitingForBonusUsed);
                    StartCoroutine(ChangeBonusCoroutine(isGift: true));
                }
                else if (buttonBonusChange.GetComponent<ButtonToggleBonus>().GetButtonState() == ButtonToggleBonusState.AD)
                {
                    // The AD path subscribes the reward handler and shows the video, then starts a
                    // turn at once without waiting for the ad; the gift becomes available only
                    // when the reward handler runs.
                    AdsManager.OnUnityRewVideoFinished += Reward_ChangeBonus;
                    AdsManager.GetInstance().RewardedVideoUnity();
                    NextTurn();
                }
            }

            RefreshBonusButtons();
        }

        /// <summary>
        /// Destroys every hand domino, pays for the bonus by price or by spending the gift, then
        /// after one frame starts a turn whose deal refills the hand if every slot is empty by
        /// then.
        /// </summary>
        IEnumerator ChangeBonusCoroutine(bool isGift = false)
        {
            foreach (GameObject dominoGo in dominoesHand)
            {
                if (dominoGo != null)
                {
                    Domino domScript = dominoGo.GetComponent<Domino>();
                    if (domScript != null)
                    {
                        domScript.DestroyDomino();
                    }
                }
            }

            // The price is charged with no check that any domino was actually removed.
            if (!isGift)
            {
                ScoreManager.Instance.BuyBonus(BonusType.ChangeBonus);
            }
            else
            {
                ScoreManager.Instance.SetBonusGiftAvalible(BonusType.ChangeBonus, false);
                ScoreManager.Instance.SetBonusGiftUsed(BonusType.ChangeBonus, true);
            }

            RefreshBonusButtons();

            // One frame lets the destroyed dominoes clear before NextTurn deals.
            yield return null;
            NextTurn();
        }

        /// <summary>
        /// Reward for a watched ad: marks the change gift available and unused, so
        /// RefreshBonusButtons shows GIFT.
        /// </summary>
        void Reward_ChangeBonus()
        {
            ScoreManager.Instance.SetBonusGiftAvalible(BonusType.ChangeBonus, true);
            ScoreManager.Instance.SetBonusGiftUsed(BonusType.ChangeBonus, false);
            RefreshBonusButtons();
        }

        /// <summary>
        /// Toggles the remove bonus: while it is armed a second press cancels it, and in Playing it
        /// arms targeting and starts the coroutine that waits for a chosen cell.
        /// </summary>
        public void ActivateRemoveBonus()
        {
            foreach (GameObject dominoGo in dominoesHand)
            {
                if (dominoGo != null)
                {
                    Domino domScript = dominoGo.GetComponent<Domino>();
                    if (domScript != null)
                    {
                        if (domScript.IsPressedOrDragging())
                            return;
                    }
                }
            }

            // In the bonus state only the remove bonus itself can be cancelled here; an armed
            // change bonus is left alone.
            if (GameManager.Instance.GetCurrentGameState() == GameplayState.WaitingForBonusUsed)
            {
                if (currentBonus == BonusType.RemoveBonus)
                {
                    Quasarlog.Log("Remove Bonus canceled.");
                    CancelRemoveBonus();

                    GameManager.Instance.ChangeState(GameplayState.Playing);
                }
                return;
            }

            if (GameManager.Instance.GetCurrentGameState() == GameplayState.Playing)
            {
                Quasarlog.Log("Remove Bonus used.");

                // A board with no cells cannot be targeted, so only a click sound plays and the
                // state stays Playing.
                if (buttonBonusRemove.GetComponent<ButtonToggleBonus>().GetButtonState() == ButtonToggleBonusState.NORMAL)
                {
                    currentBonus = BonusType.RemoveBonus;

                    // Target mode is switched on for every cell before the coroutine starts
                    // polling bonusTargetingComplete.
                    if (cells.Count > 0)
                    {
                        GameManager.Instance.ChangeState(GameplayState.WaitingForBonusUsed);

                        ChangeBonusTargetingCompleteState(false);
                        AudioManager.Instance.PlaySound("SkillActivation");
                        // Started by name with the gift flag as its argument so CancelRemoveBonus
                        // can stop it by the same name.
                        StartCoroutine("RemoveBonusCoroutine", false);
                    }
                    else
                    {
                        AudioManager.Instance.PlaySound("Click");
                    }
                }
                else if (buttonBonusRemove.GetComponent<ButtonToggleBonus>().GetButtonState() == ButtonToggleBonusState.GIFT)
                {
                    currentBonus = BonusType.RemoveBonus;

                    if (cells.Count > 0)
                    {
                        GameManager.Instance.ChangeState(GameplayState.WaitingForBonusUsed);

                        ChangeBonusTargetingCompleteState(false);
                        AudioManager.Instance.PlaySound("SkillActivation");
                        StartCoroutine("RemoveBonusCoroutine", true);
                    }
                    else
                    {
                        AudioManager.Instance.PlaySound("Click");
                    }
                }
                else if (buttonBonusRemove.GetComponent<ButtonToggleBonus>().GetButtonState() == ButtonToggleBonusState.AD)
                {
                    // Same as the change bonus: subscribe, show the ad, and start a turn at once.
                    AdsManager.OnUnityRewVideoFinished += Reward_RemoveBonus;
                    AdsManager.GetInstance().RewardedVideoUnity();

                    NextTurn();
                }
            }

            RefreshBonusButtons();
        }

        /// <summary>
        /// Stops a pending removal and marks targeting complete; the click plays only when a bonus
        /// was actually waiting.
        /// </summary>
        public void CancelRemoveBonus()
        {
            // Only a coroutine started by name is stopped here, which is why ActivateRemoveBonus
            // uses the string form.
            StopCoroutine("RemoveBonusCoroutine");

            if (GameManager.Instance.GetCurrentGameState() == GameplayState.WaitingForBonusUsed)
            {
                AudioManager.Instance.PlaySound("Click");
            }

            // Marking targeting as complete ends the targeting on every cell.
            ChangeBonusTargetingCompleteState(true);
        }

        /// <summary>
        /// Waits for a target to be picked, shrinks and destroys every flagged cell, charges the
        /// bonus only if the cell count dropped, and starts a turn.
        /// </summary>
        IEnumerator RemoveBonusCoroutine(bool isGift = false)
        {
            // Count taken before waiting so removals in this bonus can be detected afterwards.
            int cellsCount = cells.Count;

            // Polls once per frame until ChangeBonusTargetingCompleteState(true) is called.
            while (!bonusTargetingComplete)
            {
                yield return null;
            }

            // A cancel stops this coroutine by name, so it goes on only once a target is picked.
            if (GameManager.Instance.GetCurrentGameState() == GameplayState.WaitingForBonusUsed)
            {
                // Waits for the shrink tween before destroying, so cells vanish only once they
                // reach zero scale.
                float destroyTime = DestroyCellsActivate();

                AudioManager.Instance.PlaySound("BonusRemove");
                AnalyticsManager.Instance.Gameplay_Bonus_Remove();
                yield return new WaitForSeconds(destroyTime + 0.01f);

                DestroyCellsClear();

                // Charged only if the roster shrank: 20 cells before and 19 after costs the price
                // or the gift, while no removal costs nothing.
                if (cellsCount > cells.Count)
                {
                    if (!isGift)
                    {
                        ScoreManager.Instance.BuyBonus(BonusType.RemoveBonus);
                    }
                    else
                    {
                        ScoreManager.Instance.SetBonusGiftAvalible(BonusType.RemoveBonus, false);
                        ScoreManager.Instance.SetBonusGiftUsed(BonusType.RemoveBonus, true);
                    }
                }
            }
            // Runs even when the state changed during targeting, so the board resolves and the
            // hand is checked after every removal attempt.
            NextTurn();
        }

        /// <summary>
        /// Reward for a watched ad: marks the remove gift available and unused, so the button shows
        /// GIFT.
        /// </summary>
        void Reward_RemoveBonus()
        {
            ScoreManager.Instance.SetBonusGiftAvalible(BonusType.RemoveBonus, true);
            ScoreManager.Instance.SetBonusGiftUsed(BonusType.RemoveBonus, false);
            RefreshBonusButtons();
        }
    }
}
