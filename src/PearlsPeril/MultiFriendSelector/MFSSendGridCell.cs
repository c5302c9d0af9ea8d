/*
 * One row of the send grid: shows a friend's first name and picture and keeps its toggle and the
 * bound SendRequest's selected flag in step. Init must run before InitPicture, which reads the
 * bound record.
 */
using PearlsPeril.Shared;
using UnityEngine;
using UnityEngine.UI;
using Alsanor.UI;

namespace PearlsPeril.MultiFriendSelector
{
	public class MFSSendGridCell : ATableViewDataCell
	{
		//--- Editor Fields ----------------------------
		[SerializeField]
		private Text nameLabel;
		[SerializeField]
		private FacebookUserPicture friendPicture;
	    public Toggle toggle;


	    private SendRequest _data;


		//--- Unity Methods ----------------------------
        private void Awake()
        {
            toggle.onValueChanged.AddListener(toggleChanged);
        }

		//--- Other Methods ----------------------------
	    private void toggleChanged(bool selected)
	    {
	        // Writes through to the shared record, so the grid's counts and the send see the
	        // change.
	        _data.selected = selected;
	    }

	    public virtual void Init(SendRequest data)
		{
		    _data = data;
			nameLabel.text = data.friend.first_name;
            toggle.isOn = data.selected;
		}

		public Coroutine InitPicture()
		{
			// Returns the coroutine so callers can wait on the image load.
			return friendPicture.LoadUserImage(_data.friend.id);
		}
	}
}
