using System.Collections.Generic;
using UnityEngine;

namespace LorvaNix.DiceMatch
{
    /// <summary>
    /// Holds the die prefab of each subtype and builds the decks that pieces are dealt from.
    /// </summary>
    public class CellContentHolder : MonoBehaviour
    {
        public static CellContentHolder Instance;

        /// <summary>
        /// One entry for each subtype but EMPTY.
        /// </summary>
        public List<CellParamsSet> availableContents = new List<CellParamsSet>();

        Dictionary<CellSubType, GameObject> prefabs = new Dictionary<CellSubType, GameObject>();

        void Awake()
        {
            Instance = this;
        }

        public void PrepareAvailableContents()
        {
            prefabs = new Dictionary<CellSubType, GameObject>();
            foreach (CellParamsSet content in availableContents)
            {
                prefabs[content.cellSubType] = content.cellPrefab;
            }
        }

        public CellParamsSet GenerateParamsSetForNewCell(CellComplexType complexType, CellSubType subType)
        {
            CellParamsSet paramsSet = new CellParamsSet();
            paramsSet.cellComplexType = complexType;
            paramsSet.cellSubType = subType;
            if (subType != CellSubType.EMPTY)
                paramsSet.cellPrefab = prefabs[subType];
            return paramsSet;
        }

        /// <summary>
        /// Builds moves hands of one piece a stack. Each die is drawn from 1 to the grid's highest
        /// value; a value above lowerCellsValue is kept only with higherCellsProbability percent
        /// chance, else it is drawn again from 1 to lowerCellsValue.
        /// </summary>
        public Deck BuildNewOneMoveDeck(int moves)
        {
            GamePlayManager gamePlay = GamePlayManager.Instance;
            Deck deck = new Deck();
            for (int i = 0; i < moves * gamePlay.numberOfStacks; i++)
            {
                DominoContent content = new DominoContent();
                content.cellParams_1 = GenerateParamsSetForNewCell(CellComplexType.SIMPLE, DrawValue(gamePlay));
                content.cellParams_2 = GenerateParamsSetForNewCell(CellComplexType.SIMPLE, DrawValue(gamePlay));
                deck.dominoesContent.Add(content);
            }
            return deck;
        }

        CellSubType DrawValue(GamePlayManager gamePlay)
        {
            int value = Random.Range(1, gamePlay.GetMaxCellValue() + 1);
            if (value > gamePlay.lowerCellsValue && Random.Range(0, 100) >= gamePlay.higherCellsProbability)
                value = Random.Range(1, gamePlay.lowerCellsValue + 1);
            return (CellSubType)value;
        }

        /// <summary>
        /// Builds, for each deck, one piece for every unordered pair of S1 to S6 and RD: 28 a
        /// deck.
        /// </summary>
        public Deck BuildNewFullDeck(int decks)
        {
            Deck deck = new Deck();
            for (int d = 0; d < decks; d++)
            {
                for (CellSubType first = CellSubType.S1; first <= CellSubType.RD; first++)
                {
                    for (CellSubType second = first; second <= CellSubType.RD; second++)
                    {
                        DominoContent content = new DominoContent();
                        content.cellParams_1 = GenerateParamsSetForNewCell(CellComplexType.SIMPLE, first);
                        content.cellParams_2 = GenerateParamsSetForNewCell(CellComplexType.SIMPLE, second);
                        deck.dominoesContent.Add(content);
                    }
                }
            }
            return deck;
        }
    }
}
