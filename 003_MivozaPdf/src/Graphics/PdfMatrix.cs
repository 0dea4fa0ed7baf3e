/*
 * Represents a 2D affine transform that maps a point (x, y) to (m11*x + m21*y + tx, m12*x + m22*y
 * + ty), matching the entry order of a PDF [a b c d e f] matrix. The instance methods change the
 * matrix in place: Translate, Rotate and Scale build a small matrix and pass it to Multiply. The
 * transform methods then apply the result to points, vectors, coordinate arrays or rectangles, and
 * the inverse methods map back. Vectors skip the tx/ty translation. Points passed as PdfPoint
 * objects are changed in place, while the (x, y) overloads return new objects.
 */
using System;
using System.ComponentModel;


namespace Mivoza.Pdf.Graphics
{	
	public class PdfMatrix
	{
		#region Fields
		/// <summary>
		/// The six entries are the only state. Every transform, inverse and derived scale reads
		/// them directly.
		/// </summary>
		private double m11;
		private double m12;
		private double m21;
		private double m22;
		private double tx;
		private double ty;
		#endregion // Fields

		#region Constructors
		/// <summary>
		/// Starts as the identity matrix, so points are unchanged until an operation is composed
		/// in.
		/// </summary>
		public PdfMatrix()
		{
			m11 = 1.0;
			m12 = 0.0;
			m21 = 0.0;
			m22 = 1.0;
			tx = 0;
			ty = 0;
		}


		public PdfMatrix(double m11, double m12, double m21, double m22, double tx, double ty)
		{
			this.m11 = m11;
			this.m12 = m12;
			this.m21 = m21;
			this.m22 = m22;
			this.tx = tx;
			this.ty = ty;
		}


		/// <summary>
		/// Reads exactly the first six elements in PDF order. A shorter array throws
		/// IndexOutOfRangeException.
		/// </summary>
		internal PdfMatrix(double[] elements)
		{
			this.m11 = elements[0];
			this.m12 = elements[1];
			this.m21 = elements[2];
			this.m22 = elements[3];
			this.tx = elements[4];
			this.ty = elements[5];
		}


		/// <summary>
		/// A null source leaves the identity set by the chained constructor.
		/// </summary>
		public PdfMatrix(PdfMatrix matrix) : this()
		{
			if (matrix != null)
			{
				m11 = matrix.M11;
				m12 = matrix.M12;
				m21 = matrix.M21;
				m22 = matrix.M22;
				tx = matrix.TX;
				ty = matrix.TY;
			}
		}
		#endregion // Constructors

		#region Properties

		public double M11
		{
			get { return m11; }
			set { m11 = value;}
		}


		public double M12
		{
			get { return m12; }
			set { m12 = value;}
		}


		public double M21
		{
			get { return m21; }
			set { m21 = value;}
		}


		public double M22
		{
			get { return m22; }
			set { m22 = value;}
		}


		public double TX
		{
			get { return tx; }
			set { tx = value;}
		}


		public double TY
		{
			get { return ty; }
			set { ty = value;}
		}


		[EditorBrowsable(EditorBrowsableState.Never)]
		public double XScale
		{
			get
			{
				if (m12 == 0.0)
				{
					return m11 > 0.0 ? m11 : -m11;
				}
				if (m11 == 0.0)
				{
					return m12 > 0.0 ? m12 : -m12;
				}
				return Math.Sqrt(m11 * m11 + m12 * m12);
			}
		}


		[EditorBrowsable(EditorBrowsableState.Never)]
		public double YScale
		{
			get 
			{
				if (m21 == 0.0)
				{
					return m22 > 0.0 ? m22 : -m22;
				}
				if (m22 == 0.0)
				{
					return m21 > 0.0 ? m21 : -m21;
				}
				return Math.Sqrt(m21 * m21 + m22 * m22);
			}
		}


		/// <summary>
		/// Gives the square root of the absolute determinant, a single scale for area. Example:
		/// Scale(2, 8) gives sqrt(16) = 4.
		/// </summary>
		internal double GeometricScale
		{
			get
			{
				return Math.Sqrt(Math.Abs(m11 * m22 - m12 * m21));
			}
		}


		/// <summary>
		/// The uniform scale of the matrix (GeometricScale).
		/// </summary>
		internal double ListAspect()
		{
			return GeometricScale;
		}

		/// <summary>
		/// The vector (1, 1) transformed by the matrix (no translation): the scale along x and y.
		/// </summary>
		internal PdfPoint OpenStream()
		{
			return new PdfPoint(m11 + m21, m12 + m22);
		}

		/// <summary>
		/// True when both off-diagonal entries are below the threshold, or both diagonal entries
		/// are. Example: the identity matrix gives true because m12 and m21 are both 0.
		/// </summary>
		internal bool IsSignular
		{
			get
			{
				return (Math.Abs(m12) < 2.220446049250313e-16 && Math.Abs(m21) < 2.220446049250313e-16) ||
					(Math.Abs(m11) < 2.220446049250313e-16 && Math.Abs(m22) < 2.220446049250313e-16);
			}
		}

		#endregion // Properties
  
		#region Public methods
		public void Invert()
		{
			// inverse of the determinant.
			double delta = 1.0 / (m11 * m22 - m12 * m21);
			double im11 = m22 * delta;
			double im12 = -m12 * delta;
			double im21 = -m21 * delta;
			double im22 = m11 * delta;
			// The new translation is the old one, negated and passed through the inverted linear
			// part. Example: a pure translation of (5, 7) inverts to (-5, -7).
			double itx = -tx * im11 - ty * im21;
			double ity = -tx * im12 - ty * im22;

			m11 = im11;
			m12 = im12;
			m21 = im21;
			m22 = im22;
			tx = itx;
			ty = ity;
		}


		public void Multiply(PdfMatrix matrix)
		{
			Multiply(matrix, false);
		}


		/// <summary>
		/// When append is false, the product is matrix * this, so points are first mapped by the
		/// argument and then by the old transform. When append is true, the product is this *
		/// matrix, so the argument is applied last. Translate, Rotate and Scale all prepend.
		/// Example: Translate(10, 0) then Scale(2, 2) maps (1, 0) to (2, 0) and then to (12, 0).
		/// </summary>
		public void Multiply(PdfMatrix matrix, bool append)
		{
			double nm11, nm12, nm21, nm22;
			double ntx, nty;

			if (!append)
			{
				// compute the new entries
				nm11 = m11 * matrix.m11 + m21 * matrix.m12;
				nm12 = m12 * matrix.m11 + m22 * matrix.m12;
				ntx = m11 * matrix.tx + m21 * matrix.ty + tx;
				nm21 = m11 * matrix.m21 + m21 * matrix.m22;
				nm22 = m12 * matrix.m21 + m22 * matrix.m22;
				nty = m12 * matrix.tx + m22 * matrix.ty + ty;
			}
			else
			{
				nm11 = m11 * matrix.m11 + m12 * matrix.m21;
				nm12 = m11 * matrix.m12 + m12 * matrix.m22;
				nm21 = m21 * matrix.m11 + m22 * matrix.m21;
				nm22 = m21 * matrix.m12 + m22 * matrix.m22;
				ntx = tx * matrix.m11 + ty * matrix.m21 + matrix.tx;
				nty = tx * matrix.m12 + ty * matrix.m22 + matrix.ty;
			}
			// All new values are computed into locals first, because each one needs the old
			// entries.
			m11 = nm11;
			m12 = nm12;
			m21 = nm21;
			m22 = nm22;
			tx = ntx;
			ty = nty;
		}


		public void Translate(double tx, double ty)
		{
			PdfMatrix t = new PdfMatrix(1, 0, 0, 1, tx, ty);
			Multiply(t, false);
		}


		public void Rotate(double angle)
		{
			// The angle is in degrees. Rotating (1, 0) by 90 gives (0, 1), a counterclockwise turn
			// when y points up.
			double cos = Math.Cos( Math.PI * angle / 180.0 );
			double sin = Math.Sin( Math.PI * angle / 180.0 );
			
			PdfMatrix r = new PdfMatrix(cos, sin, -sin, cos, 0, 0);
			Multiply(r, false);
		}


		public void Scale(double sx, double sy)
		{
			PdfMatrix s = new PdfMatrix(sx, 0, 0, sy, 0, 0);
			Multiply(s, false);			
		}


		/// <summary>
		/// Each PdfPoint is changed in place through FormatClient, so callers that keep references
		/// to these points see the new coordinates.
		/// </summary>
		public void TransformPoints(PdfPoint[] points)
		{
			for (int i = 0; i < points.Length; i++)
			{
				this.FormatClient(points[i]);
			}
		}


		public void TransformPoints(double[] points)
		{
			{
				double x, y;
				// Reads the array as x, y pairs. With an odd length, the last element is left
				// unchanged.
				for (int i = 0; i < points.Length - 1; i += 2)
				{
					x = m11 * points[i] + m21 * points[i + 1] + tx;
					y = m12 * points[i] + m22 * points[i + 1] + ty;
					points[i] = x;
					points[i + 1] = y;
				}
			}
		}


		public void TransformVectors(PdfPoint[] points)
		{
			for (int i = 0; i < points.Length; i++)
			{
				// Stores new PdfPoint objects in the array and leaves the old ones unchanged.
				// Translation is ignored.
				points[i] = TransformVector(points[i]);
			}
		}


		public PdfPoint TransformPoint(double x, double y)
		{
			PdfPoint result = new PdfPoint(x, y);
			// Works on a fresh point, so the caller's coordinates are never changed.
			this.FormatClient(result);

			return result;
		}


		[EditorBrowsable(EditorBrowsableState.Never)]
		public void TransformPoint(ref float x, ref float y)
		{
			double newX = m11 * x + m21 * y + tx;
			double newY = m12 * x + m22 * y + ty;

			// Computed in double, then narrowed to float on assignment.
			x = (float) newX;
			y = (float) newY;
		}


		public PdfPoint TransformPoint(PdfPoint point)
		{
			return TransformPoint(point.X, point.Y);
		}


		public PdfPoint TransformVector(double x, double y)
		{
			PdfPoint p = new PdfPoint();
			p.X = m11 * x + m21 * y;
			p.Y = m12 * x + m22 * y;

			return p;
		}


		public PdfPoint TransformVector(PdfPoint point)
		{
			return TransformVector(point.X, point.Y);
		}


		public PdfPoint InverseTransformPoint(PdfPoint point)
		{
			return InverseTransformPoint(point.X, point.Y);
		}


		public PdfPoint InverseTransformPoint(double x, double y)
		{
			PdfPoint result = new PdfPoint();
			// Solves for x with Cramer's rule, then gets y back from one of the forward equations.
			// The x equation is used when m21 is not zero, which avoids dividing by zero. Example:
			// Scale(2, 4) with translation (1, 1) maps (5, 9) back to X = 16/8 = 2, and since m21
			// is 0, Y = (9 - 1)/4 = 2.
			result.X = (m22 * (x - tx) - m21 * (y - ty)) / (m22 * m11 - m21 * m12);
			if (m21 != 0)
			{
				result.Y = (x - tx - m11 * result.X) / m21;
			}
			else
			{
				result.Y = (y - ty - m12 * result.X) / m22;
			}

			return result;
		}


		public void InverseTransformPoints(PdfPoint[] points)
		{
			for (int i = 0; i < points.Length; i++)
			{
				// Replaces each array entry with a new point, unlike TransformPoints.
				points[i] = InverseTransformPoint(points[i]);
			}
		}
		#endregion // PublicMethods

		#region StaticMethods

		/// <summary>
		/// These build a new matrix directly without composing. They use the same layouts as
		/// Translate, Rotate and Scale.
		/// </summary>
		public static PdfMatrix TranslatedMatrix(double tx, double ty)
		{
			return new PdfMatrix(1, 0, 0, 1, tx, ty);
		}


		public static PdfMatrix RotatedMatrix(double angle)
		{
			double cos = Math.Cos( Math.PI * angle / 180.0 );
			double sin = Math.Sin( Math.PI * angle / 180.0 );

			return new PdfMatrix(cos, sin, -sin, cos, 0, 0);
		}


		public static PdfMatrix ScaledMatrix(double sx, double sy)
		{
			return new PdfMatrix(sx, 0, 0, sy, 0, 0);
		}
		#endregion // Static methods

		#region Internal methods

		[EditorBrowsable(EditorBrowsableState.Never)]
		public double[] TransformRectangle(double x1, double y1, double x2, double y2)
		{
			double[] result = new double[] { x1, y1, x2, y2 };
			if (x1 > x2)
			{
				return result;
			}

			PdfPoint p1 = this.TransformPoint(x1, y1);
			PdfPoint p2 = this.TransformPoint(x1, y2);
			PdfPoint p3 = this.TransformPoint(x2, y2);
			PdfPoint p4 = this.TransformPoint(x2, y1);

			result[0] = Math.Min(Math.Min(p1.X, p2.X), Math.Min(p3.X, p4.X));
			result[1] = Math.Min(Math.Min(p1.Y, p2.Y), Math.Min(p3.Y, p4.Y));

			result[2] = Math.Max(Math.Max(p1.X, p2.X), Math.Max(p3.X, p4.X));
			result[3] = Math.Max(Math.Max(p1.Y, p2.Y), Math.Max(p3.Y, p4.Y));

			return result;
		}


		internal double GetXYAngle()
		{
			// Gives the angle, in radians, of the image of the x axis. Math.Atan2 returns a value
			// in the range -pi to pi.
			double result = Math.Atan2(m12, m11);
			return result;
		}


		/// <summary>
		/// Passes the vector (1, 1) both through a pure rotation of the same angle and through this
		/// matrix, ignoring translation, then divides the results component by component. Example:
		/// Scale(2, 3) gives 2/1 and 3/1, so the result is (2, 3). A component whose rotated value
		/// is 0 yields 1. A zero result component takes the other component's value.
		/// </summary>
		internal PdfPoint ExtractRotationAndScale()
		{
			PdfPoint[] points1 = new PdfPoint[] { new PdfPoint(1, 1) };
			PdfPoint[] points2 = new PdfPoint[] { new PdfPoint(1, 1) };

			double angle = GetXYAngle() * 180.0 / Math.PI;
			PdfMatrix iM = new PdfMatrix();
			// The cast to float drops precision from the angle before the rotation is built.
			iM.Rotate((float)angle);
			iM.TransformVectors(points1);

			TransformVectors(points2);
			PdfPoint result = new PdfPoint(1, 1);

			result.X = points1[0].X != 0 ? Math.Abs( points2[0].X / points1[0].X ) : 1;
			result.Y = points1[0].Y != 0 ? Math.Abs( points2[0].Y / points1[0].Y ) : 1;

			if (result.Y == 0)
			{
				result.Y = result.X;
			}
			if (result.X == 0)
			{
				result.X = result.Y;
			}

			return result;
		}


		/// <summary>
		/// Gives the same lengths as XScale and YScale, but snaps values within 1e-7 of 1 to
		/// exactly 1.
		/// </summary>
		internal PdfPoint GetScale()
		{
			PdfPoint[] angles = new PdfPoint[] { new PdfPoint(1, 0) };
			this.TransformVectors(angles);
			double angle = Math.Sqrt(angles[0].X * angles[0].X + angles[0].Y * angles[0].Y);
			if (Math.Abs(1 - angle) < 0.0000001)
			{
				angle = 1;
			}

			angles = new PdfPoint[] { new PdfPoint(0, 1) };
			this.TransformVectors(angles);
			double angleVert = Math.Sqrt(angles[0].X * angles[0].X + angles[0].Y * angles[0].Y);
			if (Math.Abs(1 - angleVert) < 0.0000001)
			{
				angleVert = 1;
			}

			PdfPoint result = new PdfPoint(angle, angleVert);
			return result;
		}


		/// <summary>
		/// Overwrites the given point's coordinates. TransformPoint and TransformPoints rely on
		/// this in-place change.
		/// </summary>
		internal void FormatClient(PdfPoint point)
		{
			double nx = m11 * point.X + m21 * point.Y + tx;
			double ny = m12 * point.X + m22 * point.Y + ty;

			point.X = nx;
			point.Y = ny;
		}
		#endregion // Internal methods
	}
}
