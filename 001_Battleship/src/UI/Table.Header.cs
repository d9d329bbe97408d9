/*
 * Declares the Inspector-assigned transform of the table's header row.
 */
using UnityEngine;

namespace Battleship.UI
{
	public abstract partial class Table<T> : MonoBehaviour where T : TableEntry
	{
		[SerializeField] protected Transform m_TableHeader;
	}
}
