/*
 * Shows one dialogue step for a character: loads the requested character and mood, then pops up a
 * text bubble by fading it in and scaling it up at the instruction's position plus offset. The
 * bubble stays hidden while the character loads and when the text is empty.
 */
using DG.Tweening;
using PearlsPeril.Shared;
using UnityEngine;

namespace PearlsPeril.Tutorial
{
public class DialogueCharacterController : AnimatedCharacter
{
    [SerializeField]
    private BubbleLayout bubbleLayout;

    [SerializeField]
    private bool flipHorizontal;

    private bool characterInitialized;

    protected override void Awake()
    {
        bubbleLayout.gameObject.SetActive(false);
        base.Awake();
    }

    public System.Collections.IEnumerator ShowDialogue(DialogueCutSceneInstruction instruction)
    {
        bubbleLayout.gameObject.SetActive(false);

        yield return LoadCharacter(instruction.Character.ToString(),
                                    instruction.CharacterMood.ToString());

        // Flipping negates the x scale, so it is applied only on the first dialogue; later calls
        // would flip the character back.
        if(flipHorizontal && !characterInitialized)
        {
            FlipHorizontally();
        }

        characterInitialized = true;

        yield return null; // Make sure bubble size is correct

        if(!string.IsNullOrEmpty(instruction.Text))
        {
            var cg = bubbleLayout.GetComponent<CanvasGroup>();
            cg.DOKill(false);
            cg.alpha = 0.0f;

            bubbleLayout.gameObject.SetActive(true);

            var rt = bubbleLayout.GetComponent<RectTransform>();
            rt.DOKill(false);
            rt.anchoredPosition = instruction.BubblePosition + instruction.Offset;

            rt.localScale = Vector3.zero;

            bubbleLayout.SetText(instruction.Text);
            bubbleLayout.generalAlignment = instruction.GeneralAlignment;
            bubbleLayout.edgeAlignment = instruction.EdgeAlignment;

            cg.DOFade(1.0f, 0.5f);
            rt.DOScale(Vector3.one, 0.2f).SetEase(Ease.OutExpo);

            // A negative CustomWidth leaves the bubble's current width unchanged.
            if(instruction.CustomWidth >= 0)
            {
                bubbleLayout.bubbleWidth = instruction.CustomWidth;
            }

            cg.alpha = 1.0f;
        }
    }

    private void FlipHorizontally()
    {
        Vector3 charScale = character.transform.localScale;

        charScale.x *= -1.0f;

        character.transform.localScale = charScale;
    }
}
}
