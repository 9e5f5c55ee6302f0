using UnityEngine;

namespace GalriVo
{
	/// <summary>
	/// Container to store all the information about the tardis
	/// </summary>
	public class TardisScene
	{
		public GameObject TardisObject;
		public Animation TardisAnimation;
	
		public Light WindowLeftLight;
		public Light WindowRightLight;	
	
		// animation control variables.
		public float PlaySpeed;
	
		// defines for the max and min light intesity.
		private const float MinLightIntensity = 0.3f;
		private const float MaxLightIntensity = 1.5f;
		// how much the light changes per frame
		private float LightIntensityDiff = 0.025f;
		/// <summary>
		/// The intensity runs between 0.3 and 1.5 in steps of 0.025, so one sweep takes 48 frames.
		/// </summary>
		public float LightIntensity = MinLightIntensity;
	
		// name of the animation in the tardis model.
		private string AnimationName = "Take 001";
	
	
		// Initialize tardis
		public void Init ()
		{
			// find the object and stop the default animation
			TardisObject = GameObject.Find ("Tardis");
			// The clip that plays on its own is stopped, so the model stays still until
			// PlayAnimation drives it.
			TardisObject.animation.Stop ();
		
			// find the window lights and set the default intesity
			GameObject LightGO;
			LightGO = GameObject.Find ("Door_leftside");
			WindowLeftLight = (Light)LightGO.GetComponentInChildren (typeof(Light));
			WindowLeftLight.intensity = LightIntensity;
		
			LightGO = GameObject.Find ("Door_rightside");
			WindowRightLight = (Light)LightGO.GetComponentInChildren (typeof(Light));
			WindowRightLight.intensity = LightIntensity;
		
		}
	
	
		// Update tardis scene
		public void Update ()
		{
			UpdateLightIntensity ();
		}
	
		/// <summary>
		/// If the tardis animation is not playing we update the light intensity this will
		/// simulate a standing light
		/// </summary>
		void UpdateLightIntensity ()
		{
			// if the tardis is not playing
			if (IsAnimationPlaying() == false)
			{
				LightIntensity = LightIntensity + LightIntensityDiff;
				// check the sign of the intensity chaning for the dimmer
				if (LightIntensity >= MaxLightIntensity || LightIntensity <= MinLightIntensity)
				{
					// Direction flips once a bound is reached or passed. Float steps can land
					// slightly past 0.3 or 1.5.
					LightIntensityDiff = -LightIntensityDiff;
				}
			
				WindowLeftLight.intensity = LightIntensity;
				WindowRightLight.intensity = LightIntensity;
			}
		
		}
	
	
	
		/// <summary>
		/// Play the animation during the entrance movement.
		/// </summary>
		public void PlayAnimation()
		{
			// The lights stay at full while the clip plays. UpdateLightIntensity skips playing
			// frames, so the pulse later resumes from its stored LightIntensity.
			WindowLeftLight.intensity = MaxLightIntensity;
			WindowRightLight.intensity = MaxLightIntensity;
       
			// The sign of PlaySpeed sets the direction. Negative plays backward and zero holds the
			// current frame.
			TardisObject.animation[AnimationName].speed = PlaySpeed;
			TardisObject.animation.Play ();
		}
	
		/// <summary>
		/// Will set the animation to its first frame state. (Closed door state)
		/// This method is overkill as the reverse of the animation will do the same
		/// if we completly reverse to the beginning of the animation.
		/// </summary>
		public void StopAnimation ()
		{
			TardisObject.animation.Stop ();
			// Stop also rewinds to the first frame. Speed 0 keeps a later Play from moving it.
			TardisObject.animation[AnimationName].speed = 0;
		}
	
		/// <summary>
		/// Will pause the playback at the current frame. Not used.
		/// </summary>
		public void PauseAnimation()
		{
			TardisObject.animation[AnimationName].speed = 0;
		}
		
		/// <summary>
		/// Reverses the animation, playing the close door animation.
		/// </summary>
		public void ReverseAnimation ()
		{
			// This reverses only if the caller has set PlaySpeed negative first.
			TardisObject.animation[AnimationName].speed = PlaySpeed;
			TardisObject.animation.Play ();
		}
	
	
		/// <summary>
		/// determines if the animation is playing
		/// </summary>
		/// <returns><c>true</c>, if animation playing was ised, <c>false</c> otherwise.</returns>
		public bool IsAnimationPlaying()
		{
			return TardisObject.animation.IsPlaying (AnimationName);
		}
	
	
		// the current animation time.
		public float CurrentTime
		{
			get {
				return TardisObject.animation [AnimationName].time;
			}
			private set { }
		}
	}
}
