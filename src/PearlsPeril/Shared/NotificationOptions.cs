/*
 * Stores the player's notification choices as one flag value in player prefs and turns it into the
 * local notification types to allow. IsEnabled tests flags against the stored value, Toggle flips
 * one category or switches between None and All, and GetEnabledNotificationTypes returns every
 * type for All, none for None, and otherwise the types grouped under each enabled category.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alsanor.MinMVC;

namespace PearlsPeril.Shared
{
    public class NotificationOptions : INotificationOptions
    {
        [Inject] public GameState.IPlayerPrefsService playerPrefsService;

        /// <summary>
        /// Reads from player prefs on each access, and each assignment saves through the prefs
        /// service, so every Toggle writes at once.
        /// </summary>
        private NotificationOption CurrentOptions
        {
            get { return playerPrefsService.Data.notificationInfo.options; }
            set { playerPrefsService.Save(data => { data.notificationInfo.options = value; }, false); }
        }

        public bool IsEnabled(NotificationOption option)
        {
            // None is compared with the whole stored value, so it is enabled only when the stored
            // value equals None exactly.
            if(option == NotificationOption.None)
                return CurrentOptions == option;

            // Any other option needs all its bits: with DailyPuzzle and Buildings stored,
            // Buildings gives true, while All gives false unless every bit of All is stored.
            return (CurrentOptions & option) == option;
        }

        public void Toggle(NotificationOption option)
        {
            // None and All act as switches: choosing the one already stored sets its bitwise
            // complement, and any other stored value is replaced by the chosen one.
            if (option == NotificationOption.None || option == NotificationOption.All)
            {
                if (CurrentOptions == option)
                {
                    CurrentOptions = ~option;
                }
                else
                {
                    CurrentOptions = option;
                }
            }
            else
            {
                // With DailyPuzzle and Buildings stored, toggling Buildings leaves only
                // DailyPuzzle, and toggling again adds it back.
                CurrentOptions ^= option;
            }
        }

        public IEnumerable<LocalNotificationVO.Type> GetEnabledNotificationTypes()
        {
            // All short-circuits to every value declared in the type enum.
            if (IsEnabled(NotificationOption.All))
                return Enum.GetValues(typeof(LocalNotificationVO.Type)).Cast<LocalNotificationVO.Type>();

            if (IsEnabled(NotificationOption.None))
                return new List<LocalNotificationVO.Type>();
            
            List<LocalNotificationVO.Type> list = new List<LocalNotificationVO.Type>();
            AddEnabledNotificationTypesToList(list);
            return list;
        }

        /// <summary>
        /// Each enabled category adds its fixed group of types in this order; types reach the list
        /// only through these checks.
        /// </summary>
        void AddEnabledNotificationTypesToList(ICollection<LocalNotificationVO.Type> list)
        {
            if (IsEnabled(NotificationOption.DailyPuzzle))
            {
                list.Add(LocalNotificationVO.Type.DailPuzzle_1);
                list.Add(LocalNotificationVO.Type.DailPuzzle_2);
                list.Add(LocalNotificationVO.Type.DailPuzzle_3);
            }

            if (IsEnabled(NotificationOption.Buildings))
            {
                list.Add(LocalNotificationVO.Type.BuildingComplete);
                list.Add(LocalNotificationVO.Type.AllContractractsFinished);
            }

            if (IsEnabled(NotificationOption.EnergyRefill))
            {
                list.Add(LocalNotificationVO.Type.RefillEnergy);
            }

            if (IsEnabled(NotificationOption.EnergyUnlimited))
            {
                list.Add(LocalNotificationVO.Type.UnlimitedEnergy);
                list.Add(LocalNotificationVO.Type.UnlimitedEnergyOffer);
            }

            if (IsEnabled(NotificationOption.Tournament))
            {
                list.Add(LocalNotificationVO.Type.TournamentEndsSoon);
                list.Add(LocalNotificationVO.Type.TournamentStarted);
            }

            if (IsEnabled(NotificationOption.Collections))
            {
                list.Add(LocalNotificationVO.Type.Collections);
            }

            if (IsEnabled(NotificationOption.Events))
            {
                list.Add(LocalNotificationVO.Type.EventStart);
                list.Add(LocalNotificationVO.Type.EventPostStart);
                list.Add(LocalNotificationVO.Type.EventAlmostDone);
                list.Add(LocalNotificationVO.Type.EventPreEnd);

                list.Add(LocalNotificationVO.Type.NextEventStart);
                list.Add(LocalNotificationVO.Type.NextEventPostStart);
                list.Add(LocalNotificationVO.Type.NextEventAlmostDone);
                list.Add(LocalNotificationVO.Type.NextEventPreEnd);
            }

            if (IsEnabled(NotificationOption.Retention))
            {
                list.Add(LocalNotificationVO.Type.OneDayRetention);
                list.Add(LocalNotificationVO.Type.ThreeDayRetention);
                list.Add(LocalNotificationVO.Type.SevenDayRetention);
            }
        }

    }
}
