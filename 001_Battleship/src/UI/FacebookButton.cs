/*
 * Exposes a serialized Button and sets its label to the translated "DisconnectFacebook" text when
 * logged in, or "ConnectFacebook" when not. Click handling is left to callers through the Button
 * property.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using I2.Loc;

namespace Battleship.UI
{
	public class FacebookButton : MonoBehaviour 
	{
		#region PUBLIC_MEMBERS
		[SerializeField]
		private TextMeshProUGUI m_BtnLabel;
		#endregion

		#region PRIVATE_MEMBERS
		[SerializeField]
		private Button m_Button;
		#endregion

		#region PROPERTIES
		public Button Button
		{
			get
			{
				return m_Button;
			}
		}
		#endregion

		#region PUBLIC_METHODS
		public void SetLoginState(bool isLoggedIn)
		{
			m_BtnLabel.text = Utils.GetTranslation(string.Format("General/Button/{0}", isLoggedIn ? "DisconnectFacebook" :  "ConnectFacebook"), false);
		}
		#endregion
	}
}
