/*
 * Angle, direction and random helpers share one Random instance. GetAngle and GetVector invert
 * each other: both use radians measured clockwise from straight up in screen space, where Y grows
 * downward. Turn also works in radians, while WrapAngle360 expects degrees.
 */
using System;
#region Using Statements
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
#endregion
namespace Catch_Me_If_You_Can
{
    static class MyMath
    {
        private static Random randomize = new Random();

        public static float GetAngle(Vector2 Vector)
        {
            // Example: (1, 0) gives pi/2, and (0, -1), pointing up, gives 0.
            return (float)Math.Atan2(Vector.X, -Vector.Y);
        }
        public static Vector2 GetVector(float Angle)
        {
            return new Vector2((float)Math.Sin(Angle), -(float)Math.Cos(Angle));
        }
        public static Vector2 PointTo(Vector2 Source, Vector2 Target)
        {
            // Source and Target must differ, because a zero difference has no direction to
            // normalize.
            Target -= Source;
            Target.Normalize();
            return Target;
        }
        public static int GetRandomInteger(int Min, int Max)
        {
            // Next excludes its upper bound, so the +1 makes Max inclusive: (1, 6) returns 1
            // through 6.
            return (randomize.Next(Min, Max + 1));
        }
        public static double GetRandomDouble()
        {
            return (randomize.NextDouble());
        }
        public static float Lerp(float a, float b)
        {
            // NextDouble stays below 1, so the result lies in [a, b) and equals b only when a
            // equals b.
            return (MathHelper.Lerp(a, b, (float)randomize.NextDouble()));
        }
        public static float WrapAngle360(float angle)
        {
            // Only one correction is made each way, so only inputs in [-360, 720) land in [0,
            // 360); for example, -90 becomes 270.
            if (angle < 0f) angle += 360;
            if (angle >= 360f) angle -= 360;
            return angle;
        }
        public static float Turn(float currentAngle, float desiredAngle, float turnSpeed)
        {
            // Wrapping gives the shortest signed difference. From 3.0 toward -3.0, the raw -6.0
            // wraps to about 0.28, so the turn goes through pi. The clamp limits each call to
            // turnSpeed.
            float temp = MathHelper.WrapAngle(desiredAngle - currentAngle);
            temp = MathHelper.Clamp(temp, -turnSpeed, turnSpeed);
            return MathHelper.WrapAngle(currentAngle + temp);
        }
        public static Color Color_Pastel()
        {
            return new Color((byte)randomize.Next(128, 255 + 1),
                (byte)randomize.Next(128, 255 + 1),
                (byte)randomize.Next(128, 255 + 1));
        }
        public static Color Color_All()
        {
            return new Color((byte)randomize.Next(0, 255 + 1),
                (byte)randomize.Next(0, 255 + 1),
                (byte)randomize.Next(0, 255 + 1));
        }
    }
}
