/*
 * Defines a time holder whose Compute returns 0 without reading or changing its fields;
 * CurrentTime is settable only inside the class.
 */
using UnityEngine;
using GalriVo.Utility;

namespace GalriVo.UIFramework
{
		public class UIFrameTime {
			private float m_ElapsedTime;
			private float m_LastTime;
			
			public float CurrentTime {
				get;private set;
			}
			
			public UIFrameTime ()
			{
				
			}
			
			public float Compute ()
			{
				return 0f;
			}
			
		};
}
