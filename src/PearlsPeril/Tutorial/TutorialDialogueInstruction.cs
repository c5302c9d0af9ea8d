/*
 * An immutable set of dialogue settings. All three constructors end in the full constructor, and
 * the other two fill the fields they do not take.
 */
using PearlsPeril.Shared;
using UnityEngine;

namespace PearlsPeril.Tutorial
{
	/// <summary>
	/// What the overlay's character says and where: bubble position, character offset, bubble width
	/// (negative keeps the current one), alignment, character and mood.
	/// </summary>
	public class TutorialDialogueInstruction
	{
		public readonly string text;
		public readonly Vector2 bubblePosition;
		public readonly Vector2 offset;
		public readonly int width;
		public readonly BubbleLayout.BubbleGeneralAlignment generalAlignment;
		public readonly BubbleLayout.BubbleEdgeAlignment edgeAlignment;
		public readonly AnimatedCharacter.Name character;
		public readonly AnimatedCharacter.Mood characterMood;
		public readonly bool flipCharacter;
		/// <summary>
		/// A tap on the dark layer closes the tutorial.
		/// </summary>
		public readonly bool activateCloseBehaviour;

		/// <summary>
		/// This overload uses a zero offset and width -1 and does not set activateCloseBehaviour,
		/// so it stays false.
		/// </summary>
		public TutorialDialogueInstruction(string text, Vector2 bubblePosition,
			BubbleLayout.BubbleGeneralAlignment generalAlignment, BubbleLayout.BubbleEdgeAlignment edgeAlignment,
			AnimatedCharacter.Name character, AnimatedCharacter.Mood characterMood, bool flipCharacter)
			: this(text, bubblePosition, Vector2.zero, -1, generalAlignment, edgeAlignment, character, characterMood, flipCharacter)
		{
		}

		/// <summary>
		/// activateCloseBehaviour is never set here, so it keeps its false default.
		/// </summary>
		public TutorialDialogueInstruction(string text, Vector2 bubblePosition, Vector2 offset, int width = -1,
			BubbleLayout.BubbleGeneralAlignment generalAlignment = BubbleLayout.BubbleGeneralAlignment.Left,
			BubbleLayout.BubbleEdgeAlignment edgeAlignment = BubbleLayout.BubbleEdgeAlignment.Center,
			AnimatedCharacter.Name character = AnimatedCharacter.Name.leon,
			AnimatedCharacter.Mood characterMood = AnimatedCharacter.Mood.normal, bool flipCharacter = false)
		{
			this.text = text;
			this.bubblePosition = bubblePosition;
			this.offset = offset;
			this.width = width;
			this.generalAlignment = generalAlignment;
			this.edgeAlignment = edgeAlignment;
			this.character = character;
			this.characterMood = characterMood;
			this.flipCharacter = flipCharacter;
		}

		/// <summary>
		/// maxWidth goes into width, while the alignments stay Left and Center and the character is
		/// not flipped. For example, ("Hi", pos, off, true, 300) gives width 300, leon in a normal
		/// mood, and a dark layer that closes the tutorial.
		/// </summary>
		public TutorialDialogueInstruction(string text, Vector2 bubblePosition, Vector2 offset, bool activateCloseBehaviour = false,
			int maxWidth = -1, AnimatedCharacter.Name characterName = AnimatedCharacter.Name.leon,
			AnimatedCharacter.Mood characterMood = AnimatedCharacter.Mood.normal)
			: this(text, bubblePosition, offset, maxWidth, character: characterName, characterMood: characterMood)
		{
			// This is set after the chained constructor, which is the only place that can make it
			// true.
			this.activateCloseBehaviour = activateCloseBehaviour;
		}
	}
}
