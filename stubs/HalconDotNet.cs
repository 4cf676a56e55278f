// Stand-in for HALCON's .NET interface (HalconDotNet), which can't be had here: only the members
// that the plug-in calls, with the rigid-transform math done for real.
using System;

namespace HalconDotNet
{
    /// <summary>An image; the plug-in only keeps a field of this type.</summary>
    [Serializable]
    public class HImage
    {
    }

    /// <summary>A 2D homogeneous matrix over (row, col), identity when new.</summary>
    [Serializable]
    public class HHomMat2D
    {
        // row' = m[0]*row + m[1]*col + m[2], col' = m[3]*row + m[4]*col + m[5]
        private double[] m = { 1, 0, 0, 0, 1, 0 };

        /// <summary>
        /// Rotates by angle2 - angle1 (radians) about (row1, column1), then moves (row1, column1)
        /// onto (row2, column2).
        /// </summary>
        public void VectorAngleToRigid(double row1, double column1, double angle1, double row2, double column2, double angle2)
        {
            double cos = Math.Cos(angle2 - angle1), sin = Math.Sin(angle2 - angle1);
            m = new[] { cos, -sin, row2 - cos * row1 + sin * column1, sin, cos, column2 - sin * row1 - cos * column1 };
        }

        /// <summary>Applies the matrix to (px, py); returns the row and gives the column in qy.</summary>
        public double AffineTransPoint2d(double px, double py, out double qy)
        {
            qy = m[3] * px + m[4] * py + m[5];
            return m[0] * px + m[1] * py + m[2];
        }
    }
}
