/*
 * Redirects to a LoadingScene one frame after Start, using Futile's update signal.
 */
using UnityEngine;

using CitMainGame.Menu;
using CitMainGame.Animate;
using CitMainGame.Hero;

public class EntryScene : Scene
{
	public EntryScene()
	{
	}
	
	public override void Start ()
	{
		Futile.instance.SignalUpdate += Update;
	}
	
	public override void Update ()
	{
		// Unsubscribe first so the scene switch happens only once.
		Futile.instance.SignalUpdate -= Update;
		SceneManager.instance.goScene(new LoadingScene());
	}
	
	public override void End ()
	{
		
	}
}
