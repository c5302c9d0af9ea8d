/*
 * Sets a UI card's icon, name and amount labels through serialized references, and exposes its
 * Button's click event.
 */
using UnityEngine;
using UnityEngine.UI;


public class EventItemCard : MonoBehaviour
{
    [SerializeField]
    Image image;
    [SerializeField]
    TMPro.TextMeshProUGUI nameLabel;
    [SerializeField]
    TMPro.TextMeshProUGUI amountLabel;

	public void SetSprite(Sprite s)
	{
        image.SetSprite(s);
	}

    public void SetName(string n)
    {
        nameLabel.text = n;
    }

    public void SetAmount(string a)
    {
        amountLabel.text = a;
    }

    /// <summary>
    /// Looks up the Button on every access, so one must be on this same GameObject.
    /// </summary>
    public virtual Button.ButtonClickedEvent onClick => GetComponent<Button>().onClick;
}
