using System;
using Helpshift;
using static PearlsPeril.Shared.PPAdapters;
using UnityEngine;

// ReSharper disable once CheckNamespace
namespace PearlsPeril.HelpShift
{
  /// <summary>
  /// A local inbox message with fixed content, for showing the inbox UI without Helpshift data.
  /// </summary>
  public class DummyHelpshiftInboxMessage : HelpshiftInboxMessage
  {
    string identifier;
    string coverImageFilePath;
    string iconImageFilePath;
    public string title;
    public string titleColor;
    public string body;
    public string bodyColor;
    public string backgroundColor;
    public bool readStatus;
    bool seenStatus;
    HelpshiftInboxMessageActionType actionType;

    public static DummyHelpshiftInboxMessage CreateDummyMessage()
    {
      return new DummyHelpshiftInboxMessage
      {
        identifier = "identifier",
        coverImageFilePath = "coverImageFilePath",
        iconImageFilePath = Application.dataPath + "/Art/UI/Collections/COL-delivery-icon.png",
        title = "Title - test",
        titleColor = "#000000",
        body =
          "Lorem ipsum dolor sit amet, ea sit labitur reformidans, id mea malorum euismod tincidunt, ut vivendo explicari scripserit cum. No pro prima nemore, vix option labitur repudiandae an, eum ei labores rationibus.",
        bodyColor = "#000000",
        backgroundColor = "00CCCC",
        readStatus = false,
        seenStatus = false,
        actionType = HelpshiftInboxMessageActionType.UNKNOWN
      };
    }

    public string GetIdentifier()
    {
      return identifier;
    }

    public string GetCoverImageFilePath()
    {
      return coverImageFilePath;
    }

    public string GetIconImageFilePath()
    {
      return iconImageFilePath;
    }

    public string GetTitle()
    {
      return title;
    }

    public string GetTitleColor()
    {
      return titleColor;
    }

    public string GetBody()
    {
      return body;
    }

    public string GetBodyColor()
    {
      return bodyColor;
    }

    public string GetBackgroundColor()
    {
      return backgroundColor;
    }

    /// <summary>
    /// Computed from the current time on each call, so the message always looks three days old.
    /// </summary>
    public double GetCreatedAt()
    {
      return PPAdapters.Time.GetUtcNowEpochTimePlus(TimeSpan.FromDays(-3));
    }

    public double GetExpiryTimeStamp()
    {
      return PPAdapters.Time.GetUtcNowEpochTimePlus(TimeSpan.FromDays(3));
    }

    /// <summary>
    /// Returns false, so the expiry value above goes unused by callers that check this first.
    /// </summary>
    public bool HasExpiryTimestamp()
    {
      return false;
    }

    public bool GetReadStatus()
    {
      return readStatus;
    }

    public bool GetSeenStatus()
    {
      return seenStatus;
    }

    /// <summary>
    /// Reports three actions whatever the index, and every action has the same title, color and
    /// type.
    /// </summary>
    public int GetCountOfActions()
    {
      return 3;
    }

    public string GetActionTitle(int index)
    {
      return "TODO";
    }

    public string GetActionTitleColor(int index)
    {
      return "#000000";
    }

    public bool IsActionGoalCompletion(int index)
    {
      return false;
    }

    /// <summary>
    /// Does nothing, so clicking an action only runs the button's own callback.
    /// </summary>
    public void ExecuteAction(int index, object activity)
    {
    }

    public HelpshiftInboxMessageActionType GetActionType(int index)
    {
      return actionType;
    }

    public string GetActionData(int index)
    {
      return "TODO";
    }
  }
}
