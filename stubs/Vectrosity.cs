// Stand-in for the Vectrosity line library: a line keeps its points; drawing shows nothing.
using System.Collections.Generic;
using UnityEngine;

namespace Vectrosity
{
	public enum LineType { Continuous, Discrete }

	public enum Joins { Fill, Weld, None }

	public class VectorLine
	{
		public string name;
		public List<Vector3> points3;
		public float textureScale;
		public float textureOffset;

		public VectorLine(string name, Vector3[] points, Material material, float width, LineType lineType, Joins joins)
		{
			this.name = name;
			points3 = new List<Vector3>(points);
		}

		public void Draw3D()
		{
		}

		public static void Destroy(ref VectorLine line)
		{
			line = null;
		}

		public static void SetCamera3D(Camera camera)
		{
		}
	}
}
