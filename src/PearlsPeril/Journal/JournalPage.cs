/*
 * Fills the page's clue slots in order from the list. Slots beyond the end of the list get null
 * and show as missing.
 */
using System.Collections.Generic;
using System.Linq;
using PearlsPeril.Shared;
using UnityEngine;

namespace PearlsPeril.Journal
{
    public class JournalPage : MonoBehaviour
    {
        public JournalClue[] clues;

        public void Init(List<ClueData> clueDataList)
        {
            for (var i = 0; i < clues.Length; i++)
            {
                clues[i].Init(clueDataList.ElementAtOrDefault(i));
            }
        }
    }
}
