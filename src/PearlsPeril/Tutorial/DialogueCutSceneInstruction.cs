/*
 * Holds the data for one step of a dialogue cutscene: which character appears, its mood and its
 * screen side, plus optional bubble text, bubble position and layout. DialogueCutSceneRoot reads
 * CharacterPosition to pick its left or right character controller and hands the whole instruction
 * on; the properties have private setters, so only the constructors fill them.
 */
using UnityEngine;

using PearlsPeril.Shared;

namespace PearlsPeril.Tutorial
{
    public class DialogueCutSceneInstruction
    {
        public string Text { get; private set; }
        public AnimatedCharacter.Name Character { get; private set; }
        public AnimatedCharacter.Mood CharacterMood { get; private set; }
        public AnimatedCharacter.ScreenPosition CharacterPosition { get; private set; }
        public BubbleLayout.BubbleGeneralAlignment GeneralAlignment { get; private set; }
        public BubbleLayout.BubbleEdgeAlignment EdgeAlignment { get; private set; }
        public Vector2 BubblePosition { get; private set; }
        public Vector2 Offset { get; private set; }
        public int CustomWidth { get; private set; }
        public bool AnimatedBubble { get; private set; }

        /// <summary>
        /// Character-only form: Text stays null, BubblePosition and Offset stay zero,
        /// AnimatedBubble stays false and CustomWidth stays 0, unlike the -1 the full constructor
        /// sets.
        /// </summary>
        public DialogueCutSceneInstruction(
            AnimatedCharacter.Name character,
            AnimatedCharacter.Mood characterMood,
            AnimatedCharacter.ScreenPosition characterPosition)
        {
            this.Character = character;
            this.CharacterMood = characterMood;
            this.CharacterPosition = characterPosition;
        }

        public DialogueCutSceneInstruction(
            AnimatedCharacter.Name character,
            AnimatedCharacter.Mood characterMood,
            AnimatedCharacter.ScreenPosition characterPosition,
            string text,
            Vector2 bubblePosition,
            bool animateBubble = true,
            BubbleLayout.BubbleGeneralAlignment generalAlignment = BubbleLayout.BubbleGeneralAlignment.Left,
            BubbleLayout.BubbleEdgeAlignment edgeAlignment = BubbleLayout.BubbleEdgeAlignment.Center)
        {
            this.Text = text;
            this.Character = character;
            this.CharacterMood = characterMood;
            this.CharacterPosition = characterPosition;
            this.GeneralAlignment = generalAlignment;
            this.EdgeAlignment = edgeAlignment;
            this.BubblePosition = bubblePosition;
            this.AnimatedBubble = animateBubble;
            // Offset is always zero and CustomWidth always -1 from this constructor, since no
            // caller can pass them and the setters are private.
            this.Offset = Vector2.zero;
            this.CustomWidth = -1;
        }
    }
}
