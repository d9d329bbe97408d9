/*
 * Record describing a match opponent: id, display name, star count, commander, player index,
 * avatar data and the IsFakeMPMatch flag. Values come from the constructor and change only through
 * the Override methods and SetAvatar. Rank is not stored; it is computed from the stars through
 * RankSystem on every read, so OverrideStars also changes the reported rank.
 */
using System;
using GameSparks.Api.Responses;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Battleship.Ranks;
using FENLEREN.Core;
using FENLEREN.Utils;
namespace Battleship.Data
{
	[Serializable]
	public class OpponentInfo
	{
		private string m_Id;
		private string m_DisplayName;
		private int m_Stars;
		private Sprite m_Avatar;
		private AvatarData m_AvatarData;
		private string m_Commander;
		private int m_PlayerIndex;

		public string Id
		{
			get
			{
				return m_Id;
			}
		}

		public string DisplayName
		{
			get
			{
				return m_DisplayName;
			}
		}

		public int Stars
		{
			get
			{
				return m_Stars;
			}
		}

		public int Rank
		{
			get
			{
				return RankSystem.GetRankFromStars(m_Stars);
			}
		}

		public bool IsFakeMPMatch { get; private set; }

		public Sprite Avatar
		{
			get
			{
				return m_Avatar;
			}
		}

		public AvatarData DataAvatar
		{
			get
			{
				return m_AvatarData;
			}
		}

		public string Commander
		{
			get
			{
				return m_Commander;
			}
		}

		public int PlayerIndex
		{
			get
			{
				return m_PlayerIndex;
			}
		}

		public OpponentInfo(string id, string commander, string dName, int stars, bool isFakeMpMatch, AvatarData avatarData, int playerIndex)
		{
			this.m_Id = id;
			this.m_DisplayName = dName;
			this.m_Stars = stars;
			this.IsFakeMPMatch = isFakeMpMatch;
			// The sprite starts null even when avatar data is given; it must be supplied later
			// through SetAvatar.
			this.m_Avatar = null;
			this.m_AvatarData = avatarData;
			this.m_Commander = commander;
			this.m_PlayerIndex = playerIndex;
			CheckOpponentDisplayName();
		}

		/// <summary>
		/// Replaces the index set at construction; nothing else in this class depends on it.
		/// </summary>
		public void OverrideIndex(int newIndex)
		{
			m_PlayerIndex = newIndex;
		}

		public void OverrideStars(int stars)
		{
			m_Stars = stars;
		}

		public void OverrideName(string name)
		{
			m_DisplayName = name;
		}

		public void SetAvatar(Sprite s)
		{
			m_Avatar = s;
		}

		void CheckOpponentDisplayName()
		{
		}
	}
}
