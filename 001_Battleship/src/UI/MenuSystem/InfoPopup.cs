/*
 * Shows a header-and-body popup whose dismiss button runs an action given by the caller.
 */
using System;
using Battleship.Audio;
using FENLEREN;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Battleship.UI.MenuSystem
{
	public class InfoPopup : Popup<InfoPopup>
	{
		public static InfoPopup ShowPopup(string header, string body, Action act)
		{
			AudioSystem.Instance.PlayAudioFile(EAudioFile.SoundCarouselTicker);
			InfoPopup p = Popup<InfoPopup>.Show(new PopupArgs(header,body)) as InfoPopup;
			p.SetCallback(act);
			return p;
		}
		
		private void SetCallback(Action act)
		{
			// This also drops the base hide listener, so the button only runs act, and does
			// nothing when act is null.
			m_DismissButton.onClick.RemoveAllListeners();
			if(act != null)
			{
				m_DismissButton.onClick.AddListener(() => {
					act();
				});
			}
		}
	}
}
