// Stands in for LeanTween (Dented Pixel's tween library): a small tween engine in plain managed code.
// Tweens advance with the Unity stand-in's frames: on first use a hidden runner GameObject (kept across
// scene loads) is made, and its Update moves every tween on by Time.deltaTime.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class LeanTween
{
	static readonly List<LTDescr> s_Tweens = new List<LTDescr>();
	static int s_LastId;
	static LeanTweenRunner s_Runner;

	static LTDescr _Add(GameObject target, float time)
	{
		if (s_Runner == null)
		{
			var go = new GameObject("~LeanTween");
			UnityEngine.Object.DontDestroyOnLoad(go);
			s_Runner = go.AddComponent<LeanTweenRunner>();
		}
		var tween = new LTDescr(++s_LastId, target, time);
		s_Tweens.Add(tween);
		return tween;
	}

	static LTDescr _Value(GameObject target, float from, float to, float time)
	{
		var tween = _Add(target, time);
		tween.m_Apply = e => tween.m_OnUpdate?.Invoke(from + (to - from) * e);
		return tween;
	}

	public static LTDescr value(float from, float to, float time) => _Value(null, from, to, time);

	public static LTDescr value(GameObject gameObject, float from, float to, float time) => _Value(gameObject, from, to, time);

	public static LTDescr value(GameObject gameObject, Action<float> callOnUpdate, float from, float to, float time)
	{
		return _Value(gameObject, from, to, time).setOnUpdate(callOnUpdate);
	}

	public static LTDescr scale(GameObject gameObject, Vector3 to, float time) => _Vector(gameObject, gameObject.transform, to, time, false);

	public static LTDescr scale(RectTransform rectTrans, Vector3 to, float time) => _Vector(rectTrans.gameObject, rectTrans, to, time, false);

	public static LTDescr moveLocal(GameObject gameObject, Vector3 to, float time) => _Vector(gameObject, gameObject.transform, to, time, true);

	/// <summary>Scale or local position from where it is when the tween starts (after its delay) to `to`.</summary>
	static LTDescr _Vector(GameObject target, Transform trans, Vector3 to, float time, bool position)
	{
		var tween = _Add(target, time);
		Vector3 from = default;
		tween.m_OnStart = () => from = position ? trans.localPosition : trans.localScale;
		tween.m_Apply = e =>
		{
			Vector3 v = from + (to - from) * e;
			if (position) trans.localPosition = v; else trans.localScale = v;
		};
		return tween;
	}

	/// <summary>Turns the object by `add` degrees about `axis` (its own axes) over `time`.</summary>
	public static LTDescr rotateAround(GameObject gameObject, Vector3 axis, float add, float time)
	{
		var tween = _Add(gameObject, time);
		Transform trans = gameObject.transform;
		Quaternion from = default;
		tween.m_OnStart = () => from = trans.localRotation;
		tween.m_Apply = e => trans.localRotation = from * Quaternion.AngleAxis(add * e, axis);
		return tween;
	}

	public static LTDescr delayedCall(float delayTime, Action callback) => _Add(null, delayTime).setOnComplete(callback);

	/// <summary>Stops the tween with that id (LTDescr.id or uniqueId); no more callbacks run for it.</summary>
	public static void cancel(int id)
	{
		int i = s_Tweens.FindIndex(t => t.uniqueId == id);
		if (i >= 0) _Remove(i);
	}

	public static void cancelAll()
	{
		for (int i = s_Tweens.Count - 1; i >= 0; i--) _Remove(i);
	}

	/// <summary>Stops every tween made on that object.</summary>
	public static void cancelAll(GameObject gameObject)
	{
		for (int i = s_Tweens.Count - 1; i >= 0; i--)
			if (s_Tweens[i].m_HasTarget && ReferenceEquals(s_Tweens[i].m_Target, gameObject)) _Remove(i);
	}

	static void _Remove(int i)
	{
		s_Tweens[i].m_Done = true;
		s_Tweens.RemoveAt(i);
	}

	/// <summary>One frame of the engine: moves every running tween on by dt seconds.</summary>
	internal static void Step(float dt)
	{
		foreach (var tween in s_Tweens.ToArray())
		{
			if (tween.m_Done) continue;
			// A tween whose object was destroyed goes away without further callbacks.
			if (tween.m_HasTarget && tween.m_Target == null) { cancel(tween.uniqueId); continue; }
			try
			{
				if (tween.Advance(dt)) { cancel(tween.uniqueId); tween.m_OnComplete?.Invoke(); }
			}
			catch (Exception e)
			{
				Debug.LogException(e);
				cancel(tween.uniqueId);
			}
		}
	}
}

/// <summary>The runner the engine frames reach LeanTween through.</summary>
internal class LeanTweenRunner : MonoBehaviour
{
	void Update()
	{
		LeanTween.Step(Time.deltaTime);
	}

	/// <summary>The runner goes only when the engine's objects are cleared; its tweens go with it.</summary>
	void OnDestroy()
	{
		LeanTween.cancelAll();
	}
}
