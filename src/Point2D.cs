using System;
using UnityEngine;

/// <summary>
/// One grid point. Float coordinates and positions are rounded to the nearest point.
/// </summary>
[Serializable]
public struct Point2D : IEquatable<Point2D>
{
    public int x;
    public int y;

    public Point2D(int x, int y)
    {
        this.x = x;
        this.y = y;
    }

    public Point2D(float x, float y) : this((int)Mathf.Round(x), (int)Mathf.Round(y))
    {
    }

    public Point2D(Vector3 position) : this(position.x, position.y)
    {
    }

    /// <summary>
    /// Distance from the origin.
    /// </summary>
    public float Magnitude => (float)Math.Sqrt(x * x + y * y);

    public static bool operator ==(Point2D a, Point2D b) => a.x == b.x && a.y == b.y;

    public static bool operator !=(Point2D a, Point2D b) => !(a == b);

    public bool Equals(Point2D other) => this == other;

    public override bool Equals(object obj) => obj is Point2D other && this == other;

    public override int GetHashCode() => HashCode.Combine(x, y);

    public override string ToString() => $"({x}, {y})";
}
