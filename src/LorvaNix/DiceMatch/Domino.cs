using System;
using UnityEngine;

namespace LorvaNix.DiceMatch
{
    /// <summary>
    /// A two-dice piece in the hand. While the game is Playing, a tap turns it a quarter turn and
    /// a drag moves it over the grid; released over two free backgrounds it becomes two cells,
    /// anywhere else it goes back to its slot.
    /// </summary>
    public class Domino : MonoBehaviour
    {
        public DominoCell cell_1;
        public DominoCell cell_2;
        public Transform rotationCenter;
        public int currentRotation;

        [Tooltip("in world units")] [SerializeField] float dragThreshold = 0.1f;
        [SerializeField] int sortingOrderInHand = 10;
        [SerializeField] int sortingOrderDragged = 20;

        bool pressed;
        bool dragging;
        bool destroyRequested;
        Vector3 pressPoint;
        Vector3 grabOffset;
        Vector3 slotPosition;

        public event Action<MonoBehaviour> OnPlaced;
        public event Action<MonoBehaviour> OnDestroyed;

        /// <summary>
        /// Sets the quarter turn, 0 to 3, counter-clockwise from cell_1 on the left.
        /// </summary>
        public void Rotate(int index)
        {
            currentRotation = index;
            Vector3 half = new Vector3(-0.5f, 0f, 0f);
            for (int i = 0; i < index; i++)
            {
                half = new Vector3(-half.y, half.x, 0f);
            }
            cell_1.transform.localPosition = half;
            cell_2.transform.localPosition = half * -1f;
        }

        /// <summary>
        /// A dragged piece draws above the others.
        /// </summary>
        public void UpdateSorting()
        {
            foreach (SpriteRenderer spriteRenderer in GetComponentsInChildren<SpriteRenderer>())
            {
                spriteRenderer.sortingOrder = dragging ? sortingOrderDragged : sortingOrderInHand;
            }
        }

        public bool IsPressedOrDragging()
        {
            return pressed || dragging;
        }

        /// <summary>
        /// Destroys the piece at the end of the frame, raising OnDestroyed just before, so that a
        /// caller walking the hand does not see it change under it.
        /// </summary>
        public void DestroyDomino()
        {
            destroyRequested = true;
            Destroy(gameObject);
        }

        void OnDestroy()
        {
            if (destroyRequested && OnDestroyed != null)
                OnDestroyed(this);
        }

        Vector3 PointerWorldPosition()
        {
            Vector3 point = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            return new Vector3(point.x, point.y, 0f);
        }

        void OnMouseDown()
        {
            if (GameManager.Instance.GetCurrentGameState() != GameplayState.Playing)
                return;

            pressed = true;
            slotPosition = transform.position;
            pressPoint = PointerWorldPosition();
            grabOffset = transform.position - pressPoint;
        }

        void OnMouseDrag()
        {
            if (!pressed)
                return;

            Vector3 pointer = PointerWorldPosition();
            if (!dragging)
            {
                if ((pointer - pressPoint).magnitude < dragThreshold)
                    return;
                // Over the grid the dice take the grid's size, so that they cover its cells.
                dragging = true;
                float gridScale = GamePlayManager.Instance.GetDiceGridScale();
                transform.localScale = new Vector3(gridScale, gridScale, 1f);
                UpdateSorting();
            }

            transform.position = pointer + grabOffset;

            GamePlayManager.Instance.ResetCellsBGAttraction();
            foreach (CellBG cellBG in new CellBG[] { GetCellBGUnder(cell_1), GetCellBGUnder(cell_2) })
            {
                if (cellBG != null)
                    cellBG.ChangeAttractingState(true);
            }
        }

        void OnMouseUp()
        {
            if (!pressed)
                return;
            pressed = false;

            if (!dragging)
            {
                Rotate((currentRotation + 1) % 4);
                return;
            }

            dragging = false;
            GamePlayManager.Instance.ResetCellsBGAttraction();

            CellBG cellBG_1 = GetCellBGUnder(cell_1);
            CellBG cellBG_2 = GetCellBGUnder(cell_2);
            if (cellBG_1 != null && cellBG_2 != null && !cellBG_1.isOccupied && !cellBG_2.isOccupied)
            {
                Place(cell_1, cellBG_1);
                Place(cell_2, cellBG_2);
                if (OnPlaced != null)
                    OnPlaced(this);
                Destroy(gameObject);
                return;
            }

            float stackScale = GamePlayManager.Instance.GetDiceStackScale();
            transform.localScale = new Vector3(stackScale, stackScale, 1f);
            transform.position = slotPosition;
            UpdateSorting();
        }

        void Place(DominoCell dominoCell, CellBG cellBG)
        {
            GamePlayManager.Instance.CreateCell(CellContentHolder.Instance.GenerateParamsSetForNewCell(dominoCell.complexType, dominoCell.subType), cellBG);
            cellBG.cellObject.justPlaced = true;
        }

        /// <summary>
        /// The grid background whose square holds the die's centre, or null off the grid.
        /// </summary>
        CellBG GetCellBGUnder(DominoCell dominoCell)
        {
            GamePlayManager gamePlay = GamePlayManager.Instance;
            Rect grid = gamePlay.GetBackgroundRect();
            float cellSize = gamePlay.GetDiceGridScale();
            float margin = gamePlay.minimalGap * cellSize / 2f;
            Vector3 position = dominoCell.transform.position;
            int x = Mathf.FloorToInt((position.x - grid.xMin - margin) / cellSize);
            int y = Mathf.FloorToInt((position.y - grid.yMin - margin) / cellSize);
            return gamePlay.GetCellBGFromPosition(x, y);
        }
    }
}
