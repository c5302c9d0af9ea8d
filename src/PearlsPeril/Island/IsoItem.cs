/*
 * Runtime state of one island item built from its config. The category flags and MaxLevel are
 * fixed in the constructor, while Level, State and the mode flags change during play. Most
 * properties are derived from the combination of State, Level and the category flags.
 */
using PearlsPeril.GameState;
using UnityEngine;

namespace PearlsPeril.Island
{
	public class IsoItem
	{
		/// <summary>
		/// Negative levels mark special cases: -2 is a locked monument and -1 is an item under
		/// construction.
		/// </summary>
		public const int MONUMENT_LOCKED_LEVEL = -2;
		public const int UNDER_CONSTRUCTION_LEVEL = -1;

		private int level;

		public IsoItem(IsoItemConfig config)
		{
			Config = config;

			// The maximum level is the index of the last config level, or 0 when there is none.
			// The Level setter clamps against it, so it has to be set first.
			MaxLevel = Config.GetMaxLevel();
			IsPlant = IsCategory(IsoCategory.PLANTS);
			IsDecoration = IsCategory(IsoCategory.DECORATIONS);
			IsBuilding = IsCategory(IsoCategory.BUILDINGS);
			IsCloud = IsCategory(IsoCategory.CLOUDS);
			IsMonument = IsCategory(IsoCategory.MONUMENTS);
			IsBlocker = IsCategory(IsoCategory.BLOCKER);
			// Starts with a null preview config, so IsInPreviewMode stays false until a real
			// preview is assigned.
			ResetPreviewConfig();
		}

		public IntVector2 DisplayedGridPosition { get; set; }

		public IntVector2 GridPosition { get; set; }

		public IsoItemState State { get; set; }

		public bool IsFriendReward { get; set; }

		public IsoItemConfig Config { get; private set; }

		public bool IsPlant { get; private set; }

		public bool IsDecoration { get; private set; }

		public bool IsBuilding { get; private set; }

		public bool IsCloud { get; private set; }

		public bool IsMonument { get; private set; }

		public bool IsBlocker { get; private set; }

		public bool IsInMovementMode { get; set; }

		public bool IsConnectable { get; set; }

		public bool IsContractFinished { get; set; }

		public bool IsCloudSelectable { get; set; }

		public IPreviewIsoItemConfig PreviewConfig { get; set; }

		public void ResetPreviewConfig()
		{
			PreviewConfig = new NullPreviewIsoItemConfig();
		}

		public bool IsInPreviewMode
		{
			get { return PreviewConfig.PreviewType != PreviewType.Undefined; }
		}

		public bool IsMaxLevel
		{
			get { return Level == MaxLevel; }
		}

		public int MaxLevel { get; private set; }

		public int Level
		{
			get { return level; }
			// The value is clamped to the range from -2 to MaxLevel; with MaxLevel 3, setting 5
			// stores 3 and setting -5 stores -2.
			set { level = Mathf.Clamp(value, MONUMENT_LOCKED_LEVEL, MaxLevel); }
		}

		public bool CanAdvanceLevel
		{
			get
			{
				// An upgrade-complete item can only advance while its contract is unfinished; a
				// construction-complete item can always advance.
				return State == IsoItemState.ConstructionComplete ||
				       (State == IsoItemState.UpgradeComplete && !IsContractFinished);
			}
		}

		public bool NeedsConstruction
		{
			// A negative level covers both the locked (-2) and the under-construction (-1) cases.
			get { return Level < 0 && State == IsoItemState.Default; }
		}

		public bool IsUpgradeable
		{
			get { return IsBuilding || IsMonument; }
		}

		public bool HasUpgradeTimer
		{
			get { return HasFinishedUpgradeTimer || HasActiveUpgradeTimer; }
		}

		private bool HasFinishedUpgradeTimer
		{
			get { return State == IsoItemState.UpgradeComplete || State == IsoItemState.ConstructionComplete; }
		}

		public bool HasActiveUpgradeTimer
		{
			get { return State == IsoItemState.Upgrading || State == IsoItemState.UnderConstruction; }
		}

		public bool IsLocked
		{
			get { return Level == MONUMENT_LOCKED_LEVEL; }
		}

		public bool IsUnderConstruction
		{
			get { return Level == UNDER_CONSTRUCTION_LEVEL; }
		}

		public int Prestige
		{
			get { return Config.GetPrestigeForLevel(Level); }
		}

		public bool IsSelectable
		{
			get
			{
				// Clouds are selectable only when IsCloudSelectable is set; every other item is
				// selectable unless it is a blocker.
				return IsCloud ? IsCloudSelectable : !IsBlocker;
			}
		}

		public bool IsMoveable
		{
			get { return !IsBlocker && !IsCloud && !IsMonument; }
		}

		public bool IsOfCategories(params string[] categories)
		{
			foreach (var category in categories)
			{
                if (IsCategory(category)) return true;
			}
			return false;
		}

		public bool IsCategory(string category)
		{
			// An item without a config matches no category.
			return Config != null && Config.category == category;
		}

		public override string ToString()
		{
			return string.Format(
				"[IsoItem: id={0}, gridPosition={1}, displayedGridPosition={2}, _level={3}, state={4} type={5}]"
				, Config.id, GridPosition, DisplayedGridPosition, level, State, Config.category);
		}
	}
}
