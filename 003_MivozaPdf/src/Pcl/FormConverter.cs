/*
 * Writes PDF content-stream operators as text into a caller's Stream, through
 * ControlSerializer.AddToolbar for literal text and ControlSerializer.DetachAspect for number
 * lists, and does the geometry those operators need. Shape methods build the corner, edge and
 * control points of a figure from its lower corner (x, y), turn each point about that corner with
 * DeleteDrive, and then emit m, l, c, y and h through the single-operator helpers. Arc code cuts a
 * sweep into pieces of at most 90 degrees, each drawn as one cubic Bézier. GenerateBitmap clips a
 * polygon to an axis-aligned box in four passes, one per edge. Every member is static and keeps no
 * state, so callers must balance pairs themselves: q/Q, BT/ET, and BMC or BDC with EMC.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Graphics;

namespace Mivoza.Pdf.Pcl {
	/// <summary>
	/// Has no instance state; the public constructor does nothing, and all work is done by static
	/// members that write straight to the Stream they are given.
	/// </summary>
	internal class FormConverter {
		public FormConverter() {
		}

		#region Geometry helpers

		// Rotates point (x2, y2) around (c1, yl) by angle degrees
		internal static void DeleteDrive(double c1, double yl, double x2, double y2, double angle, out double xx2, out double yy2) {
			xx2 = x2;
			yy2 = y2;
			// r is the distance to the pivot and teta the current angle in degrees. Atan2 takes yl
			// - y2 rather than y2 - yl, so angles are measured in y-down coordinates. Example:
			// pivot (0,0), point (1,0), angle 90 gives r = 1 and teta 0 -> 90, so the result is
			// (cos 90, -sin 90) ≈ (0, -1).
			double r = Math.Sqrt((x2 - c1) * (x2 - c1) + (y2 - yl) * (y2 - yl));
			double teta = Math.Atan2(yl - y2, x2 - c1)*180.0/Math.PI;

			teta = teta + angle;
			xx2 = c1 + r * Math.Cos(teta * Math.PI / 180.0);
			yy2 = yl - r * Math.Sin(teta * Math.PI / 180.0);  // '- sin' because of mirror of y
		}

		internal static double AddToolbar(double[] ctm) {

			// Only wraps the six CTM entries in a PdfMatrix; the returned value is whatever
			// PdfMatrix.ListAspect computes from them.
			PdfMatrix m = new PdfMatrix(ctm);

			return m.ListAspect();


		}

		// Returns modifier according to rotation
		internal static double[] DisconnectServer(double[] rect, int rotation) {

			// rect is read as [x0, y0, x1, y1]. Any rotation other than 0, 90, 180 or 270
			// (including -90) leaves ctm null, and null is returned.
			double[] ctm = null;

			switch (rotation) {
				case 0:
					ctm = new double[6] { 1, 0, 0, 1, -rect[0], -rect[1] };
					break;
				case 90:
					// Worked check: this maps (x, y) to (rect[3] - y, x - rect[0]), so the corner
					// (rect[0], rect[3]) lands on the origin. For rotation 0 the corner (rect[0],
					// rect[1]) lands there instead.
					ctm = new double[6] { 0, 1, -1, 0, rect[3], -rect[0] };
					break;
				case 180:
					ctm = new double[6] { -1, 0, 0, -1, rect[2], rect[3] };
					break;
				case 270:
					ctm = new double[6] { 0, -1, 1, 0, -rect[1], rect[2] };
					break;
			}
			return ctm;
		}

		#endregion

		#region Test rectangular figure

		internal static bool CheckView(PdfStandardRectangle rc, PdfPoint[] pts) {

			// True only if every point is inside rc. The loop does not stop at the first miss, and
			// an empty array returns true.
			bool fl = true;
			for (int i = 0; i < pts.Length; i++) {
				fl = fl && rc.IsPointInRectangle(pts[i]);
			}
			return fl;
		}

		internal static bool DetachAspect(PdfStandardRectangle rc, PdfPoint[] pts) {

			// Treated as overlapping when rc.ConvertRectangleToPoly gives back at least one point
			// for the figure.
			PdfPoint[] pps = rc.ConvertRectangleToPoly(pts);
			return (pps.Length > 0);
		}


		/// <summary>
		/// rc[0] is the low corner and rc[1] the high one. Each pass keeps the vertices on the
		/// inner side of one edge (y &lt;= top, x &lt;= right, y &gt;= bottom, x &gt;= left) and
		/// adds crossing points, so the pass order does not change the clipped area. The result can
		/// be empty when nothing lies inside.
		/// </summary>
		internal static PdfPoint[] GenerateBitmap(PdfPoint[] rc, PdfPoint[] pts) {

			List<PdfPoint> pp1 = AllocateDrive(rc[1].Y, new List<PdfPoint>(pts));

			pp1 = CopyMenuItem(rc[1].X, pp1);
			pp1 = ListAspect(rc[0].Y, pp1);

			pp1 = QuoteIcon(rc[0].X, pp1);

			return pp1.ToArray();

		}

		/// <summary>
		/// Walks each edge pp0 -&gt; pp1, and the last vertex wraps to the first. A vertex exactly
		/// on the line is kept but counts as no crossing, because both crossing tests are strict.
		/// </summary>
		private static List<PdfPoint> AllocateDrive(double y, List<PdfPoint> pt) {

			List<PdfPoint> result = new List<PdfPoint>();

			for (int index = 0; index < pt.Count; index++) {

				PdfPoint pp0 = pt[index];
				PdfPoint pp1 = index == pt.Count - 1 ? pt[0] : pt[index + 1];

				if (pp0.Y <= y)
					result.Add(pp0);

				if ((pp0.Y < y && pp1.Y > y) || (pp0.Y > y && pp1.Y < y)) {     // points cross line

					// A vertical edge gets its crossing directly. This avoids a zero denominator
					// in NavigateQueue. A strict crossing also means pp0.Y != pp1.Y, so the slope
					// that FormatClient divides by is never zero.
					if (pp0.X == pp1.X) {
						result.Add(new PdfPoint(pp0.X, y));                  // vertical point

					} else {

						// Example: edge (0,0) -> (4,4) with y = 2 gives a = 1 and b = 0, so the
						// crossing is ((2 - 0) / 1, 2) = (2, 2).
						PdfPoint ppcrs = FormatClient(y, pp0, pp1);
						result.Add(ppcrs);
					}
				}

			}

			return result;
		}

		/// <summary>
		/// Mirror of AllocateDrive for a vertical line: keeps vertices with X &lt;= x and inserts
		/// the point where an edge strictly crosses x.
		/// </summary>
		private static List<PdfPoint> CopyMenuItem(double x, List<PdfPoint> pt) {

			List<PdfPoint> result = new List<PdfPoint>();

			for (int i = 0; i < pt.Count; i++) {
				PdfPoint pp0 = pt[i];
				PdfPoint pp1 = i == pt.Count - 1 ? pt[0] : pt[i + 1];
				if (pp0.X <= x)
					result.Add(pp0);

				if ((pp0.X < x && pp1.X > x) || (pp0.X > x && pp1.X < x)) {

					// A horizontal edge keeps its exact Y. The strict crossing test already
					// guarantees pp0.X != pp1.X, so OpenStream's slope is finite.
					if (pp0.Y == pp1.Y) {
						result.Add(new PdfPoint(x, pp0.Y));
					} else {

						PdfPoint ppcrs = OpenStream(x, pp0, pp1);
					    result.Add(ppcrs);
					}
				}
			}

			return result;

		}

		/// <summary>
		/// Same walk as AllocateDrive, but keeps the side at or above y; used for the bottom edge
		/// of the clip box.
		/// </summary>
		private static List<PdfPoint> ListAspect(double y, List<PdfPoint> pt) {

			List<PdfPoint> result = new List<PdfPoint>();

			for (int i = 0; i < pt.Count; i++) {
				PdfPoint pp0 = pt[i];
				PdfPoint pp1 = i == pt.Count - 1 ? pt[0] : pt[i + 1];
				if (pp0.Y >= y)
					result.Add(pp0);

				if ((pp0.Y > y && pp1.Y < y) || (pp0.Y < y && pp1.Y > y)) {

					if (pp0.X == pp1.X) {
						result.Add(new PdfPoint(pp0.X, y));
					} else {

						PdfPoint ppcrs = FormatClient(y, pp0, pp1);
						result.Add(ppcrs);
					}
				}

			}

			return result;
		}

		/// <summary>
		/// Same walk as CopyMenuItem, but keeps the side at or right of x; used for the left edge
		/// of the clip box, which is the last pass.
		/// </summary>
		private static List<PdfPoint> QuoteIcon(double x, List<PdfPoint> pt) {

			List<PdfPoint> result = new List<PdfPoint>();

			for (int i = 0; i < pt.Count; i++) {
				PdfPoint pp0 = pt[i];
				PdfPoint pp1 = i == pt.Count - 1 ? pt[0] : pt[i + 1];
				if (pp0.X >= x)
					result.Add(pp0);

				if ((pp0.X < x && pp1.X > x) || (pp0.X > x && pp1.X < x)) {

					if (pp0.Y == pp1.Y) {
						result.Add(new PdfPoint(x, pp0.Y));
					} else {

						PdfPoint ppcrs = OpenStream(x, pp0, pp1);
						result.Add(ppcrs);
					}
				}
			}
			return result;

		}

		/// <summary>
		/// Finds the point on the line through p0 and p1 at the given x, using y = a·x + b.
		/// </summary>
		private static PdfPoint OpenStream(double x, PdfPoint p0, PdfPoint p1) {

			double a, b;

			NavigateQueue(p0, p1, out a, out b);

			PdfPoint res = new PdfPoint();
			res.X = x;
			res.Y = a * x + b;

			return res;
		}

		/// <summary>
		/// Solves y = a·x + b for x. Callers ensure a is not zero, because the two points straddle
		/// y strictly.
		/// </summary>
		private static PdfPoint FormatClient(double y, PdfPoint p0, PdfPoint p1) {

			double a, b;

			NavigateQueue(p0, p1, out a, out b);

			PdfPoint res = new PdfPoint();
			res.X = (y - b) / a;
			res.Y = y;

			return res;

		}

		private static void NavigateQueue(PdfPoint p0, PdfPoint p1, out double a, out double b) {

			// Slope and intercept of the line through both points. b is p0.Y - a·p0.X, put over a
			// common denominator. The points must differ in X, or both values divide by zero.
			a = (p1.Y - p0.Y) / (p1.X - p0.X);
			b = (p0.Y * p1.X - p1.Y * p0.X) / (p1.X - p0.X);

		}
		#endregion

		#region Circle quadriatures

		internal static double[] SplitMenu(double x, double y, double a, double b, double teta0, double tetaWidth) {

			double dTeta;
			int len;

			// A sweep of up to 90 degrees (either sign) is one segment. A larger sweep is cut into
			// equal pieces: 200 degrees gives len = ceil(200/90) = 3 and dTeta ≈ 66.67, so coordZ
			// has 24 entries.
			if (Math.Abs(tetaWidth) <= 90) {
				dTeta = tetaWidth;
				len = 1;
			} else {
				len = (int)Math.Ceiling(Math.Abs(tetaWidth) / 90);
				dTeta = tetaWidth / len;
			}
			double[] coordZ = new double[len * 8];

			// x, y, a, b are the bounding box of the ellipse: the centre is (x + a/2, y + b/2) and
			// the radii are a/2 and b/2.
			double aa = a / 2.0;
			double bb = b / 2.0;

			// tetae is half the segment angle in radians, and ll is the usual handle length 4/3·(1
			// - cos)/sin. For a 90-degree segment, tetae = π/4 and ll ≈ 4/3 · 0.2929 / 0.7071 ≈
			// 0.552.
			double tetae = dTeta * Math.PI / 360;
			double ll = Math.Abs(4.0 / 3.0 * (1 - Math.Cos(tetae)) / Math.Sin(tetae));

			for (int i = 0; i < len; i++) {
				double t = x + a / 2;
				double s = y + b / 2;

				double u1 = (teta0 + i * dTeta) * Math.PI / 180;
				double u2 = (teta0 + (i + 1) * dTeta) * Math.PI / 180;

				double cosu1 = Math.Cos(u1);
				double cosu2 = Math.Cos(u2);
				double sinu1 = Math.Sin(u1);
				double sinu2 = Math.Sin(u2);

				// Each segment stores eight values: start point, first control point, second
				// control point, end point. Sine is subtracted, matching the y-down convention of
				// DeleteDrive. ll is made positive by Math.Abs, so the sign of the sweep is
				// applied here instead: the handles follow the tangent forward for a positive
				// dTeta and backward otherwise.
				if (dTeta > 0) {

					// The end point of segment i is the same as the start point of segment i + 1,
					// so the pieces join without gaps.
					coordZ[8 * i + 0] = t + aa * cosu1;
					coordZ[8 * i + 1] = s - bb * sinu1;

					coordZ[8 * i + 2] = t + aa * (cosu1 - ll * sinu1);
					coordZ[8 * i + 3] = s - bb * (sinu1 + ll * cosu1);

					coordZ[8 * i + 4] = t + aa * (cosu2 + ll * sinu2);
					coordZ[8 * i + 5] = s - bb * (sinu2 - ll * cosu2);

					coordZ[8 * i + 6] = t + aa * cosu2;
					coordZ[8 * i + 7] = s - bb * sinu2;

				}

				else {

					coordZ[8 * i + 0] = t + aa * cosu1;
					coordZ[8 * i + 1] = s - bb * sinu1;

					coordZ[8 * i + 2] = t + aa * (cosu1 + ll * sinu1);
					coordZ[8 * i + 3] = s - bb * (sinu1 - ll * cosu1);

					coordZ[8 * i + 4] = t + aa * (cosu2 - ll * sinu2);
					coordZ[8 * i + 5] = s - bb * (sinu2 + ll * cosu2);

					coordZ[8 * i + 6] = t + aa * cosu2;
					coordZ[8 * i + 7] = s - bb * sinu2;

				}



			}
			return coordZ;
		}

		#endregion

		#region Graphics State Operators

		internal static void IncreaseDeployment(Stream sm, double x, double y, double w, double h, int rotation) {

			// Writes a translation and then a rotation or flip. Only 0, 90, 180, 270 and -90 write
			// anything; any other value writes no operators. The number strings written here end
			// in a space, so they stay separate from the numbers written next.
			if (rotation == 0) {

				ControlSerializer.AddToolbar(sm, "1 0 0 1 ");
				// For rotation 0 the origin moves to (x, h), and then y is mirrored, so later
				// coordinates grow downward. The other shape methods rely on that y-down
				// convention.
				ControlSerializer.DetachAspect(sm, new[] { x, h });
				ControlSerializer.AddToolbar(sm, "cm\n");
				ControlSerializer.AddToolbar(sm, "1 0 0 -1 0 0 cm\n");
			}

			if (rotation == 90) {

				ControlSerializer.AddToolbar(sm, "1 0 0 1 ");
				ControlSerializer.DetachAspect(sm, new[] { x, y });
				ControlSerializer.AddToolbar(sm, "cm\n");
				ControlSerializer.AddToolbar(sm, "0 1 -1 0 0 0 cm\n");
				ControlSerializer.AddToolbar(sm, "1 0 0 -1 0 0 cm\n");
			}

			if (rotation == 180) {

				ControlSerializer.AddToolbar(sm, "1 0 0 1 ");
				// For 180 only x is mirrored after the move to (w, y); no extra y flip follows
				// here, unlike the 90 and 270 cases.
				ControlSerializer.DetachAspect(sm, new[] { w, y });
				ControlSerializer.AddToolbar(sm, "cm\n");
				ControlSerializer.AddToolbar(sm, "-1 0 0 1 0 0 cm\n");
			}


			if (rotation == 270 || rotation == -90) {

				ControlSerializer.AddToolbar(sm, "1 0 0 1 ");
				ControlSerializer.DetachAspect(sm, new[] { w, h });
				ControlSerializer.AddToolbar(sm, "cm\n");
				ControlSerializer.AddToolbar(sm, "0 -1 1 0 0 0 cm\n");
				ControlSerializer.AddToolbar(sm, "1 0 0 -1 0 0 cm\n");
			}

		}

		//-------- w Set line width
		internal static void ToggleSelection(Stream sm, double h) {
			ControlSerializer.DetachAspect(sm, new[] { h });
			ControlSerializer.AddToolbar(sm, "w\n");
		}

		//-------- M Set miter limit
		internal static void BatchBuildView(Stream sm, double opacity) {
			ControlSerializer.DetachAspect(sm, new[] { opacity });
			ControlSerializer.AddToolbar(sm, "M\n");
		}

		//-------- J Set line cap style
		internal static void BuildDatabase(Stream sm, int opacity) {
			// The int argument is written as a number and used as the J operand.
			ControlSerializer.DetachAspect(sm, new double[] { opacity });
			ControlSerializer.AddToolbar(sm, "J\n");
		}

		//-------- j Set line join style
		internal static void ResolveReference(Stream sm, int opacity) {
			// The int argument is written as a number and used as the j operand.
			ControlSerializer.DetachAspect(sm, new double[] { opacity });
			ControlSerializer.AddToolbar(sm, "j\n");
		}

		//-------- d Set line dash pattern
		internal static void DeployFile(Stream sm, double[] b, double p) {
			// A null array writes an empty dash array with phase 0, which is a solid line.
			// Otherwise the array entries are written between brackets, followed by the phase p.
			if (b == null) {
				ControlSerializer.AddToolbar(sm, "[] 0 d\n");
				return;
			}
			ControlSerializer.AddToolbar(sm, "[");
			ControlSerializer.DetachAspect(sm, b);
			ControlSerializer.AddToolbar(sm, "] ");
			ControlSerializer.DetachAspect(sm, new[] { p });
			ControlSerializer.AddToolbar(sm, "d\n");
		}

		//-------- cm Modify current transformation matrix (CTM)
		internal static void IncreaseClient(Stream sm, double a, double b, double c, double d, double e, double f) {
			// The six numbers are written in the PDF matrix order a b c d e f and concatenated
			// with the current CTM; the new matrix is not set outright.
			ControlSerializer.DetachAspect(sm, new[] { a, b, c, d, e, f });
			ControlSerializer.AddToolbar(sm, "cm\n");
		}

		//-------- gs Set graphics state parameters
		internal static void ConnectRegistry(Stream sm, string res_type) {
			// The resource name is written exactly as given, followed by the gs operator.
			ControlSerializer.AddToolbar(sm, res_type);
			ControlSerializer.AddToolbar(sm, " gs\n");
		}

		#endregion


		#region Special Graphics State and Clipping Operators
		internal static void CleanEditor(Stream sm) {
			// Saves the graphics state. Every call must be matched by a later RemoveFunction, or
			// cm and clip changes leak into what follows.
			ControlSerializer.AddToolbar(sm, "q\n");
		}

		internal static void RemoveFunction(Stream sm) {
			ControlSerializer.AddToolbar(sm, "Q\n");
		}

		internal static void DisconnectGroup(Stream sm) {
			// Clips with the nonzero winding rule and then ends the path with n without painting
			// it. ExitAssembly below does the same with the even-odd rule.
			ControlSerializer.AddToolbar(sm, "W\nn\n");
		}

		internal static void ExitAssembly(Stream sm) {
			ControlSerializer.AddToolbar(sm, "W*\nn\n");
		}
		#endregion

		#region Color Operators

		internal static void TestSymbol(Stream sm, string arg_string) {
			// Sets the stroke colour space (CS) by the name given; ResolveFunction sets the fill
			// colour space (cs).
			ControlSerializer.AddToolbar(sm, arg_string);
			ControlSerializer.AddToolbar(sm, " CS\n");
		}

		internal static void ResolveFunction(Stream sm, string res_name) {
			ControlSerializer.AddToolbar(sm, res_name);
			ControlSerializer.AddToolbar(sm, " cs\n");
		}

		internal static void ChangeResource(Stream sm, PdfColorSpace cs, double[] args, int NULL1, int NULL2) {
			// The colour operands go through the four-argument DetachAspect overload. The operator
			// text itself comes from cs.BuildDatabase, so the colour space decides which operator
			// is written.
			ControlSerializer.DetachAspect(sm, args, NULL1, NULL2);
			ControlSerializer.AddToolbar(sm, cs.BuildDatabase + "\n");
		}

		internal static void ResolveAssembly(Stream sm, PdfColorSpace cs, string res_nameOrArgsString, double[] args, int NULL1, int NULL2) {

			// Either part may be null: components only, a pattern name only, or both. SCN is
			// written in every case, so at least one should be given for a meaningful operator.
			if (args != null)
				ControlSerializer.DetachAspect(sm, args, NULL1, NULL2);

			if (res_nameOrArgsString != null)
				ControlSerializer.AddToolbar(sm, res_nameOrArgsString + " ");

			ControlSerializer.AddToolbar(sm, "SCN\n");
		}

		internal static void ChangeToolbox(Stream sm, PdfColorSpace cs, double[] args, int NULL1, int NULL2) {
			// Fill counterpart of ChangeResource; here the operator text comes from
			// cs.ResolveReference.
			ControlSerializer.DetachAspect(sm, args, NULL1, NULL2);
			ControlSerializer.AddToolbar(sm, cs.ResolveReference + "\n");
		}

		internal static void RebuildContext(Stream sm, PdfColorSpace cs, string res_nameOrArgsString, double[] args, int NULL1, int NULL2) {
			// Fill counterpart of ResolveAssembly, ending with scn.
			if (args != null)
				ControlSerializer.DetachAspect(sm, args, NULL1, NULL2);

			if (res_nameOrArgsString != null)
				ControlSerializer.AddToolbar(sm, res_nameOrArgsString + " ");

			ControlSerializer.AddToolbar(sm, "scn\n");
		}
		#endregion


		#region Path Painting Operators

		internal static void AllocateDeployment(Stream sm) {
			// Path painting: S strokes, f fills with the nonzero rule, f* fills even-odd, B and B*
			// fill and stroke, and n ends the path without painting.
			ControlSerializer.AddToolbar(sm, "S\n");
		}

		internal static void ReplaceActivity(Stream sm) {
			ControlSerializer.AddToolbar(sm, "f\n");
		}

		internal static void UpdateCondition(Stream sm) {
			ControlSerializer.AddToolbar(sm, "f*\n");
		}

		internal static void SaveQueue(Stream sm) {
			ControlSerializer.AddToolbar(sm, "B\n");
		}

		internal static void DisposeDatabase(Stream sm) {
			ControlSerializer.AddToolbar(sm, "B*\n");
		}

		internal static void PrintVector(Stream sm) {
			ControlSerializer.AddToolbar(sm, "n\n");
		}

		internal static void DeleteNetwork(Stream sm, string res_name) {
			// Paints the shading named by res_name with sh; no path is needed first.
			ControlSerializer.AddToolbar(sm, res_name);
			ControlSerializer.AddToolbar(sm, " sh\n");
		}

		internal static void DeleteMethod(Stream sm) {
			// h closes the current subpath with a straight line back to its start; it does not
			// paint.
			ControlSerializer.AddToolbar(sm, "h\n");
		}
		#endregion

		#region -------- Path constructin

		#region Begin and End path

		internal static void OrderPackage(Stream sm, double x, double y) {
			// m starts a new subpath at (x, y). TestPciture appends a straight line segment with
			// l.
			ControlSerializer.DetachAspect(sm, new[] { x, y });
			ControlSerializer.AddToolbar(sm, "m\n");
		}

		internal static void TestPciture(Stream sm, double x, double y) {
			ControlSerializer.DetachAspect(sm, new[] { x, y });
			ControlSerializer.AddToolbar(sm, "l\n");
		}

		internal static void GenerateMemory(Stream sm, double cx1, double cy1, double cx2, double cy2, double x3, double y3) {
			// c appends a cubic Bézier with two explicit control points, ending at (x3, y3).
			ControlSerializer.DetachAspect(sm, new[] { cx1, cy1, cx2, cy2, x3, y3 });
			ControlSerializer.AddToolbar(sm, "c\n");
		}

		internal static void RegisterMemory(Stream sm, double cx2, double cy2, double x3, double y3) {
			// v uses the current point as the first control point, so only the second control
			// point and the end are written.
			ControlSerializer.DetachAspect(sm, new[] { cx2, cy2, x3, y3 });
			ControlSerializer.AddToolbar(sm, "v\n");
		}

		internal static void EditComponent(Stream sm, double cx1, double cy1, double x3, double y3) {
			// y uses the end point as the second control point. The rounded-corner code uses this
			// to curve from one edge into the next.
			ControlSerializer.DetachAspect(sm, new[] { cx1, cy1, x3, y3 });
			ControlSerializer.AddToolbar(sm, "y\n");
		}

		#endregion

		#region Simple figures

		#region Single segment line
		internal static void DisconnectEmulator(Stream sm, double x0, double y0, double x1, double y1) {
			// Writes only move and line; the caller must still paint the path.
			OrderPackage(sm, x0, y0);
			TestPciture(sm, x1, y1);
		}
		#endregion

		#region Rotated rectangle
		internal static void ReduceDirectory(Stream sm, double x, double y, double w, double h, double teta) {

			double x1, y1, x2, y2, x3, y3;

			// The pivot is (x, y), which stays fixed. Example: w = 10, h = 5, teta = 0 gives (x,
			// y), (x+10, y), (x+10, y+5), (x, y+5), closed by h.
			DeleteDrive(x, y, x + w, y, teta, out x1, out y1);
			DeleteDrive(x, y, x + w, y + h, teta, out x2, out y2);
			DeleteDrive(x, y, x, y + h, teta, out x3, out y3);

			OrderPackage(sm, x, y);
			TestPciture(sm, x1, y1);
			TestPciture(sm, x2, y2);
			TestPciture(sm, x3, y3);
			DeleteMethod(sm);

		}

		#endregion

		#region Rectangle with curved corners

		/// <summary>
		/// Draws a rectangle with corners turned by the y operator, each using the true corner as
		/// its only control point. Horizontal edges stop brushWidth/2 short of each corner, and
		/// vertical edges stop borderWidth/2 short. Example: brushWidth 4 and borderWidth 2 give
		/// insets of 2 and 1. The path ends back at its start point, but no h is written.
		/// </summary>
		internal static void AllocateNetwork(Stream sm, double x, double y, double w, double h, double brushWidth, double borderWidth, double teta) {


			// corners

			double xe1 = x;
			double ye1 = y;

			double xe2 = x + w;
			double ye2 = y;

			double xe3 = x + w;
			double ye3 = y + h;

			double xe4 = x;
			double ye4 = y + h;


			// points where each corner curve starts (s) and finishes (f)

			double xf1 = xe1 + brushWidth / 2;
			// The first corner (xe1, ye1) is the pivot itself, so it is not rotated.
			double yf1 = ye1;

			double xs2 = xe2 - brushWidth / 2;
			double ys2 = ye2;

			double xf2 = xe2;
			double yf2 = ye2 + borderWidth / 2;

			double xs3 = xe3;
			double ys3 = ye3 - borderWidth / 2;

			double xf3 = xe3 - brushWidth / 2;
			double yf3 = ye3;

			double xs4 = xe4 + brushWidth / 2;
			double ys4 = ye4;

			double xf4 = xe4;
			double yf4 = ye4 - borderWidth / 2;

			double xs1 = xe1;
			double ys1 = ye1 + borderWidth / 2;

			DeleteDrive(x, y, xe2, ye2, teta, out xe2, out ye2);
			DeleteDrive(x, y, xe3, ye3, teta, out xe3, out ye3);
			DeleteDrive(x, y, xe4, ye4, teta, out xe4, out ye4);

			DeleteDrive(x, y, xf1, yf1, teta, out xf1, out yf1);
			DeleteDrive(x, y, xs2, ys2, teta, out xs2, out ys2);
			DeleteDrive(x, y, xf2, yf2, teta, out xf2, out yf2);
			DeleteDrive(x, y, xs3, ys3, teta, out xs3, out ys3);
			DeleteDrive(x, y, xf3, yf3, teta, out xf3, out yf3);
			DeleteDrive(x, y, xs4, ys4, teta, out xs4, out ys4);
			DeleteDrive(x, y, xf4, yf4, teta, out xf4, out yf4);
			DeleteDrive(x, y, xs1, ys1, teta, out xs1, out ys1);

			OrderPackage(sm, xf1, yf1);
			TestPciture(sm, xs2, ys2);

			EditComponent(sm, xe2, ye2, xf2, yf2);
			TestPciture(sm, xs3, ys3);

			EditComponent(sm, xe3, ye3, xf3, yf3);
			TestPciture(sm, xs4, ys4);

			EditComponent(sm, xe4, ye4, xf4, yf4);
			TestPciture(sm, xs1, ys1);

			EditComponent(sm, xe1, ye1, xf1, yf1);

		}
		#endregion

		#region Rounded rectangle 

		internal static void ProcessActivator(Stream sm, double x, double y, double w, double h, double rd_left, double rd_right, double teta) {

			// m = 0.55 is close to the circle handle ratio 0.552. Each corner is a c curve whose
			// handles sit m·radius from the points where the curve meets the edges.
			double m = 0.55;

			// rx is the horizontal radius and ry the vertical one, taken as half of rd_left and
			// half of rd_right.
			double rx = rd_left / 2;
			double ry = rd_right / 2;

			double x1 = x + rx;
			double y1 = y;

			double x2 = x + w - rx;
			double y2 = y;

			double x3 = x2 + m * rx;
			double y3 = y;

			double x4 = x + w;
			double y4 = y + ry - m * ry;

			double x5 = x + w;
			double y5 = y + ry;

			double x6 = x + w;
			double y6 = y + h - ry;

			double x7 = x + w;
			double y7 = y6 + m * ry;

			double x8 = x + w - rx + m * rx;
			double y8 = y + h;

			double x9 = x + w - rx;
			double y9 = y + h;

			double x10 = x + rx;
			double y10 = y + h;

			double x11 = x10 - m * rx;
			double y11 = y + h;

			double x12 = x;
			double y12 = y + h - ry + m * ry;

			double x13 = x;
			double y13 = y + h - ry;

			double x14 = x;
			double y14 = y + ry;

			double x15 = x;
			double y15 = y + ry - m * ry;

			double x16 = x + rx - m * rx;
			double y16 = y;

			// back to point 1
			double x17 = x1;
			// Point 17 repeats point 1, so the last corner curve ends where the path began; no h
			// is written.
			double y17 = y1;

			// All seventeen points, including the first, are turned about the lower corner (x, y),
			// not about the centre of the rectangle.
			DeleteDrive(x, y, x1, y1, teta, out x1, out y1);
			DeleteDrive(x, y, x2, y2, teta, out x2, out y2);
			DeleteDrive(x, y, x3, y3, teta, out x3, out y3);

			DeleteDrive(x, y, x4, y4, teta, out x4, out y4);
			DeleteDrive(x, y, x5, y5, teta, out x5, out y5);
			DeleteDrive(x, y, x6, y6, teta, out x6, out y6);
			DeleteDrive(x, y, x7, y7, teta, out x7, out y7);

			DeleteDrive(x, y, x8, y8, teta, out x8, out y8);
			DeleteDrive(x, y, x9, y9, teta, out x9, out y9);

			DeleteDrive(x, y, x10, y10, teta, out x10, out y10);
			DeleteDrive(x, y, x11, y11, teta, out x11, out y11);
			DeleteDrive(x, y, x12, y12, teta, out x12, out y12);

			DeleteDrive(x, y, x13, y13, teta, out x13, out y13);
			DeleteDrive(x, y, x14, y14, teta, out x14, out y14);
			DeleteDrive(x, y, x15, y15, teta, out x15, out y15);

			DeleteDrive(x, y, x16, y16, teta, out x16, out y16);
			DeleteDrive(x, y, x17, y17, teta, out x17, out y17);


			OrderPackage(sm, x1, y1);
			TestPciture(sm, x2, y2);

			GenerateMemory(sm, x3, y3, x4, y4, x5, y5);
			TestPciture(sm, x6, y6);

			GenerateMemory(sm, x7, y7, x8, y8, x9, y9);
			TestPciture(sm, x10, y10);

			GenerateMemory(sm, x11, y11, x12, y12, x13, y13);
			TestPciture(sm, x14, y14);

			GenerateMemory(sm, x15, y15, x16, y16, x17, y17);

		}
		#endregion

		#region Path consistent of Lines

		internal static void OrderDisk(Stream sm, double[] pts) {
			// points must be in pairs x->y

			OrderPackage(sm, pts[0], pts[1]);
			// pts holds x, y pairs and needs an even length of at least 2. An odd length makes
			// pts[i + 1] go past the end and throw. The subpath is then closed with h.
			for (int i = 2; i < pts.Length; i = i + 2) {
				TestPciture(sm, pts[i], pts[i + 1]);
			}

			DeleteMethod(sm);

		}

		internal static void ReduceNode(Stream sm, double[][] pts) {

			// Each inner array becomes its own closed subpath within the same path; nothing is
			// painted.
			for (int i = 0; i < pts.Length; i++) {
				OrderDisk(sm, pts[i]);
			}

		}

		#endregion

		#region Ellipse

		internal static void ConnectAspect(Stream sm, double x, double y, double w, double h, double teta) {
			// PDF ellipce with kappa = 4 * (sqrt2 - 1) / 3

			double m = 0.55;

			double x0, y0, x1, y1, x2, y2;
			double x3, y3, x4, y4, x5, y5, x6, y6, x7, y7;
			double x8, y8, x9, y9, x10, y10, x11, y11, x12, y12;

			double a = w / 2;
			double b = h / 2;

			// The ellipse starts at the midpoint of the right side (x + w, y + b) and goes round
			// in four quarter curves. Point 12 equals point 0, so the curve is closed without h.
			x0 = x + w; y0 = y + b;
			x1 = x + w; y1 = y + b + m * b;
			x2 = x + a + m * a; y2 = y + h;
			x3 = x + a; y3 = y + h;
			x4 = x + a - m * a; y4 = y + h;
			x5 = x; y5 = y + b + m * b;
			x6 = x; y6 = y + b;
			x7 = x; y7 = y + b - m * b;
			x8 = x + a - m * a; y8 = y;
			x9 = x + a; y9 = y;
			x10 = x + a + m * a; y10 = y;
			x11 = x + w; y11 = y + b - m * b;
			x12 = x + w; y12 = y + b;

			// Points are turned about the box corner (x, y), not about the ellipse centre, so a
			// rotated ellipse swings around that corner.
			DeleteDrive(x, y, x0, y0, teta, out x0, out y0);
			DeleteDrive(x, y, x1, y1, teta, out x1, out y1);
			DeleteDrive(x, y, x2, y2, teta, out x2, out y2);
			DeleteDrive(x, y, x3, y3, teta, out x3, out y3);
			DeleteDrive(x, y, x4, y4, teta, out x4, out y4);
			DeleteDrive(x, y, x5, y5, teta, out x5, out y5);
			DeleteDrive(x, y, x6, y6, teta, out x6, out y6);
			DeleteDrive(x, y, x7, y7, teta, out x7, out y7);
			DeleteDrive(x, y, x8, y8, teta, out x8, out y8);
			DeleteDrive(x, y, x9, y9, teta, out x9, out y9);
			DeleteDrive(x, y, x10, y10, teta, out x10, out y10);
			DeleteDrive(x, y, x11, y11, teta, out x11, out y11);
			DeleteDrive(x, y, x12, y12, teta, out x12, out y12);

			OrderPackage(sm, x0, y0);
			GenerateMemory(sm, x1, y1, x2, y2, x3, y3);
			GenerateMemory(sm, x4, y4, x5, y5, x6, y6);
			GenerateMemory(sm, x7, y7, x8, y8, x9, y9);
			GenerateMemory(sm, x10, y10, x11, y11, x12, y12);

			return;
		}

		#endregion

		#region Arc - Sector - ArcWiredBand 

		internal static void DisposeBuilder(Stream sm, double x, double y, double w, double h, double teta0, double tetaWidth, double teta, int sectorType) {

			double dTeta, len;

			// Same segment split and handle length ll as SplitMenu, but the points are emitted
			// directly instead of being returned.
			if (Math.Abs(tetaWidth) <= 90) {
				dTeta = tetaWidth;
				len = 1;
			} else {
				len = Math.Ceiling(Math.Abs(tetaWidth) / 90);
				dTeta = tetaWidth / len;
			}

			double aa = w / 2.0;
			double bb = h / 2.0;
			double tetae = dTeta * Math.PI / 360;
			double ll = Math.Abs(4.0 / 3.0 * (1 - Math.Cos(tetae)) / Math.Sin(tetae));

			bool fl = true;

			for (int i = 0; i < len; i++) {

				double t = x + w / 2;
				double s = y + h / 2;

				double u1 = (teta0 + i * dTeta) * Math.PI / 180;
				double u2 = (teta0 + (i + 1) * dTeta) * Math.PI / 180;

				double cosu1 = Math.Cos(u1);
				double cosu2 = Math.Cos(u2);
				double sinu1 = Math.Sin(u1);
				double sinu2 = Math.Sin(u2);

				double[] coordZ = null;

				if (dTeta > 0)
					coordZ = new[]{t + aa * cosu1,         s - bb * sinu1,
                                t + aa * (cosu1 - ll * sinu1),     s - bb * (sinu1 + ll * cosu1),
                                t + aa * (cosu2 + ll * sinu2),     s - bb * (sinu2 - ll * cosu2),
                                t + aa * cosu2,         s - bb * sinu2};
				else
					coordZ = new[]{t + aa * cosu1,         s - bb * sinu1,
                                t + aa * (cosu1 + ll * sinu1),     s - bb * (sinu1 - ll * cosu1),
                                t + aa * (cosu2 - ll * sinu2),     s - bb * (sinu2 + ll * cosu2),
                                t + aa * cosu2,         s - bb * sinu2};

				// x0, y0 is the ellipse centre. It is rotated with the rest, because a sector
				// starts there.
				double x0 = x + w / 2;
				double y0 = y + h / 2;

				double x1 = coordZ[0];
				double y1 = coordZ[1];

				double x2 = coordZ[2];
				double y2 = coordZ[3];

				double x3 = coordZ[4];
				double y3 = coordZ[5];

				double x4 = coordZ[6];
				double y4 = coordZ[7];

				DeleteDrive(x, y, x0, y0, teta, out x0, out y0);
				DeleteDrive(x, y, x1, y1, teta, out x1, out y1);
				DeleteDrive(x, y, x2, y2, teta, out x2, out y2);
				DeleteDrive(x, y, x3, y3, teta, out x3, out y3);
				DeleteDrive(x, y, x4, y4, teta, out x4, out y4);

				// The start operators are written only for the first segment. Later segments
				// continue from the previous end point, which equals their own start. sectorType 0
				// leaves the arc open, 1 starts at the centre and draws a line out to the arc, and
				// 2 starts on the arc. Any other value writes no m at all.
				if (fl) {
					switch (sectorType) {// 0 - Arc; 1 - Sector; 2 - WiredBand
						case 0:
							OrderPackage(sm, x1, y1);
							break;
						case 1:
							OrderPackage(sm, x0, y0);
							TestPciture(sm, x1, y1);
							break;
						case 2:
							OrderPackage(sm, x1, y1);
							break;
					}
					fl = false;
				}
				GenerateMemory(sm, x2, y2, x3, y3, x4, y4);
			}
			// For a sector, h closes back to the centre. For type 2 it closes with a straight
			// chord between the arc ends.
			if (sectorType == 1 || sectorType == 2)
				DeleteMethod(sm);
		}

		#endregion

		#region Single curve
		internal static void RebuildToolbar(Stream sm, double x, double y, double cx1, double cy1, double cx2, double cy2, double x3, double y3) {

			// Starts a new subpath and adds one c curve; nothing is closed or painted.
			OrderPackage(sm, x, y);
			GenerateMemory(sm, cx1, cy1, cx2, cy2, x3, y3);
		}
		#endregion

		#region Path consistent of Curves

		internal static void UpdateSymbol(Stream sm, double[] pts) {
			// first pair is the start point, then groups of cx1-cy1-cx2-cy2-x-y for each section

			OrderPackage(sm, pts[0], pts[1]);
			// pts must have length 2 + 6·k. Each group of six is one c curve: two control points
			// and an end point. The subpath is closed with h.
			for (int i = 2; i < pts.Length; i = i + 6) {
				GenerateMemory(sm, pts[i], pts[i + 1], pts[i + 2], pts[i + 3], pts[i + 4], pts[i + 5]);
			}

			DeleteMethod(sm);

		}

		#endregion

		#region Image as path

		internal static void ShowActivator(Stream sm, string drawID, double x, double y, double w, double h, double angle, double imageWidth, double imageHeight, int htype, int vtype) {

			// The angle is negated, so the cm written below rotates with cos in a and d and sin in
			// b, with -sin in c.
			angle = -angle;

			double axx = Math.Sin(Math.PI * angle / 180.0);
			double bxx = Math.Cos(Math.PI * angle / 180.0);


			// The default origin is the point h away from (x, y) along the rotated vertical. When
			// htype or vtype is -1, that factor mirrors the image in the scale cm below, so the
			// origin moves to another corner of the box: (x, y) for htype only, the rotated (x +
			// w, y) for both, and the rotated (x + w, y + h) for vtype only.
			double xx0 = x - h * axx;
			double yy0 = y + h * bxx;

			if (htype == -1 && vtype == -1)
				DeleteDrive(x, y, x + w, y, -angle, out xx0, out yy0);
			else if (htype == -1) {
				xx0 = x;
				yy0 = y;
			} else if (vtype == -1)
				DeleteDrive(x, y, x + w, y + h, -angle, out xx0, out yy0);

			// The q/Q pair keeps both cm operators local to this image, so later drawing is
			// unaffected.
			ControlSerializer.AddToolbar(sm, "q\n");
			ControlSerializer.DetachAspect(sm, new[] { bxx, axx, -axx, bxx, xx0, yy0 });
			ControlSerializer.AddToolbar(sm, "cm\n");
			// Scales the unit image square to imageWidth by imageHeight. vtype and htype act as
			// sign factors on the width and height, and the y scale is also negated.
			ControlSerializer.DetachAspect(sm, new double[] { imageWidth * vtype, 0, 0, -imageHeight * htype, 0, 0 });
			ControlSerializer.AddToolbar(sm, "cm\n");
			ControlSerializer.AddToolbar(sm, drawID + " Do\n");
			ControlSerializer.AddToolbar(sm, "Q\n");

		}
		#endregion

		#endregion

		#endregion


		#region Text Showing Operators

		internal static void ToggleForm(Stream sm, byte[] glyphValues, string fontID, double fontSize, int rotation, double xPosition, double yPosition, double fontKerning) {
			// Order matters: BT and Tm, then Tr, then Tf, then TJ, then ET. Tf and TJ are only
			// valid inside the BT/ET object.
			ClonePciture(sm, rotation, xPosition, yPosition, fontKerning);
			DisableClient(sm, fontID, fontSize);
			SplitConnection(sm, glyphValues);
			LoadConfig(sm);
		}

		internal static void ClonePciture(Stream sm, int rotation, double xPosition, double yPosition, double fontKerning) {
			// fontKerning is used as an angle in degrees. With 0, a = 0 and b = 1, giving the text
			// matrix [1 0 0 -1 x y]. The -b entry flips glyphs upright again in the y-down space.
			// The rotation int is written as the Tr operand.
			fontKerning = -fontKerning;
			double a = Math.Sin(Math.PI * fontKerning / 180.0);
			double b = Math.Cos(Math.PI * fontKerning / 180.0);

			ControlSerializer.AddToolbar(sm, "BT\n");
			ControlSerializer.DetachAspect(sm, new[] { b, a, a, -b, xPosition, yPosition });
			ControlSerializer.AddToolbar(sm, "Tm\n");
			ControlSerializer.AddToolbar(sm, rotation + " Tr\n");
		}

		//Tr
		internal static void DeleteEmulator(Stream sm, int rotation) {
			// The operand goes through the long-array overload of ControlSerializer, so it is
			// written as an integer before Tr.
			ControlSerializer.GenerateBitmap(sm, new long[] { rotation });
			ControlSerializer.AddToolbar(sm, "Tr\n");
		}

		internal static void SplitConnection(Stream sm, byte[] glyphValues) {
			// glyphValues are copied raw between the opening byte and the closing "] TJ". They
			// must already be valid array contents (strings and numbers) for TJ.
			sm.WriteByte((byte)91);
			sm.Write(glyphValues, 0, glyphValues.Length);
			ControlSerializer.AddToolbar(sm, "] TJ\n");
		}

		internal static void UpdateComponent(Stream sm, double offset) {
			// Sets word spacing (Tw) to the given value.
			ControlSerializer.DetachAspect(sm, new[] { offset });
			ControlSerializer.AddToolbar(sm, "Tw\n");
		}

		internal static void NavigateOptions(Stream sm, double xPosition, double yPosition) {
			// Td moves to the start of the next line by the given offsets from the start of the
			// current line.
			ControlSerializer.DetachAspect(sm, new[] { xPosition, yPosition });
			ControlSerializer.AddToolbar(sm, "Td\n");
		}

		internal static void DisableClient(Stream sm, string fontID, double fontSize) {
			// fontID is written exactly as given and must be the font resource name; fontSize
			// follows it as the Tf operand.
			ControlSerializer.AddToolbar(sm, fontID + " ");
			ControlSerializer.DetachAspect(sm, new[] { fontSize });
			ControlSerializer.AddToolbar(sm, "Tf\n");
		}

		internal static void LoadConfig(Stream sm) {
			ControlSerializer.AddToolbar(sm, "ET\n");
		}


		internal static void AllocateServer(Stream sm, double handleText) {
			// Sets character spacing (Tc) to the given value. ResolveAction below sets horizontal
			// scaling (Tz).
			ControlSerializer.DetachAspect(sm, new[] { handleText });
			ControlSerializer.AddToolbar(sm, "Tc\n");
		}

		internal static void ResolveAction(Stream sm, double width) {
			ControlSerializer.DetachAspect(sm, new[] { width });
			ControlSerializer.AddToolbar(sm, "Tz\n");
		}

		#endregion

		#region Marking

		internal static void SortOutline(Stream sm, string tagOrTag_id) {
			// The tag is passed through AspectContext.DetachAspect, along with a flag saying
			// whether the text already starts with a slash. A null tagOrTag_id throws on
			// StartsWith. Each BMC needs a matching EnableNode.
			string tag = AspectContext.DetachAspect(tagOrTag_id, tagOrTag_id.StartsWith("/"));
			ControlSerializer.AddToolbar(sm, tag + " BMC\n");
		}

		internal static void SortOutline(Stream sm, string tagOrTag_id, PdfCosDictionary propertyList) {
			string tag = AspectContext.DetachAspect(tagOrTag_id, tagOrTag_id.StartsWith("/"));
			ControlSerializer.AddToolbar(sm, tag + " ");

			// The property dictionary is written through a DockingPaneHelper wrapped around the
			// same stream. Its text therefore lands between the tag and BDC.
			DockingPaneHelper innerwriter = new DockingPaneHelper(0, sm, new PathInvoker(), false);
			propertyList.ChangeToolbox(innerwriter, 0);
			ControlSerializer.AddToolbar(sm, " BDC\n");

		}

		// Layer was added to drawing so that all figures attached to it begin with /OC /Lyr1 BDC
		internal static void OpenBookmark(Stream sm, string name) {
			// name is written exactly as given, so it must carry its own leading slash. The
			// section must later be closed with EnableNode.
			ControlSerializer.AddToolbar(sm, "/OC " + name + " BDC\n");
		}

		internal static void EnableNode(Stream sm) {
			// EMC closes the most recent open BMC or BDC section, including those opened by
			// OpenBookmark.
			ControlSerializer.AddToolbar(sm, "EMC\n");
		}

		#endregion

	}
}
