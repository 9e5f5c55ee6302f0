// Stand-in for GoKit's configs: GoTweenConfig (with the maker's config pool: fromPool, returnToPool, clone),
// GoTweenCollectionConfig, and the GoLoopType and GoShakeType enums.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Configs are built by chained setters that each return the config; fromPool pops a cleared config
/// from a static stack or makes a new one, returnToPool clears a config and pushes it (at most once
/// until it is popped again), and PlayerLoop.reset empties the stack.
/// </summary>
public enum GoLoopType
{
	RestartFromBeginning,
	PingPong,
}

/// <summary>
/// This stub has only Position, so a shake can only move a position. GoKit's GoShakeType is a flags
/// enum that also has Scale and Eulers.
/// </summary>
public enum GoShakeType
{
	Position = 1,
}

public class GoTweenConfig
{
	static readonly Stack<GoTweenConfig> s_Pool = new Stack<GoTweenConfig>();

	internal readonly List<AbstractGoTweenProperty> tweenProperties = new List<AbstractGoTweenProperty>();
	internal Action<AbstractGoTween> onBeginHandler;
	internal Action<AbstractGoTween> onCompleteHandler;
	bool m_Pooled;

	public int id;
	public float delay;
	public int iterations = 1;
	public GoLoopType loopType = GoLoopType.RestartFromBeginning;
	public GoEaseType easeType = GoEaseType.Linear;

	static GoTweenConfig()
	{
		PlayerLoop.reset += () =>
		{
			lock (s_Pool)
				s_Pool.Clear();
		};
	}

	// A cleared config from the pool, or a new one. (The game may return configs from finalizers, hence the lock.)
	public static GoTweenConfig fromPool()
	{
		lock (s_Pool)
		{
			if (s_Pool.Count > 0)
			{
				GoTweenConfig config = s_Pool.Pop();
				config.m_Pooled = false;
				return config;
			}
		}
		return new GoTweenConfig();
	}

	// Clears this config and puts it back in the pool; tweens made from it keep their own copies. Twice is once.
	public void returnToPool()
	{
		lock (s_Pool)
		{
			if (m_Pooled)
				return;
			clear();
			m_Pooled = true;
			s_Pool.Push(this);
		}
	}

	public GoTweenConfig clone()
	{
		GoTweenConfig copy = new GoTweenConfig();
		copy.id = id;
		copy.delay = delay;
		copy.iterations = iterations;
		copy.loopType = loopType;
		copy.easeType = easeType;
		copy.onBeginHandler = onBeginHandler;
		copy.onCompleteHandler = onCompleteHandler;
		foreach (AbstractGoTweenProperty property in tweenProperties)
			copy.tweenProperties.Add(property.clone());
		return copy;
	}

	void clear()
	{
		tweenProperties.Clear();
		onBeginHandler = null;
		onCompleteHandler = null;
		id = 0;
		delay = 0f;
		iterations = 1;
		loopType = GoLoopType.RestartFromBeginning;
		easeType = GoEaseType.Linear;
	}

	public GoTweenConfig floatProp(string propertyName, float endValue, bool isRelative = false)
	{
		return addTweenProperty(new FloatTweenProperty(propertyName, endValue, isRelative));
	}

	public GoTweenConfig intProp(string propertyName, int endValue, bool isRelative = false)
	{
		return addTweenProperty(new IntTweenProperty(propertyName, endValue, isRelative));
	}

	public GoTweenConfig colorProp(string propertyName, Color endValue, bool isRelative = false)
	{
		return addTweenProperty(new ColorTweenProperty(propertyName, endValue, isRelative));
	}

	public GoTweenConfig shake(Vector3 shakeMagnitude, GoShakeType shakeType = GoShakeType.Position, int frameMod = 1, bool useLocalProperties = false)
	{
		return addTweenProperty(new ShakeTweenProperty(shakeMagnitude, shakeType, frameMod, useLocalProperties));
	}

	public GoTweenConfig addTweenProperty(AbstractGoTweenProperty tweenProperty)
	{
		if (tweenProperty != null)
			tweenProperties.Add(tweenProperty);
		return this;
	}

	public GoTweenConfig setDelay(float seconds)
	{
		delay = seconds;
		return this;
	}

	// -1 iterations loops forever.
	public GoTweenConfig setIterations(int iterations, GoLoopType loopType = GoLoopType.RestartFromBeginning)
	{
		this.iterations = iterations;
		this.loopType = loopType;
		return this;
	}

	public GoTweenConfig setEaseType(GoEaseType easeType)
	{
		this.easeType = easeType;
		return this;
	}

	public GoTweenConfig onBegin(Action<AbstractGoTween> onBegin)
	{
		onBeginHandler = onBegin;
		return this;
	}

	public GoTweenConfig onComplete(Action<AbstractGoTween> onComplete)
	{
		onCompleteHandler = onComplete;
		return this;
	}
}

public class GoTweenCollectionConfig
{
	public int id;
	public int iterations = 1;
	public GoLoopType loopType = GoLoopType.RestartFromBeginning;

	// -1 iterations loops forever.
	public GoTweenCollectionConfig setIterations(int iterations, GoLoopType loopType = GoLoopType.RestartFromBeginning)
	{
		this.iterations = iterations;
		this.loopType = loopType;
		return this;
	}
}
