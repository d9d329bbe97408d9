/*
 * Pans the camera along x between the two battle grids, or to the fleet-deployment spot.
 * _GetGridToShow works out the target x from whose turn it is, the player logic's ShowOwnGrid,
 * whether either player's view has finished updating, and the deployment state. Refresh moves the
 * camera toward that target, and IsReady is true only once the camera sits exactly on it.
 */
using Battleship.Data;
using UnityEngine;

namespace Battleship.View
{
    public class GameView : IView
    {
        Game m_Game = null;

        string m_LocalPlayer;
        Camera m_Camera;

        /// <summary>
        /// Entries 0 and 1 are the two battle positions; the last entry is used while the local
        /// player deploys the fleet.
        /// </summary>
        readonly float[] CAMERA_POSITIONS = new float[]{ 24.3f, 4.3f, 0.0f};

        float _GetGridToShow(bool invert = false)
        {
            // Example: on the local player's turn with ShowOwnGrid false, the index stays 0 and
            // the camera targets x = 24.3.
            int index = (m_Game.currentPlayerTurn == m_LocalPlayer || m_Game.GetCurrentPlayer() == null) ? 0 : 1;

            if (m_Game.GetCurrentPlayer() == null || m_Game.GetCurrentPlayer().Logic.ShowOwnGrid())
                index = 1 - index;

            // Keep showing a grid whose view has not finished updating yet.
            var opponent = m_Game.GetOpponentForPlayer(m_Game.currentPlayerTurn);
            // A view that is still updating overrides the turn-based choice, so the camera stays
            // on the grid where the last change is being shown.
            if (opponent != null && !opponent.View.IsReady())
            {
                index = m_Game.GetLocalPlayer().playerId == opponent.playerId ? 1 : 0;
            }
            else if (m_Game.GetCurrentPlayer() != null && !m_Game.GetCurrentPlayer().View.IsReady())
            {
                index = m_Game.GetLocalPlayer().playerId == m_Game.currentPlayerTurn ? 1 : 0;
            }

            if (m_Game.GetLocalPlayer().state == GamePlayer.EState.DeployFleet)
                return CAMERA_POSITIONS[CAMERA_POSITIONS.Length - 1];

            if (invert)
                return CAMERA_POSITIONS[1 - index];
            else
                return CAMERA_POSITIONS[index];
        }

        /// <summary>
        /// Returns the other battle position; any value that is not the first entry maps to the
        /// first, so 0.0 also maps to 24.3.
        /// </summary>
        private float _InvertPos(float pos)
        {
            if (pos == CAMERA_POSITIONS[0])
                return CAMERA_POSITIONS[1];
            return CAMERA_POSITIONS[0];
        }

        public GameView(Game game, string localPlayer, Camera camera)
        {
            this.m_Game = game;
            m_LocalPlayer = localPlayer;
            m_Camera = camera;
        }
        bool ShowLocalGrid()
        {
            return m_Game.currentPlayerTurn == m_LocalPlayer;
        }
        public void Destroy()
        {
            // Puts the camera back at a fixed position when this view is torn down.
            m_Camera.transform.position = new Vector3(19.5f, 10f, 4.5f);
        }

        public void Refresh(bool instant)
        {
            Vector3 pos = m_Camera.transform.position;

            // Instant flag is given for initial setup i.e when a grid is created and uninitialized.
            if (instant)
            {
                pos.x = _GetGridToShow();
            }
            else
            {
                float p2 = _GetGridToShow();
                float p1 = _InvertPos(p2);

                int direction = (p2 > p1) ? 1 : -1;

                // Makes t start from 1 for inverted direction.
                // This makes both animations enter almost equal amount of time.
                float t = (Mathf.Max(p1, p2) - pos.x) / (Mathf.Max(p1, p2) - Mathf.Min(p1, p2));
                if (direction == 1)
                    t = 1 - t;

                // Adding twice the frame time means a full pan takes about half a second.
                t += Time.deltaTime * 2.0f;

                pos.x = (Mathf.Lerp(p1, p2, t));
                // Snapping near the end lets pos.x equal the target exactly, which IsReady's exact
                // comparison needs.
                if (t > 0.95f)
                    pos.x = p2;
            }

            m_Camera.transform.position = pos;
        }

        public bool IsReady()
        {
            return m_Camera.transform.position.x == _GetGridToShow();
        }
    }
}
