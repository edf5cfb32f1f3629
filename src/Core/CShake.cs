/*
 * Produces a decaying sine offset: Init sets the peak amplitude, a linear fall-off over length
 * seconds and a frequency, and each Update advances the phase, shrinks the amplitude and returns
 * the offset.
 */
#region Using directives

using System;

using DALRIREN.Core;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

#endregion

namespace DALRIREN.Core
{
	public class CShake
	{
		float magnitude;
		float dropOff;

		float cycle;
		float cycleSpeed;

		public CShake()
		{
			magnitude = 0.0f;
		}

		public void Init( float _magnitude, float length, float Hz )
		{
			magnitude = _magnitude;
			// For example, magnitude 10 and length 2 give a drop of 5 per second, so the shake is
			// gone after 2 seconds.
			dropOff = magnitude / length;

			cycle = 0.0f;
			cycleSpeed = (float)(Math.PI*2.0*Hz);
		}

		public float Update( float elapsedTime )
		{
			cycle += cycleSpeed * elapsedTime;

			magnitude -= dropOff * elapsedTime;
			if (magnitude < 0.0f)
			{
				magnitude = 0.0f;
			}

			return GetShake();
		}

		public float GetShake()
		{
			return (float)Math.Sin( cycle ) * magnitude;
		}
	}
}
