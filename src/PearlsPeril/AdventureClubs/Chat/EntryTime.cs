/*
 * Shows how long ago a message was created as a localized label, recomputed every frame once Init
 * has supplied the timestamp. Services are injected in Start.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Alsanor.MinMVC;
using PearlsPeril.Localization;
using PearlsPeril.Shared;

namespace PearlsPeril.AdventureClubs.Chat
{
    public class EntryTime : ContextBehaviour, IChatEntry
    {
        [SerializeField] Text label;
        [Inject] public ILocalizationService localization;
        [Inject] public IPPTime ppTime;

        DateTime createdAt;
        bool isRunning;

        void Start()
        {
            Context.Inject(this);
        }

        public void Init(IChatMessage message)
        {
            createdAt = message.CreatedAt.FromUnixTimeStamp();
            isRunning = true;
        }

        void Update()
        {
            if (isRunning)
            {
                var timeSpan = ppTime.GetUtcNow() - createdAt;

                // The largest non-zero unit wins: 1 day 5 hours shows "1" days, 45 seconds shows
                // "just now".
                if (timeSpan.Days > 0)
                {
                    ShowTimeGoneBy(timeSpan.Days, "time_unit_day");
                }
                else if (timeSpan.Hours > 0)
                {
                    ShowTimeGoneBy(timeSpan.Hours, "time_unit_hour");
                }
                else if (timeSpan.Minutes > 0)
                {
                    ShowTimeGoneBy(timeSpan.Minutes, "time_unit_minute");
                }
                else
                {
                    SetLabel("time_unit_just_now");
                }
            }
        }

        void ShowTimeGoneBy(int time, string unit)
        {
            // The count is joined directly to the unit text, and the result fills the "time"
            // parameter of the "ago" text.
            var unitLocale = time + localization.GetText(unit);
            var locaParam = new LocaParam("time", unitLocale);
            label.text = localization.GetText("popup.families.chat.ago", locaParam);
        }

        void SetLabel(string key)
        {
            var locale = localization.GetText(key);
            label.text = locale;
        }
    }
}
