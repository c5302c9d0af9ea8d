/*
 * Defines the kinds of chat message, a message contract with id, creation time and display flags,
 * and an entry initialized from one message.
 */
using System;

namespace PearlsPeril.AdventureClubs.Chat
{
	public enum ChatMessageType
	{
		Welcome,
		Member,
		Own,
		System
	}

	public interface IChatMessage
	{
		ChatMessageType Type
		{
			get;
			set;
		}
		int Id
		{
			get;
			set;
		}

		int CreatedAt
		{
			get;
			set;
		}

		bool ForceScrolling
		{
			get;
			set;
		}

		bool IsHead
		{
			get;
			set;
		}
	}

	public interface IChatEntry
	{
		void Init(IChatMessage message);
	}
}
