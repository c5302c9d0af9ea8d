/*
 * Shows one club member's profile. Init fills the member panel, writes how long the member has
 * been in the club, and keeps the member and a callback so the expel button can hand that member
 * back to the caller. The injected services are filled in Awake, so Init must run after Awake.
 */
using PearlsPeril.Island;
using System;
using PearlsPeril.AdventureClubs;
using PearlsPeril.AdventureClubs.Components;
using PearlsPeril.Localization;
using PearlsPeril.Shared;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Alsanor.MinMVC;

public class AdventureClubsMemberProfileView : ContextBehaviour {
    [Inject]
    public ILocalizationService localization;

    [Inject]
    public IPPTime ppTime;

    [SerializeField]
    private AdventureClubsMemberPanel memberItemView;

    [SerializeField]
    private Button expelButton;

    [SerializeField]
    private TextMeshProUGUI memberInfoLabel;

    private Action<AdventureClubMemberModel> onExpelMemberClicked;
    private AdventureClubMemberModel member;

    private void Awake ()
    {
        expelButton.onClick.AddListener(OnExpelMemberClicked);
        Context.Inject(this);
    }

    private void OnDestroy ()
    {
        // Removes the listener added in Awake so the button keeps no handler pointing at this
        // destroyed view.
        expelButton.onClick.RemoveListener(OnExpelMemberClicked);
    }

    //===========================================
    //GENERAL METHODS
    //===========================================

    public void Init (AdventureClubMemberModel member, Action<AdventureClubMemberModel> onExpelMemberClicked)
    {
        this.onExpelMemberClicked = onExpelMemberClicked;
        this.member = member;

        memberItemView.Setup(member);
        // Both epoch values are taken as seconds. For example, now 1000 and CreatedAt 400 give a
        // 600-second span, which is 10 minutes.
        TimeSpan memberSince = TimeSpan.FromSeconds(ppTime.UtcNowEpoch - member.CreatedAt);
        string memberSinceText = memberSince.ToInfoBubbleString(localization.LocalizedTimeUnitsDictionary);

        memberInfoLabel.text = localization.GetText("popup.families.member_profile.member_since") + " " +
            memberSinceText;
    }

    private void OnExpelMemberClicked ()
    {
        // Relies on the member and callback that Init stored, so Init must have run before the
        // button can be clicked.
        onExpelMemberClicked.Invoke(member);
    }
}
