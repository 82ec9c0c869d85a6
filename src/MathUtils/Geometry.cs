using System;
using System.Collections.Generic;
using UnityEngine;

namespace MathUtils
{
	public static class Geometry
	{
		/// <summary>
		/// Loops by whole turns, e.g. -370 becomes -10 then 350, so the result is in [0, 360).
		/// </summary>
		public static float NormaliseAngleDegrees(float angle)
		{
			while (angle < 0) {
				angle += 360;
			}
			while (angle >= 360) {
				angle -= 360;
			}
			return angle;
		}

		public static float NormaliseAngleRadians(float angle)
		{
			float rotationValue = 2 * Mathf.PI;
			while (angle < 0) {
				angle += rotationValue;
			}
			while (angle >= rotationValue) {
				angle -= rotationValue;
			}
			return angle;
		}

		/*
	 * Planes are a good base math type to work with. They subdivide space and
	 * they don't pivot around a point.
	 */
		public static bool IntersectRayWithPlane(out Vector3 hitPoint, Ray ray, Vector3 planePoint, Vector3 planeNormal = default(Vector3))
		{
			// A zero normal means none was given, so the plane defaults to horizontal.
			if (planeNormal == default(Vector3)) {
				planeNormal = Vector3.up;
			}
			float denom = Vector3.Dot(ray.direction, planeNormal);
			// A ray parallel to the plane never meets it.
			if (Mathf.Abs(denom) < float.Epsilon) {
				hitPoint = Vector3.zero;
				return false;
			}
			// A negative t puts the hit behind the ray origin and still returns true.
			float t = Vector3.Dot(planePoint - ray.origin, planeNormal) / denom;
			hitPoint = ray.GetPoint(t);
			return true;
		}
	}
	/*
	 * A convex hull is when you enclose a set of points in a bounding area such that
	 * no straight line extending past the enclosed area contains points inside of the 
	 * enclosed box.
	 */
	public class Hull
	{
		public enum PointPosition
		{
			Left,
			Right,
			Colinear
		}

		const float ColinearThreshold = 0.001f;

		public static void MakeConvexHull(Mesh mesh, Vector3[] vertices)
		{
			if (vertices.Length < 3) {
				DebugExtras.LogWarning("Can't find hull of less than 3 points");
				return;
			}
			//find the min point which we always start counter clock-wise at
			Vector3 min = vertices[0];
			int minIndex = 0;
			for (int i = 1; i < vertices.Length; i++) {
				if (vertices[i].y < min.y) {
					min = vertices[i];
					minIndex = i;
				}
			}

			//find the second counter clock-wise most point. This is our base line for the hull
			int counterClockIndex = minIndex == 0 ? 1 : 0;
			Vector3 counterClock = vertices[counterClockIndex];
			for (int vertexIndex = 1; vertexIndex < vertices.Length; vertexIndex++) {
				if (vertexIndex == minIndex || vertexIndex == counterClockIndex) {
					continue;
				}
				// The Vector3 arguments convert to Vector2 here, so z is ignored.
				if (GetPointPosition(min, counterClock, vertices[vertexIndex]) == PointPosition.Left) {
					counterClockIndex = vertexIndex;
					counterClock = vertices[vertexIndex];
				}
			}

			List<int> triangles = new List<int>();
			Queue<Line> untriangleLines = new Queue<Line>();
			// Line equality is field-wise, so each edge is directed: (a,b) differs from (b,a).
			HashSet<Line> triangulated = new HashSet<Line>();
			untriangleLines.Enqueue(new Line(minIndex, counterClockIndex));
			while (untriangleLines.Count > 0) {
				Line line = untriangleLines.Dequeue();
				if (triangulated.Contains(line)) {
					continue;
				}
				int thirdPoint = FindGiftWrapTriangle(line.a, line.b, vertices);
				triangles.Add(line.a);
				triangles.Add(line.b);
				triangles.Add(thirdPoint);
				// Marks the new triangle's three edges, in its own winding, as done.
				triangulated.Add(line);
				triangulated.Add(new Line(line.b, thirdPoint));
				triangulated.Add(new Line(thirdPoint, line.a));
				Line aToPoint = new Line(line.a, thirdPoint);
				// Reversed edges are queued so the next triangle is built on the other side; the
				// loop ends once every queued edge is already marked.
				untriangleLines.Enqueue(aToPoint);
				Line pointToB = new Line(thirdPoint, line.b);
				untriangleLines.Enqueue(pointToB);
			}

			mesh.vertices = vertices;
			mesh.triangles = triangles.ToArray();
		}

		struct Line
		{
			public int a, b;

			public Line(int a, int b)
			{
				this.a = a;
				this.b = b;
			}
		}

		static int FindGiftWrapTriangle(int a, int b, Vector3[] vertices)
		{
			//a and b are already defined to be triangle points so we need a third
			//which is defined to be the left most point of a line from the first two points
			//counter clockwise.
			int leftIndex = -1;
			Vector3 ptA = vertices[a], ptB = vertices[b];
			Vector3 left = Vector3.zero;

			for (int point = 0; point < vertices.Length; point++) {
				if (point == a || point == b) {
					continue;
				}
				if (leftIndex == -1) {
					leftIndex = point;
					left = vertices[point];
					continue;
				}
				if (point == leftIndex) {
					continue;
				}

				// A Left point replaces the candidate; among coplanar points the first found is
				// kept.
				switch (GetPointPosition(ptA, ptB, left, vertices[point])) {
					case PointPosition.Left:
						leftIndex = point;
						left = vertices[point];
						break;
					case PointPosition.Colinear:
						break;
				}
			}
			return leftIndex;
		}



		public static PointPosition GetPointPosition(Vector2 a, Vector2 b, Vector2 p)
		{
			// Twice the signed area of a, b, p; positive when p lies counter-clockwise of a to b.
			float det = a.x * (b.y - p.y) + b.x * (p.y - a.y) + p.x * (a.y - b.y);
			if (Mathf.Abs(det) < ColinearThreshold) {
				return PointPosition.Colinear;
			}
			if (det > 0) {
				return PointPosition.Left;
			}
			return PointPosition.Right;
		}

		public static PointPosition GetPointPosition(Vector3 a, Vector3 b, Vector3 c, Vector3 p)
		{
			Vector3 ab = b - a;
			Vector3 ac = c - a;
			Vector3 ap = p - a;

			// Six times the signed volume of a, b, c, p; positive when p lies on the side
			// (b-a)x(c-a) points to.
			float det = ((ab.x * ac.y * ap.z) + (ab.y * ac.z * ap.x) + (ab.z * ac.x * ap.y) -
				((ab.z * ac.y * ap.x) + (ab.y * ac.x * ap.z) + (ab.x * ac.z * ap.y)));

			if (Mathf.Abs(det) < ColinearThreshold) {
				return PointPosition.Colinear;
			}
			if (det > 0) {
				return PointPosition.Left;
			}
			return PointPosition.Right;
		}
	}
}
