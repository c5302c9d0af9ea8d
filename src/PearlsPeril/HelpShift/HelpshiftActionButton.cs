/*
 * Binds a Button to one inbox message action: SetMessageAction sets the label from the action's
 * title and adds a listener that runs the action and then the optional callback.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Helpshift;
using PearlsPeril.Shared;

namespace PearlsPeril.HelpShift
{
  [RequireComponent(typeof(Button))]
  public class HelpshiftActionButton : MonoBehaviour
  {
    [SerializeField] Text label;

    HelpshiftInboxMessage message;
    int index;

    public void SetMessageAction(int index, HelpshiftInboxMessage message, Action onClick)
    {
      this.message = message;
      this.index = index;
      label.text = message.GetActionTitle(index).FilterSurrogates();

      // Each call adds one more listener without removing earlier ones.
      GetComponent<Button>().onClick.AddListener(() => OnClickHandler(onClick));
    }

    void OnClickHandler(Action onClick)
    {
      message.ExecuteAction(index, null);
      if (onClick != null) onClick();
    }
  }
}
