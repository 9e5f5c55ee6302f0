// Stand-in for Futile's FNode, FMatrix and FRenderLayer: a node of the display tree with its position, scale,
// rotation (degrees, clockwise as Futile does), alpha, visibility and sortZ; its matrices map local points to its
// container's and to the stage's. Nothing is drawn, so renderLayer is always null.
using System;
using UnityEngine;

public class FMatrix
{
	// A point (x, y) maps to (a*x + b*y + tx, c*x + d*y + ty).
	public float a = 1f, b, c, d = 1f, tx, ty;

	void Set(float na, float nb, float nc, float nd, float ntx, float nty)
	{
		a = na; b = nb; c = nc; d = nd; tx = ntx; ty = nty;
	}

	// Scale first, then rotate (degrees clockwise), then translate.
	public void SetScaleThenRotate(float x, float y, float scaleX, float scaleY, float rotationDegrees)
	{
		double radians = -rotationDegrees * Math.PI / 180.0;
		float cos = (float)Math.Cos(radians), sin = (float)Math.Sin(radians);
		Set(scaleX * cos, -scaleY * sin, scaleX * sin, scaleY * cos, x, y);
	}

	// This becomes parent * local: local is applied first.
	public void ConcatAndCopyValues(FMatrix p, FMatrix l)
	{
		Set(p.a * l.a + p.b * l.c, p.a * l.b + p.b * l.d, p.c * l.a + p.d * l.c, p.c * l.b + p.d * l.d,
			p.a * l.tx + p.b * l.ty + p.tx, p.c * l.tx + p.d * l.ty + p.ty);
	}

	public void CopyValues(FMatrix m) { Set(m.a, m.b, m.c, m.d, m.tx, m.ty); }

	public void InvertAndCopyValues(FMatrix m)
	{
		float det = m.a * m.d - m.b * m.c;
		if (det == 0f)
			Set(1f, 0f, 0f, 1f, 0f, 0f);
		else
			Set(m.d / det, -m.b / det, -m.c / det, m.a / det, (m.b * m.ty - m.d * m.tx) / det, (m.c * m.tx - m.a * m.ty) / det);
	}

	public Vector2 GetNewTransformedVector(Vector2 v) { return new Vector2(a * v.x + b * v.y + tx, c * v.x + d * v.y + ty); }

	public void ApplyVector3FromLocalVector2(ref Vector3 outVector, Vector2 localVector, float z)
	{
		Vector2 v = GetNewTransformedVector(localVector);
		outVector = new Vector3(v.x, v.y, z);
	}

	public float GetScaleX() { return (float)Math.Sqrt(a * a + c * c); }
	public float GetScaleY() { return (float)Math.Sqrt(b * b + d * d); }
}

public class FRenderLayer
{
	public FRenderLayer(GameObject gameObject) { this.gameObject = gameObject; }
	public GameObject gameObject { get; private set; }
}

public class FNode
{
	protected float _x, _y, _rotation, _sortZ, _scaleX = 1f, _scaleY = 1f, _alpha = 1f;
	protected bool _isVisible = true, _isOnStage;
	internal FContainer _container;
	readonly FMatrix _matrix = new FMatrix(), _concatenatedMatrix = new FMatrix(), _inverseConcatenatedMatrix = new FMatrix();

	public float x { get { return _x; } set { _x = value; } }
	public float y { get { return _y; } set { _y = value; } }
	public float scaleX { get { return _scaleX; } set { _scaleX = value; } }
	public float scaleY { get { return _scaleY; } set { _scaleY = value; } }
	// Reads scaleX, as Futile does; sets both.
	public float scale { get { return _scaleX; } set { _scaleX = _scaleY = value; } }
	public float rotation { get { return _rotation; } set { _rotation = value; } }
	public float alpha { get { return _alpha; } set { _alpha = Math.Max(0f, Math.Min(1f, value)); } }
	/// <summary>
	/// This stub computes the value on each read. Futile keeps the value worked out at the last
	/// Redraw.
	/// </summary>
	public float concatenatedAlpha { get { return _container == null ? _alpha : _alpha * _container.concatenatedAlpha; } }
	public bool isVisible { get { return _isVisible; } set { _isVisible = value; } }
	public bool isOnStage { get { return _isOnStage; } }
	public FContainer container { get { return _container; } }
	public FRenderLayer renderLayer { get { return null; } }
	/// <summary>
	/// This stub recomputes the matrices on each read. Futile's getters answer what the last redraw
	/// left.
	/// </summary>
	public FMatrix matrix { get { UpdateMatrix(); return _matrix; } }
	public FMatrix concatenatedMatrix { get { UpdateMatrix(); return _concatenatedMatrix; } }

	public float sortZ
	{
		get { return _sortZ; }
		set
		{
			_sortZ = value;
			if (_container != null && _container.shouldSortByZ)
				_container.SortByZ();
		}
	}

	public Vector2 GetPosition() { return new Vector2(_x, _y); }
	public void SetPosition(float newX, float newY) { _x = newX; _y = newY; }
	public void SetPosition(Vector2 position) { SetPosition(position.x, position.y); }

	// Recomputes this node's matrices from its properties and its containers' current ones.
	public void UpdateMatrix()
	{
		_matrix.SetScaleThenRotate(_x, _y, _scaleX, _scaleY, _rotation);
		if (_container != null)
			_concatenatedMatrix.ConcatAndCopyValues(_container.concatenatedMatrix, _matrix);
		else
			_concatenatedMatrix.CopyValues(_matrix);
		_inverseConcatenatedMatrix.InvertAndCopyValues(_concatenatedMatrix);
	}

	// Nothing is drawn: a redraw brings the matrices up to date (containers do their children too).
	public virtual void Redraw(bool shouldForceDirty, bool shouldUpdateDepth) { UpdateMatrix(); }

	public Vector2 LocalToStage(Vector2 localVector) { return concatenatedMatrix.GetNewTransformedVector(localVector); }

	public Vector2 StageToLocal(Vector2 stageVector)
	{
		UpdateMatrix();
		return _inverseConcatenatedMatrix.GetNewTransformedVector(stageVector);
	}

	// On the stage, and visible with all its containers.
	public bool IsVisibleOnStage()
	{
		for (FNode node = this; node != null; node = node._container)
		{
			if (!node._isVisible)
				return false;
		}
		return _isOnStage;
	}

	public void MoveToFront()
	{
		if (_container != null)
			_container.AddChild(this);
	}

	public void RemoveFromContainer()
	{
		if (_container != null)
			_container.RemoveChild(this);
	}

	public virtual void HandleAddedToStage() { _isOnStage = true; }
	public virtual void HandleRemovedFromStage() { _isOnStage = false; }
	public virtual void HandleAddedToContainer(FContainer container) { _container = container; }
	public virtual void HandleRemovedFromContainer() { _container = null; }
}
