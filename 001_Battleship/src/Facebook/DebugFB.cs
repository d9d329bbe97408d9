/*
 * Button component that, when clicked, starts a Facebook login through the app's shared
 * BattleshipFacebook instance with no success or failure callbacks.
 */
using FENLEREN.Core;
using UnityEngine;
namespace Battleship.Facebook
{
	public class DebugFB : MonoBehaviour
	{
		private void Start()
		{
			GetComponent<UnityEngine.UI.Button>().onClick.AddListener(delegate
			{
				_ClickFBLogin();
			});
		}
		private void _ClickFBLogin()
		{
			FENLEREN.Singleton<AppController>.Instance.facebook.Login(null, null);
		}
		private void Update()
		{
		}
	}
}
