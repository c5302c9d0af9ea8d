/*
 * Shows one resource reward: it activates itself, takes its icon from the sprite library under the
 * reward item's name and writes the item's amount as the label.
 */
using PearlsPeril.GameState;
using PearlsPeril.Shared;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Alsanor.UguiExtensions.SpriteLibrary;

namespace PearlsPeril.AdventureClubs.TLQ.Components
{
	public class AdventureClubTLQMysteryGiftRewardView : MonoBehaviour
	{
		[SerializeField]
		private NamedSpriteLibrary spriteLibrary;

		[SerializeField]
		private Image icon;

		[SerializeField]
		private TextMeshProUGUI amountLabel;

		public void Show(Reward<Resource> reward)
		{
			gameObject.SetActive(true);
			icon.sprite = spriteLibrary.FindSprite(reward.Item.Name);
			amountLabel.text = reward.Item.Amount.ToString();
		}
	}
}
