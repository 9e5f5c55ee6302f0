// Stand-in for Futile's FContainer, FStage and FRenderer: a node with ordered children (kept ordered by sortZ,
// stably, while shouldSortByZ is on). Attaching a subtree to a container on the stage fires HandleAddedToStage
// once on each of its nodes, detaching it fires HandleRemovedFromStage; the stage is always on the stage.
using System.Collections.Generic;

public class FContainer : FNode
{
	protected readonly List<FNode> _childNodes = new List<FNode>();
	bool _shouldSortByZ;

	public bool shouldSortByZ
	{
		get { return _shouldSortByZ; }
		set
		{
			_shouldSortByZ = value;
			SortByZ();
		}
	}

	public int GetChildCount() { return _childNodes.Count; }
	public FNode GetChildAt(int index) { return _childNodes[index]; }

	// At the end (the front). A child of another container moves here; a child of this one moves to the end.
	public void AddChild(FNode node) { AddChildAtIndex(node, _childNodes.Count); }

	public void AddChildAtIndex(FNode node, int index)
	{
		if (node == null || node == this)
			return;
		bool isNew = node._container != this;
		if (isNew && node._container != null)
			node._container.RemoveChild(node);
		_childNodes.Remove(node);
		_childNodes.Insert(System.Math.Max(0, System.Math.Min(index, _childNodes.Count)), node);
		SortByZ();
		if (!isNew)
			return;
		node._container = this;
		node.HandleAddedToContainer(this);
		if (_isOnStage && !node.isOnStage && node._container == this)
			node.HandleAddedToStage();
	}

	public void RemoveChild(FNode node)
	{
		if (node == null || node._container != this)
			return;
		if (node.isOnStage)
			node.HandleRemovedFromStage();
		_childNodes.Remove(node);
		node._container = null;
		node.HandleRemovedFromContainer();
	}

	public void RemoveAllChildren()
	{
		foreach (FNode node in _childNodes.ToArray())
			RemoveChild(node);
	}

	// A stable insertion sort by sortZ, while shouldSortByZ is on.
	public void SortByZ()
	{
		for (int i = 1; _shouldSortByZ && i < _childNodes.Count; i++)
		{
			FNode node = _childNodes[i];
			int j = i - 1;
			for (; j >= 0 && _childNodes[j].sortZ > node.sortZ; j--)
				_childNodes[j + 1] = _childNodes[j];
			_childNodes[j + 1] = node;
		}
	}

	public override void Redraw(bool shouldForceDirty, bool shouldUpdateDepth)
	{
		base.Redraw(shouldForceDirty, shouldUpdateDepth);
		foreach (FNode node in _childNodes.ToArray())
			node.Redraw(shouldForceDirty, shouldUpdateDepth);
	}

	// Children that handlers add or remove meanwhile are notified by AddChild and RemoveChild instead.
	public override void HandleAddedToStage()
	{
		if (_isOnStage)
			return;
		base.HandleAddedToStage();
		foreach (FNode node in _childNodes.ToArray())
		{
			if (_isOnStage && node._container == this && !node.isOnStage)
				node.HandleAddedToStage();
		}
	}

	public override void HandleRemovedFromStage()
	{
		if (!_isOnStage)
			return;
		base.HandleRemovedFromStage();
		foreach (FNode node in _childNodes.ToArray())
		{
			if (!_isOnStage && node._container == this && node.isOnStage)
				node.HandleRemovedFromStage();
		}
	}
}

public class FRenderer
{
	// The layers the quads would be drawn on; nothing is drawn here, so none are ever made.
	public readonly List<FRenderLayer> layers = new List<FRenderLayer>();

	public void Clear() { layers.Clear(); }
}

public class FStage : FContainer
{
	readonly FRenderer _renderer = new FRenderer();

	public FStage() { _isOnStage = true; }

	public FRenderer renderer { get { return _renderer; } }

	// The stage never leaves the stage.
	public override void HandleRemovedFromStage()
	{
	}
}
