using UnityEngine;

namespace GalriVo
{
	/// <summary>
	/// This is the main script where everything is setup.
	/// </summary>
	public class TardisMain : MonoBehaviour
	{
		private TardisScene Tardis;
	
		// Use this for initialization
		void Start ()
		{
			// setup scene
			Tardis = new TardisScene();
			
			// init scene
			Tardis.Init();
			
			// get the tardis trigger object and pass the scene object for its setup.
			GameObject TrigObj = GameObject.Find ("TouchCube");
			// A "TouchCube" object with a TardisTouch component must exist. Init runs first
			// because TardisTouch.Update uses the scene's lights and animation.
			TardisTouch TouchScript  = TrigObj.GetComponent<TardisTouch> ();
			TouchScript.Tardis = Tardis;
			
		}
		
		
		// Update is called once per frame
		void Update ()
		{
			// update tardis object/animation
			Tardis.Update ();
		
		}
	}
}
