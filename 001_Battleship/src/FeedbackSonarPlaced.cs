/*
 * Plays a sonar placement on the opponent's grid. OnStart spawns the sonar animation at the target
 * cell, sized and tinted for whoever placed it. It then queues the animation, a peg placement
 * sound and the energy spend. Once the queue has ended, OnEnd creates a sonar attachment at the
 * coordinate, deactivates the cell's miss pegs and sets the sonar as that cell's peg. Everything
 * is built in OnStart, so nothing runs before it.
 */
using Battleship.Audio;
using Battleship.Data.Action;
using UnityEngine;
using UnityEngine.UI;
using Battleship.UI;
using Battleship.View;
using Battleship.View.Grid;

namespace Battleship
{
    public class FeedbackSonarPlaced : FeedbackQueue
    {
        private Data.Game m_Game;
        private ActionSonar m_Action;
        private int m_PlayerEnergy;
        private int m_Cost;

        public FeedbackSonarPlaced(Data.Game game, ActionSonar action, int playerEnergyBeforeAction, int actionCost)
        {
            m_Game = game;
            m_Action = action;
            m_PlayerEnergy = playerEnergyBeforeAction;
            m_Cost = actionCost;
        }

        public override void OnStart()
        {
            m_Game.PushFeedbackMessageToHuman(m_Action, true, 1.5f);
            if (m_Game.ClientType != Data.EClientType.LocalMultiplayerClient)
            {
                AudioSystem.Instance.PlayAudioFile(EAudioFile.SoundSonarScanning, true);
            }
            UIGridView gridView = m_Game.GetOpponentForPlayer(m_Action.playerId).UIGridView as UIGridView;
            GameObject go = ResourceManager.LoadGridAnimPrefab("Sonar");
            go = GameObject.Instantiate(go, gridView.m_TopLayer);
            // The first miss-peg attachment at the target is read for sizing, so the coordinate
            // must already carry at least one.
            UIGridCellAttachment cell = gridView.GetCellAttachments(m_Action.m_TargetCoord, View.Grid.GridAttachmentType.ATTACHED_CELL_MISS)[0] as UIGridCellAttachment;
            go.transform.localPosition = gridView.GetPositionForCoordinate(m_Action.m_TargetCoord);

            // The prefab is scaled by the cell height divided by 71, so a cell 142 high doubles
            // it.
            float spriteRatio = cell.GetComponent<RectTransform>().rect.height / 71.0f;

            go.transform.localScale *= spriteRatio;

            Image[] ps = go.GetComponentsInChildren<Image>();
            Color color = _GetSonarColor();
            for (int i = 0; i < ps.Length; i++)
            {
                ps[i].color = color;
            }

            Animator animator = go.GetComponent<Animator>();
            Feedback.FeedbackAnimator fanim = animator.GetComponent<Feedback.FeedbackAnimator>();
            // A FeedbackAnimator is added only when the prefab lacks one. It plays the sonar clip
            // and becomes the queue's first step.
            if (fanim == null)
            {
                fanim = animator.gameObject.AddComponent<Feedback.FeedbackAnimator>();
                fanim.SetAnimName("SonarAnimation");
                fanim.SetReturnToPool(false, true);
            }
            Add(fanim);
            Add(new FeedbackSoundEffect(EAudioFile.SoundPegPlacement, true));
            Add(new FeedbackSpendEnergy(m_Game, m_Action.playerId, m_PlayerEnergy, m_Cost));

            base.OnStart();
        }

        /// <summary>
        /// Blue when the human placed the sonar, orange otherwise.
        /// </summary>
        private Color _GetSonarColor ()
        {
            if (m_Action.playerId == m_Game.GetHumanPlayerId())
            {
                return new Color(25f / 255f, 143f / 255f, 237f / 255f);
            }
            else
            {
                return new Color(255f / 255f, 110f / 255f, 51f / 255f);
            }
        }

        public override void OnEnd()
        {
            base.OnEnd();

            UIGridView gridView = m_Game.GetOpponentForPlayer(m_Action.playerId).UIGridView as UIGridView;
            UIGridSonarAttachment sonar = gridView.attachmentFactory.CreateSonarAttachment(m_Action.m_TargetCoord) as UIGridSonarAttachment;
            // Every miss peg at the coordinate is deactivated so that only the new sonar
            // attachment shows there.
            var uiPegsToDeactivate = gridView.GetCellAttachments(m_Action.m_TargetCoord, View.Grid.GridAttachmentType.ATTACHED_CELL_MISS);
            for (int i = 0; i < uiPegsToDeactivate.Count; i++)
            {
                uiPegsToDeactivate[i].Deactivate();
            }
            (gridView.GetCellByCoordinate(m_Action.m_TargetCoord) as UICellView).SetPeg(sonar.cellAttachment);
        }
    }
}
