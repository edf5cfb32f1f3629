/*
 * Static helpers for cosine-eased blending between two values and for stepping an angle toward a
 * target by a fixed amount the short way round, plus one shared random generator.
 */
#region Using directives
using System;

using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using DALRIREN.Core;
#endregion

namespace DALRIREN.Core
{
    /// <summary>
    /// Handy static helper methods used by the game that can't be assigned explicitly to any
    /// one class in particular.
    /// </summary>
    internal static class CToolbox
    {
		

		#region Blending functions
		public static float CosLerp(float a, float b, float t)
		{
			// Maps t from 0..1 onto an S-curve: t=0 gives 0, t=0.5 gives 0.5 and t=1 gives 1, with
			// flat slope at both ends.
			float factor = -(float)Math.Cos(t * Math.PI) * 0.5f + 0.5f;
			return a * (1 - factor) + b * factor;
		}

		public static float CosLerp(float a, float b, float t, float strength)
		{
			float factor = -(float)Math.Cos(t * Math.PI) * 0.5f + 0.5f;

			// Mixes the eased and linear factors, so strength 1 is fully eased and 0 is plain
			// linear.
			factor = factor * strength + t * (1.0f-strength);

			return a * (1 - factor) + b * factor;
		}

		public static float CloseAngleDegrees( float current, float target, float change )
		{
			// For example, current 170 and target -170 give a delta of -340, which wraps to 20, so
			// a step of 5 returns 175; the result is not wrapped back into range.
			float delta = target - current;

			// wrap into +/- 180
			while( delta < -180.0f )
			{
				delta += 360.0f;
			}

			while( delta > 180.0f )
			{
				delta -= 360.0f;
			}

			// close enough
			if (Math.Abs(delta) < change)
			{
				return target;
			}

			// slow down
			if (delta < 0)
			{
				return current-change;
			}
			else
			{
				return current+change;
			}
		}

		public static float CloseAngleRadians( float current, float target, float change )
		{
			// This is the same stepping in radians, with WrapAngle doing the ±π wrap.
			float delta = MathHelper.WrapAngle(target - current);

			if (Math.Abs(delta) < change)
			{
				return target;
			}

			if (delta < 0)
			{
				return current-change;
			}
			else
			{
				return current+change;
			}
		}

		#endregion

		#region Random
		public static Random Random = new Random();

		#endregion
    }
}
