/*
 * Sets up one reward tile for a daily puzzle day. It shows a checkmark once the day is played and
 * the reward view otherwise, with the amount and an icon looked up by name in a sprite library.
 */
using UnityEngine;
using TMPro;
using PearlsPeril.DailyPuzzle;
using Alsanor.UguiExtensions.SpriteLibrary;
using PearlsPeril.Shared;
using UnityEngine.UI;

public class DailyPuzzleRewardController : MonoBehaviour
{

    [SerializeField]
    private TextMeshProUGUI headlinelabel;

    [SerializeField]
    private Image rewardImage;

    [SerializeField]
    private Image checkmarkImage;

    [SerializeField]
    private RectTransform rewardView;

    [SerializeField]
    private TextMeshProUGUI rewardLabel;

    [SerializeField] 
    private SpriteLibrary rewardSpriteLibrary;

    public void SetData(DailyPuzzleDayVO data)
    {
        checkmarkImage.gameObject.SetActive(data.state == DailyPuzzleModel.DayState.PLAYED);
        rewardView.gameObject.SetActive(data.state != DailyPuzzleModel.DayState.PLAYED);
        // Special days hide the reward view whatever their state.
        if (data.IsSpecial) {
            rewardView.gameObject.SetActive(false);
        }

        // Special days take the amount from the randomly drawn special reward rather than from the
        // base entry.
        var amount = !data.IsSpecial ? data.reward.amount : data.reward.specialReward.amount;
        rewardLabel.text = amount.ToString();

        string iconName = DailyPuzzleDayController.RewardIconName(data.reward);
        rewardImage.SetSprite(rewardSpriteLibrary[iconName]);
    }
}
