/*
 * Feedback step that pulses every ship icon in one player's grid view. Each icon scales to 1.5x,
 * then 0.8x, then back to its base size, and the step reports finished when the last icon's tween
 * ends. Ships that are not destroyed have their outline hidden first. OnEnd drops the stored
 * references.
 */
using UnityEngine;
using Battleship.GameLogic.Player;
using Battleship.View;
using Battleship.Audio;
using Battleship.Data.Logic;
using Battleship.Data;
using GameSparks.Api.Requests;

namespace Battleship.Feedback
{
	public class FeedbackRevealShips : IFeedback
	{
		public FeedbackRevealShips(Game game, string playerId)
		{
			
			m_IsFinished = false;

			m_Game = game;

			m_Player = m_Game.GetPlayerById(playerId);
			
			m_PlayerGridView = m_Player.UIGridView as UIGridView;

		}

		Vector3 m_TargetScale = Vector3.zero;


		public void OnStart()
		{
			done = 0;

			m_PlayerShipView = m_PlayerGridView.playerShipView;

			// Vector3.zero marks the base scale as not yet captured; it is read once from the
			// first icon, so later runs reset every icon to that same size.
			if(m_TargetScale == Vector3.zero)
				m_TargetScale = m_PlayerShipView[0].shipIcon.transform.localScale;
			
			for (int i = 0; i < m_PlayerShipView.Length; ++i)
			{
				m_PlayerShipView[i].shipIcon.transform.localScale = m_TargetScale;
				
				if (!GridLogic.IsShipDestroyed(m_PlayerShipView[i].ship))
				{
					m_PlayerShipView[i].ShowOutline(false);
				}
				
				_FirstAnim(m_PlayerShipView[i].shipIcon);
			}
		}

		private float m_AnimTime = 0.15f;

		void _FirstAnim(GameObject shipObj)
		{
			LeanTween.scale(shipObj, m_TargetScale * 1.5f,m_AnimTime).setOnComplete(()=>
			{
				_SecondAnim(shipObj);
			});
		}
		void _SecondAnim(GameObject shipObj)
		{
			LeanTween.scale(shipObj, m_TargetScale * 0.8f,m_AnimTime).setOnComplete(()=>
				{
					_ThirdAnim(shipObj);
				});

		}

		void _ThirdAnim(GameObject shipObj)
		{
			// The last stage takes half as long, 0.075 s against 0.15 s for each of the first two.
			LeanTween.scale(shipObj, m_TargetScale ,m_AnimTime/2f).setOnComplete(_EndAnim);
		}

		void _EndAnim()
		{
			// Counts icons whose pulse has ended; with 5 ships, the fifth completion sets
			// finished.
			if (++done == m_PlayerShipView.Length)
				m_IsFinished = true;
		}

		public void OnUpdate()
		{
		}
		
		bool m_IsFinished;
		int done;
		public bool IsFinished()
		{
			return m_IsFinished;
		}

		public void OnEnd()
		{
			m_Game = null;
			m_Player = null;
			m_PlayerGridView = null;
			m_PlayerShipView = null;
		}

		Game m_Game;
		GamePlayer m_Player;
		UIGridView m_PlayerGridView;
		UIPlayerShipView[] m_PlayerShipView;
	}
}
