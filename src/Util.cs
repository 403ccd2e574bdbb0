/*
 * Holds integer grid coordinates plus aiming helpers. The helpers measure a direction in degrees
 * clockwise from straight up and clamp it to within 73 degrees on either side.
 */
using UnityEngine;

public struct Point
{
    public int x;
    public int y;

    public Point(int _x = 0, int _y = 0)
    {
        this.x = _x;
        this.y = _y;
    }
}

public class Util
{

    const float LIMIT_ANGLE = 17f;

    /// <summary>
    /// Returns degrees clockwise from +y in the range [0, 360): (1,1) gives 45, and (-1,1) gives
    /// -45, which is shifted to 315.
    /// </summary>
    public static float Angle(Vector2 vector)
    {
        if (vector.x < 0)
        {
            return 360.0f - (Mathf.Atan2(vector.x, vector.y) * Mathf.Rad2Deg * -1);
        }
        return Mathf.Atan2(vector.x, vector.y) * Mathf.Rad2Deg;
    }

    /// <summary>
    /// Angles in [73,180] become 73 and angles in (180,287] become 287; 100 gives 73, 200 gives
    /// 287, and 300 stays 300.
    /// </summary>
    public static float LimitAngle(float angle)
    {
        if (angle >= 73 && angle <= 180)
        {
            return 73;
        }
        else if (angle > 180 && angle <= 287)
        {
            return 287;
        }
        return angle;
    }

    /// <summary>
    /// Clamped results are unit vectors at 73 or 287 degrees; directions outside the clamped band
    /// come back unchanged and unnormalised.
    /// </summary>
    public static Vector3 LimitShotDirection(Vector3 direction)
    {
        float angle = Angle(direction);

        if(angle >= 73 && angle <= 180)
        {
            return Rotate(new Vector3(0,1), -73);
        }
        else if (angle > 180 && angle <= 287)
        {
            return Rotate(new Vector3(0, 1), -287);
        }
        return direction;
    }

    /// <summary>
    /// Standard rotation in which negative degrees turn clockwise; z is left as given.
    /// </summary>
    private static Vector3 Rotate(Vector3 v, float degrees)
    {
        float sin = Mathf.Sin(degrees * Mathf.Deg2Rad);
        float cos = Mathf.Cos(degrees * Mathf.Deg2Rad);
        float tx = v.x;
        float ty = v.y;
        v.x = (cos * tx) - (sin * ty);
        v.y = (sin * tx) + (cos * ty);
        return v;
    }
}
