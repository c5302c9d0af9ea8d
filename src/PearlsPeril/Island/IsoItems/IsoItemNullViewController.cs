using UnityEngine;

namespace PearlsPeril.Island.IsoItems
{
	/// <summary>
	/// Used to display a IsoItem view without the need of a IsoItem
	/// </summary>
	public class IsoItemNullViewController : IsoItemViewController
	{

		protected override bool CanRunLiftAnimation { get { return false;}}
		protected override bool ShouldSortToFront { get { return false;}}
		protected override bool ShouldDisplayOutline { get { return false; }}

		/// <summary>
		/// Base Init is not called, so no item or view is stored and the base class cannot draw or
		/// update anything.
		/// </summary>
		public override void Init(IsoItem isoItem, IsoItemView isoItemView) { }

		protected override void InitializeView() { }

		protected override void OnDeselected() { }

		public override Vector2 GetToolTipPosition()
		{
			return Vector2.zero;
		}

		public override void SetSprite(IsoItemSpriteData spriteData)
		{
			//no sprite for the null view controller, sorry
		}

		public override void SetConstructionSprite(IsoItemSpriteData constructionData)
		{
			//no sprite for the null view controller, sorry
		}

		public override void SetAnimationFrames(Sprite[] animationSprites)
		{
			//no animation frames for the null view controller, sorry
		}
	}
}
