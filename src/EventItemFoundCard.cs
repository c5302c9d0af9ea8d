/*
 * Fills a found-item card with a sprite and with the found amount and points earned as plain
 * integer text. Start hides the particle object and the points label, and nothing in this class
 * turns them back on.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class EventItemFoundCard : MonoBehaviour
{
    [SerializeField] public Image image;
    [SerializeField] public Animation animationComponent;
    [SerializeField] public ParticleSystem particles;
    [SerializeField] public TextMeshProUGUI amountFoundLabel;
    [SerializeField] public TextMeshProUGUI pointsEarnedLabel;

    private void Start() {
        particles.gameObject.SetActive(false);
        pointsEarnedLabel.gameObject.SetActive(false);
    }

    public void SetSprite(Sprite s) {
        image.SetSprite(s);
    }

    public void SetAmountFound(int n) {
        amountFoundLabel.text = n.ToString();
    }

    public void SetPointsEarned(int n) {
        pointsEarnedLabel.text = n.ToString();
    }
}
