// Stand-in for GoKit's tweens: AbstractGoTween (timing: delay, iterations, loop types, handlers), GoTween (property
// tweens on one target), and the collections GoTweenChain (one after another) and GoTweenFlow (in parallel).
// A tween is ticked by Go when it is registered there, or driven by the collection that owns it.
using System;
using System.Collections.Generic;

public enum GoTweenState
{
	Paused,
	Running,
	Complete,
	Destroyed,
}

public abstract class AbstractGoTween
{
	public int id;

	internal AbstractGoTweenCollection owner;
	internal bool registered;
	protected Action<AbstractGoTween> m_OnBegin;
	protected Action<AbstractGoTween> m_OnUpdate;
	protected Action<AbstractGoTween> m_OnComplete;
	protected Action<AbstractGoTween> m_OnIterationEnd;
	protected float m_Delay;
	protected int m_Iterations = 1;
	protected GoLoopType m_LoopType = GoLoopType.RestartFromBeginning;
	float m_Elapsed;
	bool m_Began;
	int m_DoneIterations;
	int m_Runs;

	public bool autoRemoveOnComplete { get; set; } = true;
	public GoTweenState state { get; protected set; } = GoTweenState.Paused;

	// Seconds of one iteration; the whole tween lasts delay + duration * iterations (forever for -1).
	public abstract float duration { get; }
	public float totalDuration { get { return m_Iterations < 0 ? float.PositiveInfinity : m_Delay + duration * m_Iterations; } }
	public float totalElapsedTime { get { return m_Elapsed; } }
	internal bool began { get { return m_Began; } }

	public void setOnBeginHandler(Action<AbstractGoTween> onBegin) { m_OnBegin = onBegin; }
	public void setOnUpdateHandler(Action<AbstractGoTween> onUpdate) { m_OnUpdate = onUpdate; }
	public void setOnCompleteHandler(Action<AbstractGoTween> onComplete) { m_OnComplete = onComplete; }

	// Starts or resumes; a tween nobody ticks yet (not in Go, not in a collection) is registered with Go.
	public void play()
	{
		if (state == GoTweenState.Destroyed || state == GoTweenState.Complete)
			return;
		state = GoTweenState.Running;
		if (owner == null && !registered)
			Go.addTween(this);
	}

	public void pause()
	{
		if (state == GoTweenState.Running)
			state = GoTweenState.Paused;
	}

	// Stops for good without onComplete.
	public virtual void destroy()
	{
		state = GoTweenState.Destroyed;
		if (registered)
			Go.removeTween(this);
	}

	// Jumps to the end values and fires onComplete (a tween looping forever ends its current iteration).
	public void complete()
	{
		if (state == GoTweenState.Destroyed || state == GoTweenState.Complete)
			return;
		if (!float.IsInfinity(totalDuration))
			goTo(totalDuration);
		if (state == GoTweenState.Running || state == GoTweenState.Paused)
		{
			if (!begin())
				return;
			forceEnd();
			state = GoTweenState.Complete;
			m_OnComplete?.Invoke(this);
		}
		if (state == GoTweenState.Complete && autoRemoveOnComplete && registered)
			Go.removeTween(this);
	}

	// Runs again from the start values read when it first began, with or without its delay.
	public void restart(bool skipDelay = true)
	{
		if (state == GoTweenState.Destroyed)
			return;
		reset();
		state = GoTweenState.Running;
		if (owner == null && !registered)
			Go.addTween(this);
		goTo(skipDelay ? m_Delay : 0f);
	}

	// Back to before the start: the next tick begins it again.
	internal virtual void reset()
	{
		m_Elapsed = 0f;
		m_Began = false;
		m_DoneIterations = 0;
		m_Runs++;
		if (state == GoTweenState.Complete)
			state = GoTweenState.Running;
	}

	internal void tick(float deltaTime)
	{
		goTo(m_Elapsed + deltaTime);
	}

	// Puts the tween at the given time since its start (delay included), firing the handlers for what it passes.
	// Handlers may destroy or restart this tween or any other, so each is followed by a check.
	internal void goTo(float time)
	{
		if (state == GoTweenState.Destroyed)
			return;
		int run = m_Runs;
		float total = totalDuration;
		time = Math.Max(0f, Math.Min(time, total));
		bool backward = time < m_Elapsed;
		if (state == GoTweenState.Complete && !backward)
			return;
		m_Elapsed = time;
		if (time < m_Delay)
		{
			if (m_Began && backward)
				applyAt(position(0f, 0));
			return;
		}
		if (!begin() || m_Runs != run)
			return;
		float length = duration;
		int last = m_Iterations < 0 && length > 0f ? int.MaxValue : Math.Max(m_Iterations, 1);
		float t = time - m_Delay;
		if (backward)
		{
			if (state == GoTweenState.Complete)
				state = GoTweenState.Running;
			m_DoneIterations = length > 0f ? Math.Min((int)(t / length), last - 1) : 0;
		}
		bool atEnd = m_Iterations >= 0 && time >= total;
		bool finished = m_DoneIterations >= last;
		while (!finished && (atEnd || length <= 0f || t >= length * (m_DoneIterations + 1)))
		{
			applyAt(position(length, m_DoneIterations));
			m_DoneIterations++;
			m_OnIterationEnd?.Invoke(this);
			if (state == GoTweenState.Destroyed || m_Runs != run)
				return;
			finished = m_DoneIterations >= last;
			if (!finished)
				startIteration();
		}
		if (!finished)
			applyAt(position(m_DoneIterations == 0 ? t : t - length * m_DoneIterations, m_DoneIterations));
		m_OnUpdate?.Invoke(this);
		if (finished && m_Runs == run && state != GoTweenState.Complete && state != GoTweenState.Destroyed)
		{
			state = GoTweenState.Complete;
			m_OnComplete?.Invoke(this);
		}
	}

	// Fires onBegin the first time the tween passes its delay; false if a handler destroyed it.
	bool begin()
	{
		if (!m_Began)
		{
			m_Began = true;
			onStart();
			m_OnBegin?.Invoke(this);
		}
		return state != GoTweenState.Destroyed;
	}

	// Time within one iteration; ping-pong runs the odd iterations backwards.
	float position(float local, int iteration)
	{
		if (m_LoopType == GoLoopType.PingPong && (iteration & 1) == 1)
			return duration - local;
		return local;
	}

	protected virtual void onStart()
	{
	}

	protected virtual void startIteration()
	{
	}

	protected abstract void applyAt(float time);
	protected abstract void forceEnd();
}

public class GoTween : AbstractGoTween
{
	readonly List<AbstractGoTweenProperty> m_Properties = new List<AbstractGoTweenProperty>();
	readonly float m_Duration;
	bool m_Prepared;

	public object target { get; private set; }
	public GoEaseType easeType { get; set; }

	// The config is copied: the game returns it to the pool while the tween still runs.
	public GoTween(object target, float duration, GoTweenConfig config, Action<AbstractGoTween> onComplete = null)
	{
		this.target = target;
		m_Duration = Math.Max(0f, duration);
		if (config != null)
		{
			id = config.id;
			m_Delay = config.delay;
			m_Iterations = config.iterations;
			m_LoopType = config.loopType;
			easeType = config.easeType;
			m_OnBegin = config.onBeginHandler;
			m_OnComplete = config.onCompleteHandler;
			foreach (AbstractGoTweenProperty property in config.tweenProperties)
				m_Properties.Add(property.clone());
		}
		if (onComplete != null)
			m_OnComplete = onComplete;
	}

	public override float duration { get { return m_Duration; } }

	// Start values are read once, when the tween first begins; restarts and loops run from them again.
	protected override void onStart()
	{
		if (m_Prepared)
			return;
		m_Prepared = true;
		foreach (AbstractGoTweenProperty property in m_Properties)
			property.prepare(target);
	}

	protected override void applyAt(float time)
	{
		float eased = GoEasing.ease(easeType, m_Duration > 0f ? time / m_Duration : 1f);
		foreach (AbstractGoTweenProperty property in m_Properties)
			property.apply(eased);
	}

	protected override void forceEnd()
	{
		applyAt(m_Duration);
	}
}

public abstract class AbstractGoTweenCollection : AbstractGoTween
{
	protected readonly List<KeyValuePair<float, AbstractGoTween>> m_Items = new List<KeyValuePair<float, AbstractGoTween>>();
	float m_LastTime;

	protected AbstractGoTweenCollection(GoTweenCollectionConfig config)
	{
		if (config != null)
		{
			id = config.id;
			m_Iterations = config.iterations;
			m_LoopType = config.loopType;
		}
	}

	// The collection takes the tween over: Go no longer ticks it on its own.
	protected void adopt(float startTime, AbstractGoTween tween)
	{
		if (tween == null)
			return;
		if (tween.registered)
			Go.removeTween(tween);
		tween.owner = this;
		tween.reset();
		if (tween.state != GoTweenState.Destroyed)
			tween.play();
		m_Items.Add(new KeyValuePair<float, AbstractGoTween>(startTime, tween));
	}

	internal void collect(object target, List<GoTween> found)
	{
		foreach (KeyValuePair<float, AbstractGoTween> item in m_Items)
		{
			GoTween tween = item.Value as GoTween;
			if (tween != null && tween.state != GoTweenState.Destroyed && Equals(tween.target, target))
				found.Add(tween);
			AbstractGoTweenCollection inner = item.Value as AbstractGoTweenCollection;
			if (inner != null)
				inner.collect(target, found);
		}
	}

	// Puts each child at its own time; going backwards (ping-pong) the later children are rewound first.
	protected override void applyAt(float time)
	{
		bool backward = time < m_LastTime;
		m_LastTime = time;
		KeyValuePair<float, AbstractGoTween>[] items = m_Items.ToArray();
		if (backward)
			Array.Reverse(items);
		foreach (KeyValuePair<float, AbstractGoTween> item in items)
		{
			AbstractGoTween tween = item.Value;
			float local = time - item.Key;
			if (tween.state == GoTweenState.Destroyed)
				continue;
			if (local < 0f && (!tween.began || tween.totalElapsedTime <= 0f))
				continue;
			tween.goTo(local);
		}
	}

	protected override void startIteration()
	{
		if (m_LoopType != GoLoopType.RestartFromBeginning)
			return;
		m_LastTime = 0f;
		foreach (KeyValuePair<float, AbstractGoTween> item in m_Items.ToArray())
			item.Value.reset();
	}

	internal override void reset()
	{
		base.reset();
		m_LastTime = 0f;
		foreach (KeyValuePair<float, AbstractGoTween> item in m_Items.ToArray())
			item.Value.reset();
	}

	protected override void forceEnd()
	{
		foreach (KeyValuePair<float, AbstractGoTween> item in m_Items.ToArray())
			item.Value.complete();
	}

	public override void destroy()
	{
		base.destroy();
		foreach (KeyValuePair<float, AbstractGoTween> item in m_Items.ToArray())
			item.Value.destroy();
	}
}

public class GoTweenChain : AbstractGoTweenCollection
{
	float m_Length;

	public GoTweenChain(GoTweenCollectionConfig config = null) : base(config)
	{
	}

	public override float duration { get { return m_Length; } }

	public GoTweenChain append(AbstractGoTween tween)
	{
		if (tween == null)
			return this;
		adopt(m_Length, tween);
		m_Length += tween.totalDuration;
		return this;
	}

	public GoTweenChain appendDelay(float delay)
	{
		m_Length += delay;
		return this;
	}
}

public class GoTweenFlow : AbstractGoTweenCollection
{
	public GoTweenFlow(GoTweenCollectionConfig config = null) : base(config)
	{
	}

	public override float duration
	{
		get
		{
			float length = 0f;
			foreach (KeyValuePair<float, AbstractGoTween> item in m_Items)
				length = Math.Max(length, item.Key + item.Value.totalDuration);
			return length;
		}
	}

	public GoTweenFlow insert(float startTime, AbstractGoTween tween)
	{
		adopt(startTime, tween);
		return this;
	}

	// The maker's addition: called at the end of each iteration of the flow.
	public void setonIterationEndHandler(Action<AbstractGoTween> onIterationEnd)
	{
		m_OnIterationEnd = onIterationEnd;
	}
}
