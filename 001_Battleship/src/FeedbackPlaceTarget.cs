/*
 * Shows a target marker on the attacked cell. The constructor places a hidden, zero-scale image on
 * the defending grid's top layer, sized to one cell, with a sprite chosen by player side. m_State
 * steps through three phases. In state 0 the marker scales up over 0.15 s. In state 1 OnUpdate
 * waits 0.5 s. In state 2 the marker fades out over 0.15 s, and the fade's completion sets the
 * finished flag. OnEnd cancels any running tween and destroys the image.
 */
using System;
using Battleship.Data;
using Battleship.Feedback;
using Battleship.UI;
using Battleship.View;
using FENLEREN;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utils = Battleship.Utils;

namespace Battleship {

	public class FeedbackPlaceTarget : IFeedback {

		private static float WAIT_TIME = 0.5f;

		private Image m_Target;
		private bool m_Finished;
		private LTDescr m_Tween;
		private float m_Time;
		private int m_State;

		public FeedbackPlaceTarget(Game game, string attackingPlayerId, Coord cellId, bool isPlayerOne) {
			// Player one uses the plain sprite name, and the other player's name gets the "Orange"
			// suffix.
			string suffix = isPlayerOne ? "" : "Orange";
			// The grid shown is the opponent of the attacker, which is the side being attacked.
			var grid = game.GetOpponentForPlayer(attackingPlayerId).UIGridView as UIGridView;
			Vector2 size = new Vector2(grid.cellSize, grid.cellSize);
			Vector2 pos = grid.GetPositionForCoordinate(cellId);
			m_Target = UIGridPreviewMovableSelection.CreateEmptyImage(grid.m_TopLayer, Image.Type.Sliced, "TargetPreview");
			m_Target.sprite = ResourceManager.LoadGridAttachment("GridCellSelected" + suffix, "ingame");
			m_Target.rectTransform.sizeDelta = size;
			m_Target.rectTransform.localScale = Vector3.zero;
			m_Target.rectTransform.anchoredPosition = pos;
			m_Target.gameObject.SetActive(false);
		}

		public bool IsFinished() {
			return m_Finished;
		}

		public void OnEnd() {
			// The tween is cancelled so its callbacks stop writing to an image that is about to be
			// destroyed.
			if (m_Tween != null) {
				LeanTween.cancel(m_Tween.id);
			}
			m_Tween = null;
			if (m_Target != null) {
				GameObject.Destroy(m_Target.gameObject);
			}
			m_Target = null;
		}

		public void OnStart() {
			m_State = 0;
			_ScaleUp();
		}

		private void _ScaleUp() {
			m_Target.gameObject.SetActive(true);
			m_Tween = LeanTween.value(0, 1, 0.15f).setOnUpdate(_ScaleUpUpdate).setOnComplete(_ScaleUpComplete);
		}

		private void _ScaleUpUpdate(float t) {
			m_Target.rectTransform.localScale = Vector3.one * t;
		}

		private void _ScaleUpComplete() {
			m_Tween = null;
			// Moving to state 1 starts the wait that OnUpdate counts.
			m_State++;
		}

		private void _Fade() {
			m_Tween = LeanTween.value(0, 1, 0.15f).setOnUpdate(_FadeUpdate).setOnComplete(_FadeComplete);
		}

		private void _FadeUpdate(float t) {
			Color newColor = Color.white;
			// As t goes from 0 to 1, alpha falls from 1 to 0 on a white colour.
			newColor.a = 1 - t;
			m_Target.color = newColor;
		}

		private void _FadeComplete() {
			m_Tween = null;
			m_Finished = true;
		}

		public void OnUpdate() {
			if (m_State == 1) {
				// Time is checked before it is added, so the fade begins on the first frame after
				// at least 0.5 s has been counted.
				if (m_Time >= WAIT_TIME) {
					m_State++;
					_Fade();
				}
				m_Time += Time.deltaTime;
			}
		}

	}
}
