/*
 * Shows only the child image whose GameObject name equals the given icon id and hides all the
 * others; an id that matches no name hides them all.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Alsanor.MinMVC;
using PearlsPeril.Shared;

namespace PearlsPeril.AdventureClubs.Scripts.TLQ.Components.Tasks
{
    public class AdventureClubsTLQTaskIconView : ContextBehaviour
    {
        [SerializeField]
        private List<Image> icons;

        public void SetIcon(string iconId)
        {
            foreach (Image icon in icons)
            {
                icon.gameObject.SetActive(icon.name == iconId);
            }
        }
    }
}
