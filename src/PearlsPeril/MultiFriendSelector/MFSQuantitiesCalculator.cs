/*
 * Splits a needed number of friends across active, inactive and invitable players. SetQuantities
 * gives how many of each are available, and SetRatios gives the weights; both must be set before
 * Calculate. The results are read through ActivePlayers, InactivePlayers and InvitablePlayers.
 */
using System;
using PearlsPeril.Localization;
using PearlsPeril.Shared;
using UnityEngine.UI;
using UnityEngine;

namespace PearlsPeril.MultiFriendSelector
{
	public class MFSQuantitiesCalculator 
	{
		private int _activePlayersInput;
		private int _inactivePlayersInput;
		private int _invitablePlayersInput;

		private int _activePlayersOutput;
		private int _inactivePlayersOutput;
		private int _invitablePlayersOutput;

		private Ratios _ratios;

		public int ActivePlayers => _activePlayersOutput;
		public int InactivePlayers => _inactivePlayersOutput;
		public int InvitablePlayers => _invitablePlayersOutput;

		public MFSQuantitiesCalculator SetQuantities(int active, int inactive, int invitable)
		{
			_activePlayersInput = active;
			_inactivePlayersInput = inactive;
			_invitablePlayersInput = invitable;
			return this;
		}

		public MFSQuantitiesCalculator SetRatios(Ratios ratios)
		{
			_ratios = ratios;
			return this;
		}

		public void Calculate(int totalNeeded)
		{
			// Each share is truncated by the int cast and capped at what is available.
			_activePlayersOutput = (int)Math.Min(totalNeeded * _ratios.ActiveRatio, _activePlayersInput);
			_inactivePlayersOutput = (int)Math.Min(totalNeeded * _ratios.InactiveRatio, _inactivePlayersInput);
			_invitablePlayersOutput = (int)Math.Min(totalNeeded * _ratios.InvitableRatio, _invitablePlayersInput);

			int accumulatedTotal = _activePlayersOutput
				+ _inactivePlayersOutput
				+ _invitablePlayersOutput;
			
		// Truncation and caps can leave a shortfall. Each pass adds one to every group that still
		// has spares, in the order active, inactive, invitable, and the loop stops when no group
		// can grow. For example, equal ratios, totalNeeded 10 and availability 2/10/10 give 2/3/3
		// at first, then 2/4/4. If fewer are available than needed, each output equals its input.
		while (accumulatedTotal < totalNeeded)
			{
				bool breakOut = false;

				if (accumulatedTotal < totalNeeded 
					&& _activePlayersOutput < _activePlayersInput)
				{
					++_activePlayersOutput;
					++accumulatedTotal;
					breakOut = true;
				}
				if (accumulatedTotal < totalNeeded 
					&& _inactivePlayersOutput < _inactivePlayersInput)
				{
					++_inactivePlayersOutput;
					++accumulatedTotal;
					breakOut = true;
				}
				if (accumulatedTotal < totalNeeded 
					&& _invitablePlayersOutput < _invitablePlayersInput)
				{
					++_invitablePlayersOutput;
					++accumulatedTotal;
					breakOut = true;
				}

				if (!breakOut)
					break;
			}
		}
	}
}
