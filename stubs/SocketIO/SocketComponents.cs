// Stands in for the Socket.IO client components (SocketIO): they connect nowhere, so no message arrives.
using System;
using UnityEngine;

namespace SocketIO
{
	/// <summary>The socket that sent log lines to a log server.</summary>
	public class LogSocketComponent : MonoBehaviour
	{
	}

	/// <summary>The socket a remote player's moves came in on.</summary>
	public class MultiplayerSocketComponent : MonoBehaviour
	{
		Action<string> m_OnReceive;

		/// <summary>The callback each received message (a JSON string) is given to.</summary>
		public void SetReceiveCallback(Action<string> callback)
		{
			m_OnReceive = callback;
		}
	}
}
