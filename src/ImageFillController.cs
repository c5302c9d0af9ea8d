/*
 * Sets an Image's fill amount and switches its sprite and tint between an incomplete pair and a
 * complete pair. Awake falls back to the Image's current sprite for any sprite left empty, then
 * re-applies the existing fill so the look is right from the start.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class ImageFillController : MonoBehaviour
{
    [SerializeField] Sprite incompleteSprite;
    [SerializeField] Sprite completeSprite;

    private Image fillImage;

    [SerializeField] Color incompleteTint = Color.white;
    [SerializeField] Color completeTint = Color.white;

    ///<summary> Set fillImage fill amount and swap sprite as appropriate.</summary>
    public float FillAmount
    {
        get { return fillImage.fillAmount; }
        set 
        {
            fillImage.fillAmount = value;

            // Any value of 1 or more selects the complete sprite and tint.
            if(value >= 1f)
            {
                fillImage.color = completeTint;
                fillImage.SetSprite(completeSprite);
            }
            else
            {
                fillImage.color = incompleteTint;
                fillImage.SetSprite(incompleteSprite);
            }
        }
    }
    
    

    void Awake()
    {
        fillImage = this.GetComponent<Image>();

        if (completeSprite == null)
            completeSprite = fillImage.sprite;

        if (incompleteSprite == null)
            incompleteSprite = fillImage.sprite;

        FillAmount = fillImage.fillAmount;
    }
}
