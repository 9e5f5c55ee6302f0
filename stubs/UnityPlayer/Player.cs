// Stand-in for the Unity player: what Unity does to run the game. It puts the game's start component,
// SceneManager, on a GameObject, runs frames at a fixed 1/30 s, and turns typed commands into the device's input:
// The game's servers are the stand-ins of stubs/GameServers, which the game's address settings are pointed at.
//   wait S | tap X Y | drag X1 Y1 X2 Y2 [X3 Y3 ...] | hold X Y S | type TEXT | back | pause | resume | screen | quit
// Coordinates are the stage's (origin bottom-left, 640 x 960). `screen` prints the stage as a tree, one visible node a
// line: its class, its name where it has one, its text or element name, and its stage rectangle; then the immediate
// GUI controls of the last frame, where there are any.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Diagnostics;
using System.Text;
using System.Threading;
using UnityEngine;

public class Player
{
	// A finger moves at most this far (stage pixels) from one frame to the next during a drag.
	const float DragStep = 24f;

	public bool quit { get; private set; }

	// A new start of the game, with dataPath as the player's data folder (PlayerPrefs and saves); offline, the phone
	// has no network: the game's servers and Google sign-in can't be reached.
	public Player(string dataPath, bool offline = false)
	{
		PlayerLoop.Reset();
		Application.persistentDataPath = dataPath;
		if (offline)
			Application.internetReachability = NetworkReachability.NotReachable;
		// The game's servers are stand-ins on this machine; the game's settings point at them.
		GameServers.Register();
		ContentConfig.SERVER_IP = GameServers.PatchServerAddress;
		GalriVo.DoctorWho.Config.AppInformation.SERVICE_SERVER_IP = GameServers.ServiceServerAddress;
		UserData.Instance.dailyDateTime.DailyMissionServerURL = GameServers.TimeServerAddress + "/D50/Service/UTCTimestamp.php";
		new GameObject("SceneManager").AddComponent<SceneManager>();
		PlayerLoop.Frame();
	}

	// Runs one command line; returns what it prints.
	public string Execute(string line)
	{
		string[] words = line.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
		if (words.Length == 0)
			return "";
		float[] numbers = Array.ConvertAll(words, w => float.TryParse(w, NumberStyles.Float, CultureInfo.InvariantCulture, out float n) ? n : float.NaN);
		switch (words[0])
		{
			case "wait":
				PlayerLoop.Run(numbers[1]);
				return "";
			case "tap":
				Drag(new Vector2(numbers[1], numbers[2]));
				return "";
			case "drag":
				List<Vector2> path = new List<Vector2>();
				for (int i = 1; i + 1 < numbers.Length; i += 2)
					path.Add(new Vector2(numbers[i], numbers[i + 1]));
				Drag(path.ToArray());
				return "";
			case "hold":
				Hold(new Vector2(numbers[1], numbers[2]), numbers[3]);
				return "";
			case "type":
				Input.TypeText(line.Trim().Length > 4 ? line.Trim().Substring(4).Trim() : "");
				RunInput();
				return "";
			case "back":
				Input.PressKey(KeyCode.Escape);
				RunInput();
				return "";
			case "pause":
				PlayerLoop.Pause(true);
				return "";
			case "resume":
				PlayerLoop.Pause(false);
				return "";
			case "screen":
				return Screen();
			case "quit":
				PlayerLoop.Quit();
				quit = true;
				return "";
			default:
				return "unknown command: " + words[0] + "\n";
		}
	}

	// Touch down on the first point, move through the others, up on the last (a tap when there is one point).
	static void Drag(params Vector2[] path)
	{
		Vector2 at = path[0];
		Input.Feed(new Touch { position = at, phase = TouchPhase.Began });
		for (int i = 1; i < path.Length; i++)
		{
			int steps = Math.Max(1, (int)Math.Ceiling(Vector2.Distance(at, path[i]) / DragStep));
			Vector2 from = at;
			for (int s = 1; s <= steps; s++)
			{
				Vector2 next = from + (path[i] - from) * ((float)s / steps);
				Input.Feed(new Touch { position = next, deltaPosition = next - at, phase = TouchPhase.Moved });
				at = next;
			}
		}
		Input.Feed(new Touch { position = at, phase = TouchPhase.Ended });
		RunInput();
	}

	// A finger down at one point for S seconds, then up. The seconds pass in real time as well: the game times its
	// long presses with the wall clock (System.Timers.Timer).
	static void Hold(Vector2 at, float seconds)
	{
		Input.Feed(new Touch { position = at, phase = TouchPhase.Began });
		RunInput();
		Stopwatch clock = Stopwatch.StartNew();
		int frames = (int)Math.Round(seconds / PlayerLoop.FrameTime);
		for (int i = 1; i <= frames; i++)
		{
			Input.Feed(new Touch { position = at, phase = TouchPhase.Stationary });
			RunInput();
			int ahead = (int)(i * PlayerLoop.FrameTime * 1000f) - (int)clock.ElapsedMilliseconds;
			if (ahead > 0)
				Thread.Sleep(ahead);
		}
		Input.Feed(new Touch { position = at, phase = TouchPhase.Ended });
		RunInput();
	}

	static void RunInput()
	{
		while (Input.pending > 0)
			PlayerLoop.Frame();
	}

	public static string Screen()
	{
		StringBuilder text = new StringBuilder();
		Print(text, Futile.stage, 0);
		// The immediate GUI's controls of the last frame, their rects turned to stage coordinates.
		foreach (GUI.Control control in GUI.drawn)
		{
			Rect r = control.position;
			text.Append(string.Format(CultureInfo.InvariantCulture, "GUI {0} \"{1}\" [{2:0},{3:0} {4:0}x{5:0}]\n", control.kind,
				(control.text ?? "").Replace("\n", "\\n"), r.x, UnityEngine.Screen.height - r.y - r.height, r.width, r.height));
		}
		return text.ToString();
	}

	static void Print(StringBuilder text, FNode node, int depth)
	{
		if (!node.isVisible || node.alpha <= 0f)
			return;
		text.Append(' ', depth * 2).Append(node.GetType().Name);
		string name = NameOf(node);
		if (!string.IsNullOrEmpty(name))
			text.Append(" \"").Append(name).Append('"');
		if (node is FLabel)
			text.Append(" text=\"").Append(((FLabel)node).text.Replace("\n", "\\n")).Append('"');
		else if (node is FSprite && ((FSprite)node).element != null)
			text.Append(" element=").Append(((FSprite)node).element.name);
		Rect? rect = StageRect(node);
		if (rect.HasValue)
			text.Append(string.Format(CultureInfo.InvariantCulture, " [{0:0},{1:0} {2:0}x{3:0}]", rect.Value.x, rect.Value.y, rect.Value.width, rect.Value.height));
		text.Append('\n');
		FContainer container = node as FContainer;
		if (container != null)
		{
			for (int i = 0; i < container.GetChildCount(); i++)
				Print(text, container.GetChildAt(i), depth + 1);
		}
	}

	// The game's own name of a node (a UI object's Name), where it has one.
	static string NameOf(FNode node)
	{
		const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public;
		PropertyInfo property = node.GetType().GetProperty("Name", flags) ?? node.GetType().GetProperty("name", flags);
		if (property != null && property.PropertyType == typeof(string) && property.GetIndexParameters().Length == 0)
			return property.GetValue(node) as string;
		FieldInfo field = node.GetType().GetField("Name", flags) ?? node.GetType().GetField("name", flags);
		return field != null && field.FieldType == typeof(string) ? field.GetValue(node) as string : null;
	}

	// A sprite's or label's rectangle on the stage; a container's is the union of its visible children's.
	static Rect? StageRect(FNode node)
	{
		if (node is FSprite)
			return ToStage(node, ((FSprite)node).localRect);
		if (node is FLabel)
			return ToStage(node, ((FLabel)node).textRect);
		FContainer container = node as FContainer;
		if (container == null)
			return null;
		Rect? union = null;
		for (int i = 0; i < container.GetChildCount(); i++)
		{
			FNode child = container.GetChildAt(i);
			Rect? r = child.isVisible && child.alpha > 0f ? StageRect(child) : null;
			if (!r.HasValue)
				continue;
			union = !union.HasValue ? r : Bounds(union.Value.xMin, union.Value.yMin, union.Value.xMax, union.Value.yMax, r.Value.xMin, r.Value.yMin, r.Value.xMax, r.Value.yMax);
		}
		return union;
	}

	static Rect ToStage(FNode node, Rect local)
	{
		Vector2 a = node.LocalToStage(new Vector2(local.xMin, local.yMin));
		Vector2 b = node.LocalToStage(new Vector2(local.xMax, local.yMax));
		Vector2 c = node.LocalToStage(new Vector2(local.xMin, local.yMax));
		Vector2 d = node.LocalToStage(new Vector2(local.xMax, local.yMin));
		return Bounds(a.x, a.y, b.x, b.y, c.x, c.y, d.x, d.y);
	}

	// The smallest rectangle holding the points (x, y, x, y, ...).
	static Rect Bounds(params float[] points)
	{
		float xMin = float.MaxValue, yMin = float.MaxValue, xMax = float.MinValue, yMax = float.MinValue;
		for (int i = 0; i + 1 < points.Length; i += 2)
		{
			xMin = Math.Min(xMin, points[i]);
			xMax = Math.Max(xMax, points[i]);
			yMin = Math.Min(yMin, points[i + 1]);
			yMax = Math.Max(yMax, points[i + 1]);
		}
		return new Rect(xMin, yMin, xMax - xMin, yMax - yMin);
	}
}
