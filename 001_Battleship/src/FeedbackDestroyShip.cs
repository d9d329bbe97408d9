/*
 * Shows a ship being sunk on the attacking player's opponent's grid. The constructor first queues
 * removal of the pegs on the ship's cells, then, unless running as a local multiplayer client,
 * queues vibration on non-host clients, a sunk banner, the ship's sunk animation and the scaled-in
 * ship icon. A local multiplayer client only waits 3 s and shows the icon when its human player
 * made the action. OnStart pushes the action message and plays the destroyed sound before the
 * children run.
 */
using System;
using Battleship.Data;
using Battleship.UI;
using Battleship.UI.VFX;
using Battleship.Feedback;
using Battleship.View;
using Battleship.Audio;
using Battleship.Data.Action;
using UnityEngine;

namespace Battleship
{
    public class FeedbackDestroyShip : FeedbackQueue
    {
		Game m_Game;
		ActionDestroyShip m_Action;

		public FeedbackDestroyShip(Game game, ActionDestroyShip action)
		{	
			m_Game = game;
			m_Action = action;

			Add(new FeedbackRemovePegs(game, action));


			Ship ship = game.GetOpponentForPlayer(m_Action.playerId).fleet[m_Action.shipFleetIndex];



			string SunkShipString = ship.id + "_sunk";
            FENLEREN.Debugging.M.Log("FeedbackDestroyShip", "ship prefab: " + SunkShipString);

            // The folder drops the last character of the ship id and lower-cases it, so an id of
            // length n uses its first n−1 characters; the sunk prefab is the full id plus
            // _sunk.prefab.
            string folderString = "sink_prefabs_" + ship.id.Substring(0, ship.id.Length - 1).ToLower() ;

			SunkShipString += ".prefab";

			GamePlayer opponent = m_Game.GetOpponentForPlayer(m_Action.playerId);

			Battleship.Data.Grid grid = opponent.grid;
			UIGridView gridView = opponent.UIGridView as UIGridView;
				
			if (game.ClientType != EClientType.LocalMultiplayerClient)
			{

				GameObject g = ResourceManager.LoadResource<GameObject>(SunkShipString, "Textures/SinkPrefabs/", folderString, "ingame");
                
                if (game.ClientType != EClientType.LocalMultiplayerHost)
                {
                    Add(new FeedbackVibrate(0.1f, 2.0f, 0.0f));
                }

                Add(new FeedbackShipSunkBanner());

                // The sunk animation plays in the current player's arena overlay.
                Add(AnimationsOverlay.AddAnimation(g, game.GetCurrentPlayer().ArenaDescId));

				Add(new FeedbackShowDestroyShip(game, action));
			}
			else
			{
                // On a local multiplayer client only the acting player's side sees the ship icon,
                // after the same 3 s wait the other side gets.
                if (game.GetHumanPlayer().playerId == action.playerId)
                {
                    Add(new FeedbackWait(3f));
				    Add(new FeedbackShowDestroyShip(game, action));
                }
                else
                    Add(new FeedbackWait(3f));
			}
		}

		public override void OnStart()
		{
			m_Game.PushFeedbackMessageToHuman(m_Action, true);

            if (m_Game.ClientType != EClientType.LocalMultiplayerClient)
                AudioSystem.Instance.PlayAudioFile(EAudioFile.SoundShipDestroyed, false);

			base.OnStart();
		}

		public override void OnEnd ()
		{
			base.OnEnd ();
		}


        private class FeedbackShowDestroyShip : IFeedback
        {
            /// <summary>
            /// Length of each of the first two scale steps; the last step takes half.
            /// </summary>
            float m_AnimTime = .15f;

            bool m_Finished;

            ActionDestroyShip m_Action;
            UIPlayerShipView m_ShipView;
            Game m_Game;
            Vector3 m_TargetScale;

            GameObject m_ShipObject;
            public FeedbackShowDestroyShip(Game game, ActionDestroyShip action)
            {	
                m_Action = action;
                m_Game = game;
            }

            public bool IsFinished() 
            {
                return m_Finished;
            }

            public void OnEnd ()
            {
            }

            public void OnStart()
            {
                m_Finished = false;

                GamePlayer defendingPlayer = m_Game.GetOpponentForPlayer(m_Action.playerId);
                Battleship.Data.Grid grid = defendingPlayer.grid;
                Ship ship = defendingPlayer.fleet[m_Action.shipFleetIndex];

                //update any banners
                PlayerBanner[] banners = defendingPlayer.UIPlayerBanners;


                // Every banner of the defending player marks this ship destroyed, when banners
                // exist.
                if(banners != null)
                {
                    for(int i = 0; i < banners.Length; ++i)
                    {
                        banners[i].SetShipDestroyed(ship);
                    }
                }
				
                UIGridView gridView = defendingPlayer.UIGridView as UIGridView;


                //scale in the UIShipView

                //need to make one
                m_ShipView = gridView.CreateShipView(ship);
                m_ShipObject = m_ShipView.shipIcon;

                m_ShipView.SetValid(false);
                m_ShipView.ShowFill(false);

                // The icon's scale is saved as the target and reset to zero so it can grow in.
                m_TargetScale = m_ShipView.shipIcon.transform.localScale;
                m_ShipView.shipIcon.transform.localScale = Vector3.zero;

                _FirstAnim();
			
            }


            void _FirstAnim()
            {
                // Scales 0 to 1.5 times the target over 0.15 s, then to 0.8 times over 0.15 s,
                // then to the target over 0.075 s; only the last step sets m_Finished, about 0.375
                // s in all.
                LeanTween.scale( m_ShipObject, m_TargetScale * 1.5f, m_AnimTime).setOnComplete(_SecondAnim);
            }

            void _SecondAnim()
            {
                LeanTween.scale( m_ShipObject, m_TargetScale * 0.8f, m_AnimTime).setOnComplete(_ThirdAnim);
            }

            void _ThirdAnim()
            {
                LeanTween.scale( m_ShipObject, m_TargetScale, m_AnimTime / 2f).setOnComplete(_EndAnim);
            }

            void _EndAnim()
            {
                m_Finished = true;

                int parentCount = m_ShipView.model.transform.childCount;
            }

            public void OnUpdate(){}
        }

        private class FeedbackRemovePegs : IFeedback
        {
            bool m_Finished;
            Ship m_Ship;


            public FeedbackRemovePegs(Game game, ActionDestroyShip action)
            {
                GamePlayer defendingPlayer = game.GetOpponentForPlayer(action.playerId);
                Battleship.Data.Grid grid = defendingPlayer.grid;
                m_Ship = defendingPlayer.fleet[action.shipFleetIndex];
            }


            public bool IsFinished()
            {
                return m_Finished;
            }

            public void OnEnd ()
            {
            }

            /// <summary>
            /// Destroys the peg on the cell of every compartment of the sunk ship in its owner's
            /// grid view, finishing in the same call.
            /// </summary>
            public void OnStart()
            {
                m_Finished = false;

                ShipCompartment[] compartments = m_Ship.compartmentList;

                UIGridView gridView = m_Ship.player.UIGridView as UIGridView;

                for(int i = 0; i < compartments.Length; ++i)
                {
                    (gridView.GetCellByCoordinate(compartments[i].GetGridCoord()) as UICellView).DestroyPeg();
                }

                m_Finished = true;
            }

            public void OnUpdate(){}
        }
    }


}
