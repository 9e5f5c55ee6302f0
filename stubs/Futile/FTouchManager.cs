// Stand-in for Futile's FTouch, FTouchManager and touch interfaces (the old ones, without touchPriority). Each
// frame Futile.Update hands it UnityEngine.Input.touches: a Began touch is offered to the single-touch targets,
// the most recently added first, until one takes it (returns true); that one gets its Moved, Ended and Canceled.
// Multi-touch targets get all of the frame's touches. Stage coordinates are screen pixels (origin bottom-left).
using System.Collections.Generic;
using UnityEngine;

public interface FSingleTouchableInterface
{
	bool HandleSingleTouchBegan(FTouch touch);
	void HandleSingleTouchMoved(FTouch touch);
	void HandleSingleTouchEnded(FTouch touch);
	void HandleSingleTouchCanceled(FTouch touch);
}

public interface FMultiTouchableInterface
{
	void HandleMultiTouch(FTouch[] touches);
}

public class FTouch
{
	public int fingerId, tapCount;
	public Vector2 position, deltaPosition;
	public TouchPhase phase;
}

public class FTouchManager
{
	readonly List<FSingleTouchableInterface> _singleTouchables = new List<FSingleTouchableInterface>();
	readonly List<FMultiTouchableInterface> _multiTouchables = new List<FMultiTouchableInterface>();
	// The target that took each finger's touch.
	readonly Dictionary<int, FSingleTouchableInterface> _owners = new Dictionary<int, FSingleTouchableInterface>();

	public void AddSingleTouchTarget(FSingleTouchableInterface touchable)
	{
		if (touchable != null && !_singleTouchables.Contains(touchable))
			_singleTouchables.Add(touchable);
	}

	public void AddMultiTouchTarget(FMultiTouchableInterface touchable)
	{
		if (touchable != null && !_multiTouchables.Contains(touchable))
			_multiTouchables.Add(touchable);
	}

	public void RemoveSingleTouchTarget(FSingleTouchableInterface touchable) { _singleTouchables.Remove(touchable); }
	public void RemoveMultiTouchTarget(FMultiTouchableInterface touchable) { _multiTouchables.Remove(touchable); }

	// Targets added or removed by a handler count from the next offer on; the loops go over copies.
	public void Update()
	{
		Touch[] touches = Input.touches;
		if (touches.Length == 0)
			return;
		FTouch[] frame = new FTouch[touches.Length];
		for (int i = 0; i < touches.Length; i++)
		{
			frame[i] = new FTouch { fingerId = touches[i].fingerId, phase = touches[i].phase, tapCount = 1,
				position = touches[i].position * Futile.resourceScaleInverse, deltaPosition = touches[i].deltaPosition * Futile.resourceScaleInverse };
			DispatchSingle(frame[i]);
		}
		foreach (FMultiTouchableInterface touchable in _multiTouchables.ToArray())
		{
			if (_multiTouchables.Contains(touchable))
				touchable.HandleMultiTouch(frame);
		}
	}

	void DispatchSingle(FTouch touch)
	{
		FSingleTouchableInterface owner;
		if (touch.phase == TouchPhase.Began)
		{
			_owners.Remove(touch.fingerId);
			FSingleTouchableInterface[] targets = _singleTouchables.ToArray();
			for (int i = targets.Length - 1; i >= 0; i--)
			{
				if (_singleTouchables.Contains(targets[i]) && targets[i].HandleSingleTouchBegan(touch))
				{
					_owners[touch.fingerId] = targets[i];
					break;
				}
			}
			return;
		}
		if (!_owners.TryGetValue(touch.fingerId, out owner))
			return;
		if (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled)
			_owners.Remove(touch.fingerId);
		// A target removed since it took the touch hears no more of it.
		if (!_singleTouchables.Contains(owner))
			return;
		if (touch.phase == TouchPhase.Moved)
			owner.HandleSingleTouchMoved(touch);
		else if (touch.phase == TouchPhase.Ended)
			owner.HandleSingleTouchEnded(touch);
		else if (touch.phase == TouchPhase.Canceled)
			owner.HandleSingleTouchCanceled(touch);
	}
}
