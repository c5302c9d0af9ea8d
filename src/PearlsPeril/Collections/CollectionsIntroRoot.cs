/*
 * Supplies a fixed one-part intro scene to the prologue system, built in code rather than parsed.
 * The character slots place edwin and pearl between two empty slots. In the one part, edwin speaks
 * the "edwin1" line while pearl stays silent, and the background is the serialized sprite.
 * LoadLocalization maps "edwin1" to the collections introduction text, and both loaders end
 * without yielding anything.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using PearlsPeril.Localization;
using PearlsPeril.Prologue;
using PearlsPeril.Shared;
using Alsanor.Coroutines;
using Alsanor.MinMVC;
using Alsanor.Signals;

namespace PearlsPeril.Collections
{
    public class CollectionsIntroRoot : PrologueRoot
    {
        [Inject]
        IJsonParser jsonParser;

        [SerializeField]
        private Sprite backgroundImage;

        protected override IEnumerator LoadPrologueData()
        {
            string edwin = AnimatedCharacter.Name.edwin.ToString();
            string pearl = AnimatedCharacter.Name.pearl.ToString();
            string mood = AnimatedCharacter.Mood.normal.ToString();

            prologueMap = new PrologueMap
            {
                chars = new[]
                {
                    "",
                    edwin,
                    pearl,
                    ""
                },
                parts = new List<List<PrologueCharacterLine>>
                {
                    new List<PrologueCharacterLine>
                    {
                        // The speech value "edwin1" is a localization key, and it must match the
                        // entry that LoadLocalization adds.
                        new PrologueCharacterLine
                        {
                            character = edwin,
                            animation = mood,
                            action = "speech",
                            speech = "edwin1"
                        },
                        new PrologueCharacterLine
                        {
                            character = pearl,
                            animation = mood,
                            action = "silent"
                        }
                    }
                }
            };
            backgroundSprite = backgroundImage;

            yield break;
        }

        protected override IEnumerator LoadLocalization()
        {
            localizationDict = new LocalizedDictionary
            {
                { "edwin1", localization.GetText("popup.collections.introduction_NEW") }
            };

            yield break;
        }
    }
}
