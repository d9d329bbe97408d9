/*
 * Wraps a prefab driven by Unity Animators as a queued feedback item. The constructor changes the
 * prefab itself: it gives the water foreground an arena texture and disables the animation
 * components. Each instance made in OnStart therefore starts idle until its animators are enabled.
 * OnUpdate marks the item finished once no animator is still playing its layer-0 state, and OnEnd
 * destroys the instance shortly after.
 */
using System.Collections;
using Battleship.Audio;
using Battleship.Feedback;
using FENLEREN;
using FENLEREN.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Battleship.UI;

namespace Battleship
{
	public class FeedbackUnityAnimWrapper : IFeedback
	{
		private Animator[] m_Animators;
		private int        m_AnimCount;
		private GameObject m_Object;
		private bool       m_Finished;
		private GameObject m_Prefab;
		private Transform  m_Parent;
		
		private RawImage m_FgArenaWater;
		
		public FeedbackUnityAnimWrapper(GameObject prefab, Transform parent, string arenaId)
		{
			m_Prefab   = prefab;
			m_Parent   = parent;
			m_Finished = false;

			var waterObject = prefab.transform.Find("waterForegroundParent/waterForeground");

			if (waterObject != null)
			{
                m_FgArenaWater = waterObject.GetComponent<RawImage>();

				if (m_FgArenaWater != null)
				{
					// Every "Classic" is removed before the file name is built, so an id of
					// "ClassicX" loads water_X.png.
					arenaId = arenaId.Replace("Classic", "");

					var text = ResourceManager.LoadResource<Texture2D>("water_" + string.Format("{0}", arenaId) + ".png", "Textures/SinkPrefabs/", "sink_water_textures", "ingame");
                    m_FgArenaWater.texture = text;
				}
			}

			var animatios = prefab.GetComponentsInChildren<UnityEngine.Animation>();

			foreach (var a in animatios)
			{
				a.playAutomatically = false;
				a.enabled = false;
			}

			var animators = prefab.GetComponentsInChildren<Animator>();

			foreach (var a in animators)
			{
				a.enabled = false;
			}
		}

		public bool IsFinished()
		{
			return m_Finished;
		}

		public void OnEnd()
		{
			// m_FgArenaWater was found on the prefab, not on the instance, so this clears the
			// texture on the prefab.
			if (m_FgArenaWater != null)
			{
				m_FgArenaWater.texture = null;
			}
			m_FgArenaWater = null;
			FENLEREN.Singleton<FENLEREN.Utils.CoroutineExecutor>.Instance.StartCoroutine(DestroyObject());
		}

		private IEnumerator DestroyObject()
		{
			yield return new WaitForSeconds(.01f);
			MonoBehaviour.Destroy(m_Object);
		}

		public void OnStart()
		{
			m_Object = MonoBehaviour.Instantiate(m_Prefab, m_Parent);
			// As first sibling, the instance is drawn behind the parent's other children.
			m_Object.transform.SetAsFirstSibling();
			m_Animators = m_Object.GetComponentsInChildren<Animator>();
			m_AnimCount = m_Animators.Length;

			for (var i = 0; i < m_AnimCount; i++)
			{
				m_Animators[i].enabled = true;
			}
		}

		public void OnUpdate()
		{
			for (var i = 0; i < m_AnimCount; i++)
			{
				var state = m_Animators[i].GetCurrentAnimatorStateInfo(0);

				// A single animator still short of the end of a forward-playing state keeps the
				// item running. With no animators, the item finishes on its first update.
				if (state.speed > 0 && state.normalizedTime < 1.0f)
				{
					m_Finished = false;
					return;
				}
			}

			m_Finished = true;
		}
	}
}
