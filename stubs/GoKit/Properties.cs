// Stand-in for GoKit's tween properties: AbstractGoTweenProperty, FloatTweenProperty, IntTweenProperty, ColorTweenProperty
// and ShakeTweenProperty. Each names a property or field of the target, found by reflection, reads its start value
// when the tween begins and calls its setter on every tick.
using System;
using System.Reflection;
using System.Runtime.ExceptionServices;
using UnityEngine;

public abstract class AbstractGoTweenProperty
{
	protected readonly string m_Name;
	protected readonly bool m_IsRelative;
	GoMember m_Member;
	object m_Target;

	protected AbstractGoTweenProperty(string propertyName, bool isRelative)
	{
		m_Name = propertyName;
		m_IsRelative = isRelative;
	}

	// A fresh copy holding no start value, so one config can drive many tweens at once.
	internal abstract AbstractGoTweenProperty clone();

	// Called once per tween, when it first begins: finds the member and reads the start value.
	internal void prepare(object target)
	{
		m_Target = target;
		m_Member = GoMember.find(target, m_Name);
		if (m_Member == null)
		{
			UnityEngine.Debug.LogWarning("GoKit: " + (target == null ? "null" : target.GetType().Name) + " has no property '" + m_Name + "' to tween");
			return;
		}
		begin(m_Member.get(m_Target));
	}

	// Sets the member for the eased progress (0 = start value, 1 = end value; back and elastic eases overshoot).
	internal void apply(float easedTime)
	{
		if (m_Member != null)
			m_Member.set(m_Target, valueAt(easedTime));
	}

	protected abstract void begin(object startValue);
	protected abstract object valueAt(float easedTime);

	// Written so that t = 1 gives exactly the end value.
	protected static float lerp(float from, float to, float t)
	{
		return (1f - t) * from + t * to;
	}
}

public class FloatTweenProperty : AbstractGoTweenProperty
{
	readonly float m_EndValue;
	float m_From;
	float m_To;

	public FloatTweenProperty(string propertyName, float endValue, bool isRelative = false) : base(propertyName, isRelative)
	{
		m_EndValue = endValue;
	}

	internal override AbstractGoTweenProperty clone() { return new FloatTweenProperty(m_Name, m_EndValue, m_IsRelative); }

	protected override void begin(object startValue)
	{
		m_From = Convert.ToSingle(startValue);
		m_To = m_IsRelative ? m_From + m_EndValue : m_EndValue;
	}

	protected override object valueAt(float t) { return lerp(m_From, m_To, t); }
}

public class IntTweenProperty : AbstractGoTweenProperty
{
	readonly int m_EndValue;
	int m_From;
	int m_To;

	public IntTweenProperty(string propertyName, int endValue, bool isRelative = false) : base(propertyName, isRelative)
	{
		m_EndValue = endValue;
	}

	internal override AbstractGoTweenProperty clone() { return new IntTweenProperty(m_Name, m_EndValue, m_IsRelative); }

	protected override void begin(object startValue)
	{
		m_From = Convert.ToInt32(startValue);
		m_To = m_IsRelative ? m_From + m_EndValue : m_EndValue;
	}

	protected override object valueAt(float t) { return (int)Math.Round(lerp(m_From, m_To, t)); }
}

public class ColorTweenProperty : AbstractGoTweenProperty
{
	readonly Color m_EndValue;
	Color m_From;
	Color m_To;

	public ColorTweenProperty(string propertyName, Color endValue, bool isRelative = false) : base(propertyName, isRelative)
	{
		m_EndValue = endValue;
	}

	internal override AbstractGoTweenProperty clone() { return new ColorTweenProperty(m_Name, m_EndValue, m_IsRelative); }

	protected override void begin(object startValue)
	{
		m_From = (Color)startValue;
		m_To = m_IsRelative ? m_From + m_EndValue : m_EndValue;
	}

	protected override object valueAt(float t)
	{
		return new Color(lerp(m_From.r, m_To.r, t), lerp(m_From.g, m_To.g, t), lerp(m_From.b, m_To.b, t), lerp(m_From.a, m_To.a, t));
	}
}

// Shakes a Vector3 position by random offsets within the magnitude, shrinking to nothing over the tween,
// changing every frameMod-th tick, and puts the original position back at the end.
public class ShakeTweenProperty : AbstractGoTweenProperty
{
	readonly Vector3 m_Magnitude;
	readonly int m_FrameMod;
	Vector3 m_Origin;
	int m_Ticks;

	public ShakeTweenProperty(Vector3 magnitude, GoShakeType shakeType, int frameMod = 1, bool useLocalProperties = false)
		: base(useLocalProperties ? "localPosition" : "position", false)
	{
		m_Magnitude = magnitude;
		m_FrameMod = Math.Max(1, frameMod);
	}

	internal override AbstractGoTweenProperty clone()
	{
		return new ShakeTweenProperty(m_Magnitude, GoShakeType.Position, m_FrameMod, m_Name == "localPosition");
	}

	protected override void begin(object startValue)
	{
		m_Origin = (Vector3)startValue;
		m_Ticks = 0;
	}

	protected override object valueAt(float t)
	{
		if (t <= 0f || t >= 1f)
			return m_Origin;
		if (m_Ticks++ % m_FrameMod != 0)
			return null;
		float left = 1f - t;
		return m_Origin + new Vector3(UnityEngine.Random.Range(-m_Magnitude.x, m_Magnitude.x) * left,
			UnityEngine.Random.Range(-m_Magnitude.y, m_Magnitude.y) * left, UnityEngine.Random.Range(-m_Magnitude.z, m_Magnitude.z) * left);
	}
}

// A property (with a setter) or field of the target's class or a base class, by name, any visibility.
internal sealed class GoMember
{
	const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

	readonly PropertyInfo m_Property;
	readonly FieldInfo m_Field;
	readonly Type m_Type;

	GoMember(PropertyInfo property, FieldInfo field)
	{
		m_Property = property;
		m_Field = field;
		m_Type = property != null ? property.PropertyType : field.FieldType;
	}

	public static GoMember find(object target, string name)
	{
		for (Type type = target == null ? null : target.GetType(); type != null; type = type.BaseType)
		{
			PropertyInfo property = type.GetProperty(name, Flags);
			if (property != null && property.CanWrite && property.CanRead && property.GetIndexParameters().Length == 0)
				return new GoMember(property, null);
			FieldInfo field = type.GetField(name, Flags);
			if (field != null && !field.IsInitOnly)
				return new GoMember(null, field);
		}
		return null;
	}

	public object get(object target)
	{
		return m_Property != null ? invoke(() => m_Property.GetValue(target)) : m_Field.GetValue(target);
	}

	// A null value means "leave it as it is" for this tick.
	public void set(object target, object value)
	{
		if (value == null)
			return;
		if (value.GetType() != m_Type && value is IConvertible && m_Type.IsPrimitive)
			value = Convert.ChangeType(value, m_Type);
		if (m_Property != null)
			invoke(() => { m_Property.SetValue(target, value); return null; });
		else
			m_Field.SetValue(target, value);
	}

	// The game's setters run game logic: let their own exceptions through, not the reflection wrapper.
	static object invoke(Func<object> call)
	{
		try
		{
			return call();
		}
		catch (TargetInvocationException e)
		{
			ExceptionDispatchInfo.Capture(e.InnerException).Throw();
			throw;
		}
	}
}
