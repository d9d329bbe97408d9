using System.Collections.Generic;
using UnityEngine;

namespace Battleship.UI
{
	/// <summary>
	/// Base for tables whose header and body rows are parented under separate transforms.
	/// </summary>
	public abstract class Table<T> : MonoBehaviour where T : TableEntry
	{
		[SerializeField] protected Transform m_TableHeader;
		[SerializeField] protected Transform m_TableBody;

		protected List<T> m_Entries;
	
		private void Awake()
		{
			m_Entries = new List<T>();
		}
		
		public virtual void _AddEntry(T entry, bool isHeader = false)
		{
			// Resetting scale after reparenting keeps a row at its own size whatever the parent's
			// scale.
			entry.transform.SetParent(isHeader ? m_TableHeader : m_TableBody);
			entry.transform.localScale = Vector3.one;

			m_Entries.Add(entry);
		}
	}
}
