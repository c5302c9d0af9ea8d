/*
 * Shows or hides the tutorial dialog. When shown, the speech bubble is placed, aligned and given
 * its text, and the character is loaded as leon in a happy mood; when hidden, only the objects are
 * deactivated.
 */
using PearlsPeril.Shared;
using UnityEngine;
using UnityEngine.UI;

namespace PearlsPeril.Tutorial {
    public class TutorialDialogController : MonoBehaviour {
        [SerializeField] private BubbleLayout bubbleLayout;
        
        public void Show(bool state, Vector2 position, string message = null, BubbleLayout.BubbleGeneralAlignment gAlignment = BubbleLayout.BubbleGeneralAlignment.Left, BubbleLayout.BubbleEdgeAlignment eAlignment = BubbleLayout.BubbleEdgeAlignment.Center) {
            
            // Position, message and alignments are ignored when state is false; a null message is
            // passed straight to SetText.
            gameObject.SetActive(state);
            
            var tutorialCharacter = GetComponent<AnimatedCharacter>();
            
            if (state){
                bubbleLayout.GetComponent<RectTransform>().anchoredPosition = position;
                bubbleLayout.generalAlignment = gAlignment;
                bubbleLayout.edgeAlignment = eAlignment;
                bubbleLayout.SetText (message);
                
                tutorialCharacter.gameObject.SetActive(true);
                tutorialCharacter.LoadCharacter(AnimatedCharacter.Name.leon, AnimatedCharacter.Mood.happy);
            } else {
                tutorialCharacter.gameObject.SetActive(false);
            }
        }
    }
}
