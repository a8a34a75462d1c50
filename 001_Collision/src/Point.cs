/*
 * Defines a plain two-float point used for path results and simple vector math. The operators
 * change only their own copies of the value parameters, so neither operand is modified.
 */
namespace Collision {

public struct Point
 {

  /// <summary>
  /// Two 4-byte floats in this order give the 8-byte layout that GridMap copies native results into
  /// and reads native buffers as.
  /// </summary>
  public float X;
  public float Y;

  public Point(float x, float y)
  {
	  X = x;
	  Y = y;
  }

  public static Point operator+(Point value1, Point value2)
  {
	  value1.X += value2.X;
      value1.Y += value2.Y;
      return value1;
  }

  public static Point operator-(Point value1, Point value2)
  {
	  value1.X -= value2.X;
	  value1.Y -= value2.Y;
      return value1;
  }

  public static Point operator*(Point value1, float value2)
  {
	  value1.X *= value2;
	  value1.Y *= value2;
      return value1;
  }

  public static Point operator/(Point value1, float value2)
  {
	  value1.X /= value2;
      value1.Y /= value2;
     return value1;
  }

  /// <summary>
  /// Takes both points by ref so neither is copied, and returns X1*X2 + Y1*Y2; for example, (1,2)
  /// and (3,4) give 11.
  /// </summary>
  public static float Dot(ref Point value1, ref Point value2)
  {
      return (value1.X * value2.X + value1.Y * value2.Y);
  }

 public override string ToString()
 {
     return "(" + X + "," + Y + ")";
 }
}

}
