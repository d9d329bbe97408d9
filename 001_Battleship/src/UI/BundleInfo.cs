/*
 * Serializable holder that gives read-only access to two images assigned in the Inspector: a
 * commander avatar and an arena background.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Battleship.UI
{
	[Serializable]
	public class BundleInfo 
	{
		[SerializeField] private Image m_CommanderAvatar;
		[SerializeField] private Image m_ArenaBg;

		public Image CommanderAvatar
		{
			get
			{
				return m_CommanderAvatar;
			}
		}
		
		public Image ArenaBg
		{
			get
			{
				return m_ArenaBg;
			}
		}
	}
}
