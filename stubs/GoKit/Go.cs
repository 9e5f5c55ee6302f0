// Stand-in for GoKit's Go: the list of running tweens and the MonoBehaviour (on a "GoKit" GameObject, made the
// first time a tween is added) whose Update advances them by Time.deltaTime; PlayerLoop.Reset forgets them all.
using System;
using System.Collections.Generic;
using UnityEngine;

public class Go : MonoBehaviour
{
	static readonly List<AbstractGoTween> s_Tweens = new List<AbstractGoTween>();
	static Go s_Instance;

	static Go()
	{
		PlayerLoop.reset += forget;
	}

	static void forget()
	{
		foreach (AbstractGoTween tween in s_Tweens)
			tween.registered = false;
		s_Tweens.Clear();
		s_Instance = null;
	}

	// Called by the player loop each frame. Handlers may add, destroy or complete tweens: iterate over a copy.
	void Update()
	{
		// Always scaled Update time here; GoKit follows each tween's update type instead.
		float deltaTime = Time.deltaTime;
		foreach (AbstractGoTween tween in s_Tweens.ToArray())
		{
			if (!tween.registered || tween.state != GoTweenState.Running)
				continue;
			// Exceptions are recorded and the loop goes on; GoKit does not catch them.
			try
			{
				tween.tick(deltaTime);
			}
			catch (Exception e)
			{
				PlayerLoop.exceptions.Add(e);
				UnityEngine.Debug.LogException(e);
			}
			if (tween.state == GoTweenState.Complete && tween.autoRemoveOnComplete && tween.registered)
				removeTween(tween);
		}
	}

	// Creates a tween on the target, registers it and starts it.
	public static GoTween to(object target, float duration, GoTweenConfig config)
	{
		GoTween tween = new GoTween(target, duration, config);
		tween.play();
		return tween;
	}

	// Registers a tween to be ticked (a tween owned by a chain or flow is ticked by it instead).
	public static void addTween(AbstractGoTween tween)
	{
		if (tween == null || tween.registered || tween.owner != null || tween.state == GoTweenState.Destroyed)
			return;
		if (s_Instance == null)
			s_Instance = new GameObject("GoKit").AddComponent<Go>();
		tween.registered = true;
		s_Tweens.Add(tween);
	}

	public static bool removeTween(AbstractGoTween tween)
	{
		if (tween == null || !tween.registered)
			return false;
		tween.registered = false;
		return s_Tweens.Remove(tween);
	}

	// The live GoTweens on the target; with traverseCollections also those inside chains and flows.
	public static List<GoTween> tweensWithTarget(object target, bool traverseCollections = false)
	{
		List<GoTween> found = new List<GoTween>();
		foreach (AbstractGoTween tween in s_Tweens)
		{
			if (tween.state == GoTweenState.Destroyed)
				continue;
			GoTween single = tween as GoTween;
			if (single != null && Equals(single.target, target))
				found.Add(single);
			AbstractGoTweenCollection collection = tween as AbstractGoTweenCollection;
			if (collection != null && traverseCollections)
				collection.collect(target, found);
		}
		return found;
	}

	// Destroys every tween on the target, also those inside chains and flows (no onComplete).
	public static void killAllTweensWithTarget(object target)
	{
		foreach (GoTween tween in tweensWithTarget(target, true))
			tween.destroy();
	}
}
