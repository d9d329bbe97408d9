/*
 * Plays the coin toss that shows who moves first. The constructor makes the animations overlay
 * visible and queues a coin animation for the current player. That animation spawns the coin
 * prefab under the main camera, loads both commanders' coin faces, and queues a background fade,
 * every animator in the prefab, and the first player's turn start, in that order. Gameplay input
 * is off from its OnStart until its OnEnd, which also destroys the coin.
 */
using Battleship.Audio;
using Battleship.Data;
using Battleship.Feedback;
using Battleship.UI;
using Battleship.UI.MenuSystem;
using Battleship.View;

using UnityEngine;

namespace Battleship
{
	public class FeedbackCoinToss : FeedbackQueue
	{
		Game m_Game;

		public FeedbackCoinToss(Game game)
		{
			m_Game = game;
            MenuManager.Instance.AnimationsOverlay.SetVisible(true);
            Add(new FeedbackCoinAnim(m_Game, m_Game.GetCurrentPlayer()));
		}


		private class FeedbackCoinAnim : FeedbackQueue
		{
			GamePlayer m_FirstPlayer; 
			Battleship.Data.Game m_Game;
			GameObject m_CoinObject;

			public FeedbackCoinAnim(Game game, GamePlayer firstPlayer) : base()
			{
				m_FirstPlayer = firstPlayer;
				m_Game = game;

				m_Game.GetOpponentForPlayer(m_FirstPlayer.playerId);


				GameObject coinObject = ResourceManager.LoadAnimation ("CoinToss", "ingame");
				
				m_CoinObject = UnityEngine.Object.Instantiate(coinObject, Camera.main.transform);

				CoinTossObject cto = m_CoinObject.GetComponent<CoinTossObject>();

				Sprite playerCoinSprite = _GetPlayerCoinSprite(m_FirstPlayer.commanderId);
				Sprite opponentCoinSprite = _GetPlayerCoinSprite(game.GetOpponentForPlayer(m_FirstPlayer.playerId).commanderId);

                // The third argument tells the coin whether the first player is the local player.
                cto.LoadFaces (playerCoinSprite,
				               opponentCoinSprite,
				               m_Game.GetLocalPlayer() == m_FirstPlayer);

				// Faces stay hidden until the background fade ends above zero alpha.
				cto.ToggleFaces(false);



				FeedbackAnimator[] animators = m_CoinObject.GetComponentsInChildren<FeedbackAnimator>();

				FeedbackList animList = new FeedbackList();
				foreach(FeedbackAnimator an in animators)
				{
					// Only the root object's animator hides when it finishes; none of the
					// animators return to a pool.
					bool hideWhenFinished = an.gameObject == m_CoinObject;
					an.SetReturnToPool(false, hideWhenFinished);
					animList.Add(an);
				}

				Add(new FeedbackCoinBGFade(cto, 0, 0.5f));
				Add(animList);
				Add(new FeedbackStartTurn(game, firstPlayer,false));
			}

			Sprite _GetPlayerCoinSprite(string commanderId)
			{
				// The sprite name is the upper-cased commander id followed by _Coin.png.
				return ResourceManager.LoadResource<Sprite>(commanderId.ToUpper()+"_Coin" + ".png", "Textures/Coins/", "coin_textures", "ingame");
			}

			public override void OnEnd()
			{
				MenuManager.Instance.GetMenu<GameplayMenu>().ToggleInput(true);
				GameObject.Destroy(m_CoinObject);
			}

			public override void OnStart()
			{
				MenuManager.Instance.GetMenu<GameplayMenu>().ToggleInput(false);
				base.OnStart();
				AudioSystem.Instance.PlayAudioFile(EAudioFile.SoundCoinToss, true);
			}
		}


		private class FeedbackCoinBGFade : IFeedback
		{
			MeshRenderer m_MeshRend;
			bool m_Finished;

			float m_StartVal;
			float m_FinalVal;

			UnityEngine.Color m_Color;

			CoinTossObject m_CTO;

			public FeedbackCoinBGFade(CoinTossObject coinObject, float startVal, float finalVal)
			{

				m_CTO = coinObject;

				m_MeshRend = coinObject.bgRend;
				// The shared material is changed, so the alpha applies to every renderer that uses
				// it.
				m_Color = m_MeshRend.sharedMaterial.color;
				m_Finished = false;

				m_StartVal = startVal;
				m_FinalVal = finalVal;

			}

			public bool IsFinished()
			{
				return m_Finished; 
			}

			public void OnEnd()
			{
				// With the fade used here, from 0 to 0.5, the faces are shown once it ends.
				m_CTO.ToggleFaces(m_FinalVal > 0);
			}

			public void OnStart()
			{

				m_Color.a = m_StartVal;
				m_MeshRend.sharedMaterial.color = m_Color;

				// Tweens alpha from start to final over 0.5 s; _OnUpdate receives the tweened
				// alpha, and completion sets m_Finished.
				LeanTween.value(m_MeshRend.gameObject, 
				                m_StartVal, 
				                m_FinalVal,
				                0.5f).setOnUpdate(_OnUpdate).setOnComplete(_EndAnim);
			}

			void _OnUpdate(float dt)
			{
				m_Color.a = dt;
				m_MeshRend.sharedMaterial.color = m_Color;
			}

			void _EndAnim()
			{
				m_Finished = true;
			}

			public void OnUpdate(){}
		}
	}
}
