/*
 * Lists missions by id, each with a single-currency reward and a list of tasks. Reward type and
 * amount are derived from whichever reward field is positive, checked in a fixed order.
 */
using System.Collections.Generic;

namespace PearlsPeril.Config
{
	public class MissionsConfig : List<MissionConfigEntry>
	{
		public MissionsConfig () {}

		/// <summary>
		/// Returns null when no mission has the id.
		/// </summary>
		public MissionConfigEntry GetConfig(int id)
		{
			 return Find (delegate(MissionConfigEntry entry) 
				{ return entry.id == id;  });
		}
	}


	public class MissionConfigEntry 
	{
		public int id;
		public MissionRewardConfigEntry reward;
		public List<MissionTaskConfigEntry> tasks;
	}

	public class MissionRewardConfigEntry 
	{
		public int energy;
		public int coins;
		public int cash;

		public RewardType Type
		{
			get
			{
				// Energy is checked before coins, and coins before cash. So energy 0, coins 50,
				// cash 10 gives COINS, and Amount returns 50 by the same order.
				if (energy > 0)
				{
					return RewardType.ENERGY;
				}
				else if (coins > 0)
				{
					return RewardType.COINS;
				}
				else if (cash > 0)
				{
					return RewardType.CASH;
				}
				else
				{
					// A reward whose three values are all zero or negative has no type, and Amount
					// and Name throw for it too.
					throw new System.Exception("No reward type found");
				}
			}
		}

		public int Amount
		{
			get
			{
				if (energy > 0)
				{
					return energy;
				}
				else if (coins > 0)
				{
					return coins;
				}
				else if (cash > 0)
				{
					return cash;
				}
				else
				{
					throw new System.Exception("No reward amount found");
				}
			}
		}

		public string Name
		{
			get
			{
				// The result is the lower-cased enum name of Type.
				return Type.ToString().ToLower();
			}
		}
	}

	public class MissionTaskConfigEntry 
	{
		public TaskType type;
		public int amount;
		public object info;

		public int infoAsInt
		{
			// Convert.ToInt32 turns null into 0, throws on a non-numeric string and rounds a
			// fractional number to the nearest even integer at .5.
			get{ return System.Convert.ToInt32(info); }
		}
	}
}
