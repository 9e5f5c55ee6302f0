using UnityEngine;

namespace GalriVo
{
	/// <summary>
	/// Touch/gesture handling for the tardis object.
	/// <br />
	/// This was create for an Android Tablet(ASUS EEE) multi touch support.
	/// </summary>
	public class TardisTouch : MonoBehaviour
	{
		// the tardis scene
		public TardisScene Tardis;
		
		// internal used for smooth movement damping.
		public float currentPBSpeed;
		
		// minimum finger touch travel to register tardis movement
		public float movementDist = 3f;
		
		// these values are the durations for the different changes of movement.
		public float forwardTime = 0.5f;
		public float restingTime = 0.25f;
		public float reverseTime = 0.7f;
		
		// these are the max playback speed for different movements
		public float maxForwardPBSpeed = 1.2f;
		public float maxReversePBSpeed = 3f;
		
		// debug string contain the touch information
		public string[] fingerDebug = new string[2];
		
		// this array will contain the unique touch id for the lower left [0] and lower right tardis[1]
		public int[] fingerTouchId = {-1, -1};
		
		// used to keep track on the touch movement direction.
		public float[] fingerDir = new float[2];
		
		// Use this for initialization
		void Start ()
		{
		}
		
		// Update is called once per frame
		void Update ()
		{
			// Tardis is assigned by TardisMain.Start. Until then nothing runs.
			if(Tardis != null)
			{
				// index for the current touches
				int fing = 0;
				// debug, array index
				int fingDir = 0;
				
				
				// iterate through all touches
				foreach (Touch touch in Input.touches)
				{
					if (touch.phase == TouchPhase.Began)
					{
						// Touches left of the screen center use slot 0 and right ones slot 1. A
						// new touch on the same half overwrites the earlier id.
						float ScreenCenter = Screen.width / 2f;
                    
						// depending on the x position of the touch we assigne it to the corresponding
						// direction array index
						fingerTouchId [touch.position.x < ScreenCenter ? 0 : 1] = touch.fingerId;
						
						
					}
					else if (touch.phase == TouchPhase.Ended)
					{
						// if the fingerID matches a sode index then we free that slot
						if (fingerTouchId [0] == touch.fingerId)
						{
							fingerTouchId [0] = -1;
						}
						else if (fingerTouchId [1] == touch.fingerId)
						{
							fingerTouchId [1] = -1;
						}
					}
					
					// if the tardis is active/touched lock we increment score so we know at which point we had
					// two touches
					if (touch.phase != TouchPhase.Canceled && touch.phase != TouchPhase.Ended)
					{
						// Counts touches still down this frame, tracked or not.
						fing++;
					}
				
					// debug stuff
					float distance = touch.deltaPosition.magnitude;
				
					// The index is clamped to 1, since fingDir can reach 2.
					fingerDebug [Mathf.Min (fingDir, fingerDebug.Length - 1)] = "Index: " +
                        fingerTouchId [0] + ", " + fingerTouchId [1] +
                        " -- Finger ID: " + touch.fingerId +
                        ", delta: " + distance + (touch.deltaPosition.x > 0 ? "++++" : "----");
				
					// moving fingers
					if (touch.phase == TouchPhase.Moved)
					{
						// lets check if we have enough travel to ignore jiggling
						if (Mathf.Abs (touch.deltaPosition.x) > movementDist)
						{
							// assign the direction of the movement to the matching tardis if the finger id matches
							// the touch id
							if (fingerTouchId [0] == touch.fingerId)
							{
								// fingerDir keeps each finger's last direction across frames
								// (starts at 0). fingDir counts fingers moving apart this frame:
								// left finger leftward, right finger rightward.
								fingerDir [0] = Mathf.Sign (touch.deltaPosition.x);
								if (touch.deltaPosition.x < 0)
								{
									fingDir++;
								}
							}
							else if (fingerTouchId [1] == touch.fingerId)
							{
								fingerDir [1] = Mathf.Sign (touch.deltaPosition.x);
								if (touch.deltaPosition.x > 0)
								{
									fingDir++;
								}
							}
						}
					}
				} // iterate touches end
			
				// 2 touch case used to open the tardis.
				if (fingDir >= 2)
				{
					// do smooth transition in the open direction
					Tardis.PlaySpeed = Mathf.SmoothDamp (Tardis.PlaySpeed, maxForwardPBSpeed, ref currentPBSpeed, forwardTime);
				}
				else if (fing >= 2)
				{
					// Reverse only when neither finger's last direction is the opening one.
					// Otherwise ease to 0 and hold the doors where they are.
					if (fingerDir [0] != -1 && fingerDir [1] != 1)
					{
						{
						    // currentPBSpeed is SmoothDamp's velocity state, shared by all three
						    // targets, so switching target does not make the speed jump.
						    Tardis.PlaySpeed = Mathf.SmoothDamp (Tardis.PlaySpeed, -maxReversePBSpeed, ref currentPBSpeed, reverseTime);
						}
					}
					else
					{
						{
						Tardis.PlaySpeed = Mathf.SmoothDamp (Tardis.PlaySpeed, 0, ref currentPBSpeed, restingTime);
						}
					}
                
					
				}
				else // close the tardis with a smoothed movement
				{
					{
					    // Fewer than two fingers down: ease toward -3 over 0.7 s to close.
					    Tardis.PlaySpeed = Mathf.SmoothDamp (Tardis.PlaySpeed, -maxReversePBSpeed, ref currentPBSpeed, reverseTime);
					}
				}
				
				// Applied every frame so the smoothed speed takes effect at once.
				Tardis.PlayAnimation ();		
				if(Tardis.CurrentTime <= 0.0f)
				{
					// Once the clip is back at its start, the speed is zeroed so it stops running
					// backward.
					Tardis.PlaySpeed = 0;	
				}	
			} // null object if
		}
	
	
		/// <summary>
		/// Used mainly for the debug overlay.
		/// I used a quick and dirty OnGUI to allow live changes on those relevant variables.
		/// </summary>
        void OnGUI ()
        {
            GUI.Label (new Rect (10, 10, 200, 60), "Trigger - Finger Distance: ");
            string Text = GUI.TextField (new Rect (210, 10, 90, 45), movementDist.ToString ());
            // Each OnGUI pass parses the field, so it must always hold a number. An empty or
            // partial entry makes float.Parse throw FormatException.
            movementDist = float.Parse (Text);


			GUI.Label (new Rect (10, 40, 200, 60), "Forward speed: ");
			Text = GUI.TextField (new Rect (210, 40, 90, 45), forwardTime.ToString ());
			forwardTime = float.Parse (Text);

			GUI.Label (new Rect (10, 80, 200, 60), "Resting speed: ");
			Text = GUI.TextField (new Rect (210, 80, 90, 45), restingTime.ToString ());
			restingTime = float.Parse (Text);
		
			GUI.Label (new Rect (10, 120, 200, 60), "Reverse Speed: ");
			Text = GUI.TextField (new Rect (210, 120, 90, 45), reverseTime.ToString ());
			reverseTime = float.Parse (Text);	
		
			GUI.Label (new Rect (10, 160, 200, 60), "Max Forward Speed: ");
			Text = GUI.TextField (new Rect (210, 160, 90, 45), maxForwardPBSpeed.ToString ());
			maxForwardPBSpeed = float.Parse (Text);
		
			GUI.Label (new Rect (10, 200, 200, 60), "Max Reverse Speed: ");
			Text = GUI.TextField (new Rect (210, 200, 90, 45), maxReversePBSpeed.ToString ());
			maxReversePBSpeed = float.Parse (Text);

		
		
			if (GUI.Button (new Rect (10, 500, 160, 60), "Reset Scene"))
            {
				// A reset is done only while the clip is not playing.
				if(Tardis.IsAnimationPlaying () == false)
				{				    
				    if(Tardis != null)
				    {
				      Tardis.StopAnimation ();
				    }
				}
			}	
		
		
		
		GUI.Label (new Rect (10, 240, 200, 600), "Playback speed: " + Tardis.PlaySpeed);
		
		
		for (int i = 0; i < fingerDebug.Length; i++)
		{
			// One label per debug slot, 40 apart.
			GUI.Label (new Rect(10, 280 + (i * 40), 200, 600), i + " " + fingerDebug[i]);
		}
		
	    }
	}


}
