/*
 * Built from the journal JSON; Captions copies the three caption fields into an array once, so
 * later field changes don't show.
 */
namespace PearlsPeril.Journal
{
	public class JournalTextConfig
	{
		public string caption_1;

		public string caption_2;

		public string caption_3;

		private string[] _captions;

		public string[] Captions
		{
			get
			{
				if (_captions == null)
				{
					_captions = new string[3];
					_captions[0] = caption_1;
					_captions[1] = caption_2;
					_captions[2] = caption_3;
				}
				return _captions;
			}
		}
	}
}
