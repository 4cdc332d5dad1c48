// The start's scene: builds what the game's Unity scene would hold (camera, canvas, managers,
// bonus buttons, backgrounds and prefabs with blank placeholder sprites), sets the fields the
// scene would set, and plays the player's taps and drags on it.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using LorvaNix;
using LorvaNix.DiceMatch;
using LorvaNix.Utils;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Holds the live parts of the scene that Build wires up. Execute feeds it input; Describe,
/// GridRows, SlotText and PieceInSlot read state back, so each needs an instance returned by Build.
/// </summary>
public class DiceScene
{
    /// <summary>
    /// Game time that one command may run before the next is read.
    /// </summary>
    public const float MaxSecondsPerCommand = 30f;

    /// <summary>
    /// Program prints this whenever Execute returns false.
    /// </summary>
    public const string Usage = "usage: play | rotate S | drag S X Y | tap X Y | change | remove | pause | resume | rate Rate|No|Later | leaderboard | achievements | signout | quit";

    public GamePlayManager gamePlay;
    /// <summary>
    /// The Canvas's Animator, also given to GameStateParametersManager, so Describe can show the
    /// last trigger the game fired.
    /// </summary>
    public Animator uiAnimator;
    public IAPManager iapManager;
    public AnalyticsManager analytics;

    /// <summary>
    /// Builds the scene on a fresh engine, wakes it and runs GameManager's Start.
    /// </summary>
    public static DiceScene Build()
    {
        UnityHost.Reset();
        DiceScene scene = new DiceScene();

        GameObject prefabs = new GameObject("Prefabs");
        // Kept inactive so the template objects under it never wake as live scene objects.
        prefabs.SetActive(false);
        GameObject root = new GameObject("Scene");
        // Stays inactive until every component and field below is in place, so no Awake runs on a
        // half-built scene.
        root.SetActive(false);

        Camera camera = Child(root, "Main Camera").AddComponent<Camera>();

        GameObject canvasObject = Child(root, "Canvas");
        // A 1080 by 1920 canvas rect.
        canvasObject.AddComponent<RectTransform>().sizeDelta = new Vector2(1080f, 1920f);
        Canvas canvas = canvasObject.AddComponent<Canvas>();
        CanvasScaler canvasScaler = canvasObject.AddComponent<CanvasScaler>();
        scene.uiAnimator = canvasObject.AddComponent<Animator>();
        GameStateParametersManager stateParameters = canvasObject.AddComponent<GameStateParametersManager>();
        // Points the private animator field at the same Animator that uiAnimator keeps.
        SetSerialized(stateParameters, "animator", scene.uiAnimator);
        canvasObject.AddComponent<UI_Manager>().gameStateController = stateParameters;
        GameObject buttonChange = Child(canvasObject, "ButtonBonusChange");
        buttonChange.AddComponent<RectTransform>();
        buttonChange.AddComponent<ButtonToggleBonus>();
        GameObject buttonRemove = Child(canvasObject, "ButtonBonusRemove");
        buttonRemove.AddComponent<RectTransform>();
        buttonRemove.AddComponent<ButtonToggleBonus>();

        GameObject managers = Child(root, "Managers");
        GameManager gameManager = managers.AddComponent<GameManager>();
        gameManager.mainCamera = camera;
        gameManager.mainCanvas = canvas;
        gameManager.mainCanvasScaler = canvasScaler;
        ScoreManager scoreManager = managers.AddComponent<ScoreManager>();
        scoreManager.scoreText = Child(canvasObject, "Score").AddComponent<Text>();
        scoreManager.comboText = Child(canvasObject, "Combo").AddComponent<Text>();
        managers.AddComponent<MatchManager>();
        managers.AddComponent<CurveTweenManager>();
        managers.AddComponent<CurveTweenScaleManager>();
        managers.AddComponent<RateManager>();
        managers.AddComponent<LeaderBoardManager>().leaderBoardIDAndroid = "best_score";
        managers.AddComponent<LinksManager>().rateURL = "https://store.example/dice-match";
        AudioManager audioManager = managers.AddComponent<AudioManager>();
        SetSerialized(audioManager, "audioSource", managers.AddComponent<AudioSource>());
        // These names match the clips that AudioManager.PlaySound looks up by name; a missing name
        // would make it play nothing.
        foreach (string soundName in new string[] { "Click", "SkillActivation", "BonusRemove" })
        {
            AudioClip clip = new AudioClip();
            clip.name = soundName;
            audioManager.sounds.Add(clip);
        }
        scene.analytics = managers.AddComponent<AnalyticsManager>();
        scene.iapManager = managers.AddComponent<IAPManager>();

        CellContentHolder contentHolder = managers.AddComponent<CellContentHolder>();
        // Seven prefabs, S1 to S6 and RD, one for each subtype but EMPTY, so
        // GenerateParamsSetForNewCell finds a prefab for every value a deck can hold.
        for (CellSubType subType = CellSubType.S1; subType <= CellSubType.RD; subType++)
        {
            GameObject die = Child(prefabs, "Die " + subType);
            die.AddComponent<SpriteRenderer>();
            DominoCell dominoCell = die.AddComponent<DominoCell>();
            dominoCell.complexType = CellComplexType.SIMPLE;
            dominoCell.subType = subType;
            CellParamsSet content = new CellParamsSet();
            content.cellPrefab = die;
            content.cellComplexType = CellComplexType.SIMPLE;
            content.cellSubType = subType;
            contentHolder.availableContents.Add(content);
        }

        GamePlayManager gamePlay = managers.AddComponent<GamePlayManager>();
        scene.gamePlay = gamePlay;
        gamePlay.gameplayObj = Child(root, "Gameplay");
        gamePlay.buttonBonusChange = buttonChange;
        gamePlay.buttonBonusRemove = buttonRemove;
        GameObject background = Child(gamePlay.gameplayObj, "Background");
        background.AddComponent<SpriteRenderer>();
        SetSerialized(gamePlay, "background", background.transform);
        GameObject backgroundStacks = Child(gamePlay.gameplayObj, "BackgroundStacks");
        backgroundStacks.AddComponent<SpriteRenderer>();
        SetSerialized(gamePlay, "backgroundStacks", backgroundStacks.transform);

        gamePlay.gridCellBGPrefab = Child(prefabs, "CellBG");
        gamePlay.gridCellBGPrefab.AddComponent<SpriteRenderer>();
        GameObject highlight = Child(gamePlay.gridCellBGPrefab, "Highlight");
        highlight.AddComponent<SpriteRenderer>();
        highlight.SetActive(false);
        // The highlight child starts hidden, and CellBG.ChangeAttractingState toggles it while a
        // piece is dragged over that background.
        SetSerialized(gamePlay.gridCellBGPrefab.AddComponent<CellBG>(), "attractionHighlight", highlight);

        gamePlay.gridCellPrefab = Child(prefabs, "Cell");
        gamePlay.gridCellPrefab.AddComponent<Cell>();

        gamePlay.handBGPrefab = Child(prefabs, "HandBG");
        gamePlay.handBGPrefab.AddComponent<SpriteRenderer>();
        gamePlay.handBGPrefab.AddComponent<HandBG>();

        gamePlay.dominoPrefab = Child(prefabs, "Domino");
        gamePlay.dominoPrefab.AddComponent<Domino>().rotationCenter = Child(gamePlay.dominoPrefab, "RotationCenter").transform;

        // Activating the root wakes every component under it at once, with all references already
        // set.
        root.SetActive(true);
        // Runs frames with no input, so the start-up logic settles before the first Describe.
        UnityHost.RunUntilIdle(MaxSecondsPerCommand, null);
        return scene;
    }

    /// <summary>
    /// Creates a named object parented under the given one.
    /// </summary>
    static GameObject Child(GameObject parent, string name)
    {
        GameObject child = new GameObject(name);
        child.transform.SetParent(parent.transform);
        return child;
    }

    // Sets a private [SerializeField] field, as loading the scene would.
    static void SetSerialized(object target, string fieldName, object value)
    {
        // GetField returns null when no private instance field of that name is declared on the
        // target's own runtime type, so a mistyped name throws here.
        target.GetType().GetField(fieldName, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
    }

    /// <summary>
    /// Plays one command in a frame, then runs frames until nothing moves. Returns false, changing nothing,
    /// when the command is mistyped.
    /// </summary>
    public bool Execute(string line)
    {
        // Repeated spaces give no empty words, so "  tap  2 3 " yields tap, 2 and 3.
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // Parallel to words, and slot 0 stays unused because the command name is never parsed.
        int[] numbers = new int[words.Length];
        for (int i = 1; i < words.Length; i++)
        {
            // Every argument must be an integer, except that rate takes a word; "drag 1 2 x"
            // returns false before anything runs.
            if (!int.TryParse(words[i], out numbers[i]) && words[0] != "rate")
                return false;
        }

        // A blank line gives the command "" and -1 arguments, which no branch accepts.
        string command = words.Length == 0 ? "" : words[0];
        int arguments = words.Length - 1;
        // Each lambda captures words and numbers, and it runs only inside the first frame of
        // RunUntilIdle.
        Action input = null;
        if (command == "play" && arguments == 0)
            input = () => GameManager.Instance.PlayGame();
        else if (command == "rotate" && arguments == 1)
            input = () => RotatePiece(numbers[1]);
        else if (command == "drag" && arguments == 3)
            input = () => DragPiece(numbers[1], numbers[2], numbers[3]);
        else if (command == "tap" && arguments == 2)
            input = () => TapDie(numbers[1], numbers[2]);
        else if (command == "change" && arguments == 0)
            input = () => gamePlay.ActivateChangeBonus();
        else if (command == "remove" && arguments == 0)
            input = () => gamePlay.ActivateRemoveBonus();
        else if (command == "pause" && arguments == 0)
            input = () => GameManager.Instance.PauseGame();
        else if (command == "resume" && arguments == 0)
            input = () => gamePlay.UnPauseGame();
        else if (command == "rate" && arguments == 1 && (words[1] == "Rate" || words[1] == "No" || words[1] == "Later"))
            input = () => RateManager.Instance.ResponseRatePanel(words[1]);
        else if (command == "leaderboard" && arguments == 0)
            input = () => LeaderBoardManager.Instance.ShowLeaderboardUI();
        else if (command == "achievements" && arguments == 0)
            input = () => LeaderBoardManager.Instance.ShowAchievementsUI();
        else if (command == "signout" && arguments == 0)
            input = () => LeaderBoardManager.Instance.SignOut();
        else
            return false;

        UnityHost.RunUntilIdle(MaxSecondsPerCommand, input);
        return true;
    }

    /// <summary>
    /// The piece lying in hand slot S, or null.
    /// </summary>
    public Domino PieceInSlot(int slot)
    {
        // A slot's piece is the Domino lying within 0.01 units of the HandBG with that lineX. A
        // piece being dragged away from it is not found.
        foreach (HandBG handBG in gamePlay.gameplayObj.GetComponentsInChildren<HandBG>())
        {
            if (handBG.lineX != slot)
                continue;
            foreach (Domino domino in gamePlay.gameplayObj.GetComponentsInChildren<Domino>())
            {
                if ((domino.transform.position - handBG.transform.position).magnitude < 0.01f)
                    return domino;
            }
        }
        return null;
    }

    void PointerTo(Vector3 worldPosition)
    {
        // Domino turns this screen point back into a world point with ScreenToWorldPoint, so the
        // pointer lands where the world position says.
        Input.mousePosition = Camera.main.WorldToScreenPoint(worldPosition);
    }

    void RotatePiece(int slot)
    {
        Domino domino = PieceInSlot(slot);
        if (domino == null)
            return;
        // Down then up with no drag between makes Domino.OnMouseUp turn the piece a quarter turn.
        // Outside the Playing state, OnMouseDown leaves it unpressed and the up does nothing.
        PointerTo(domino.transform.position);
        domino.gameObject.SendMessage("OnMouseDown");
        domino.gameObject.SendMessage("OnMouseUp");
    }

    // Drags the piece so that its first die lands on grid cell (x, y), then releases it.
    void DragPiece(int slot, int x, int y)
    {
        Domino domino = PieceInSlot(slot);
        if (domino == null)
            return;
        // The world size of one grid square, used as the step between cells.
        float cellSize = gamePlay.GetDiceGridScale();
        // Cell (x, y) lies x and y steps from cell (0, 0). With a step of 0.5, cell (2, 1) is (1,
        // 0.5) from cell (0, 0).
        Vector3 target = gamePlay.GetCellBGFromPosition(0, 0).transform.position + new Vector3(x * cellSize, y * cellSize, 0f);
        Vector3 start = domino.transform.position;

        // Pressing at the piece's own position makes Domino's grab offset about zero, so the piece
        // then follows the pointer itself.
        PointerTo(start);
        domino.gameObject.SendMessage("OnMouseDown");
        // The halfway move goes past dragThreshold, so Domino starts dragging and rescales the
        // piece to grid size.
        PointerTo(start + (target - start) * 0.5f);
        domino.gameObject.SendMessage("OnMouseDrag");
        // Measured after that rescale, so the offset of cell_1 is its grid-sized offset.
        Vector3 firstDieOffset = domino.cell_1.transform.position - domino.transform.position;
        // Since the piece sits at the pointer, a pointer at target minus the offset puts cell_1's
        // centre on the target square.
        PointerTo(target - firstDieOffset);
        domino.gameObject.SendMessage("OnMouseDrag");
        // On release Domino places both dice if both squares under them are free; otherwise it
        // sends the piece back to its slot.
        domino.gameObject.SendMessage("OnMouseUp");
    }

    void TapDie(int x, int y)
    {
        // Taps every grid die at (x, y); an empty square gets no tap. Cell.OnMouseDown acts only
        // while remove-bonus targeting is pending.
        foreach (Cell cell in gamePlay.gameplayObj.GetComponentsInChildren<Cell>())
        {
            if (cell.lineX == x && cell.lineY == y)
            {
                PointerTo(cell.transform.position);
                cell.gameObject.SendMessage("OnMouseDown");
            }
        }
    }

    static string DieText(CellSubType subType)
    {
        // S1 to S6 print as their enum values 1 to 6, and RD prints as "R".
        return subType == CellSubType.RD ? "R" : ((int)subType).ToString();
    }

    /// <summary>
    /// The grid's rows, top row first: 1-6 for dice, R for RD, . for empty.
    /// </summary>
    public List<string> GridRows()
    {
        List<string> rows = new List<string>();
        // Counts y down from the highest visible row, so the top row comes first; rows above
        // numberOfVisibleRows are not shown.
        for (int y = gamePlay.numberOfVisibleRows - 1; y >= 0; y--)
        {
            StringBuilder row = new StringBuilder();
            for (int x = 0; x < gamePlay.numberOfColumns; x++)
            {
                CellBG cellBG = gamePlay.GetCellBGFromPosition(x, y);
                // A square with no background and an empty background both print ".".
                row.Append(cellBG == null || cellBG.cellObject == null ? "." : DieText(cellBG.cellObject.subType));
            }
            rows.Add(row.ToString());
        }
        return rows;
    }

    /// <summary>
    /// One slot of the hand: its two values and its rotation, or "empty".
    /// </summary>
    public string SlotText(int slot)
    {
        Domino domino = PieceInSlot(slot);
        if (domino == null)
            return "empty";
        // For example "3-R r1": cell_1 is S3, cell_2 is RD, and the piece has one quarter turn.
        return DieText(domino.cell_1.subType) + "-" + DieText(domino.cell_2.subType) + " r" + domino.currentRotation;
    }

    /// <summary>
    /// One text snapshot printed after each command: a status line, the grid rows, the hand slots,
    /// the two bonus button states and the last UI trigger.
    /// </summary>
    public string Describe()
    {
        StringBuilder text = new StringBuilder();
        text.AppendLine("state: " + GameManager.Instance.GetCurrentGameState() + "  score: " + ScoreManager.Instance.score + "  moves: " + GameManager.Instance.GetMovesCount());
        foreach (string row in GridRows())
            text.AppendLine(row);
        List<string> slots = new List<string>();
        // One entry for each stack, from slot 0 to numberOfStacks - 1.
        for (int slot = 0; slot < gamePlay.numberOfStacks; slot++)
            slots.Add(SlotText(slot));
        text.AppendLine("hand: " + string.Join(" | ", slots));
        text.AppendLine("bonus: change " + gamePlay.buttonBonusChange.GetComponent<ButtonToggleBonus>().GetButtonState() + ", remove " + gamePlay.buttonBonusRemove.GetComponent<ButtonToggleBonus>().GetButtonState());
        // An Animator that has not yet been triggered shows "none".
        text.Append("ui trigger: " + (uiAnimator.lastTrigger ?? "none"));
        return text.ToString();
    }
}
