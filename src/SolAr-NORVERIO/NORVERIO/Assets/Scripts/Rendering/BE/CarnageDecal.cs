/*
 * Builds a decal mesh on this object's own MeshFilter and MeshRenderer, adding them if missing.
 * CalculateCheapDecal makes one quad around this object's position facing a given normal.
 * CalculateDecal instead copies each triangle of the affected objects' meshes that faces against
 * this object's forward and overlaps its box, sized by decalSize. Both give vertices in this
 * object's local space, pushed out along the surface normal by pushDistance, and pass them to
 * BuildMesh, which replaces the previous mesh on each call.
 */
using UnityEngine;
using System.Collections.Generic;

// Projects a decal along this object's forward onto the meshes of the affected objects,
// and shows it as a mesh on this object (scorch marks)
public class CarnageDecal : MonoBehaviour
{
	public static int dCount = 0;

	public Material decalMaterial;
	public GameObject[] affectedObjects;
	public DecalMode decalMode;
	public float pushDistance;
	public Vector3 decalSize = Vector3.one;

	// One quad lying on the surface with the given normal
	public void CalculateCheapDecal(Vector3 normal)
	{
		// Crossing with forward gives a tangent in the surface plane. A normal along z makes it
		// almost zero (sqrMagnitude under 0.001), so right is used instead: normal (0,0,1) gives
		// tangent (0,1,0).
		Vector3 tangent = Vector3.Cross(normal, Vector3.forward);
		if (tangent.sqrMagnitude < 0.001f)
		{
			tangent = Vector3.Cross(normal, Vector3.right);
		}
		tangent.Normalize();
		Vector3 binormal = Vector3.Cross(tangent, normal);

		// The centre sits pushDistance out along the normal. decalSize.x and y are full width and
		// height, so a size of 2 puts each corner 1 unit out on each axis.
		Vector3 center = transform.position + normal * pushDistance;
		Vector3 right = tangent * (decalSize.x * 0.5f);
		Vector3 up = binormal * (decalSize.y * 0.5f);

		Vector3[] vertices = new Vector3[4];
		// Corners go to this object's local space because the MeshFilter's mesh is drawn through
		// this transform.
		vertices[0] = transform.InverseTransformPoint(center - right - up);
		vertices[1] = transform.InverseTransformPoint(center + right - up);
		vertices[2] = transform.InverseTransformPoint(center + right + up);
		vertices[3] = transform.InverseTransformPoint(center - right + up);

		Vector2[] uvs = new Vector2[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(1, 1), new Vector2(0, 1) };
		Vector3 localNormal = transform.InverseTransformDirection(normal);
		Vector3[] normals = new Vector3[] { localNormal, localNormal, localNormal, localNormal };
		int[] triangles = new int[] { 0, 2, 1, 0, 3, 2 };

		BuildMesh(vertices, normals, uvs, triangles);
	}

	// The triangles of the affected meshes that face the decal and touch its box
	public void CalculateDecal()
	{
		List<Vector3> vertices = new List<Vector3>();
		List<Vector3> normals = new List<Vector3>();
		List<Vector2> uvs = new List<Vector2>();
		List<int> triangles = new List<int>();

		Vector3 projection = transform.forward;

		if (affectedObjects != null)
		{
			foreach (GameObject affected in affectedObjects)
			{
				if (affected == null)
				{
					continue;
				}
				MeshFilter meshFilter = affected.GetComponent<MeshFilter>();
				if (meshFilter == null || meshFilter.sharedMesh == null)
				{
					continue;
				}

				Vector3[] meshVertices = meshFilter.sharedMesh.vertices;
				int[] meshTriangles = meshFilter.sharedMesh.triangles;
				// Reads three indices per triangle; the i + 2 bound skips any trailing partial
				// triple.
				for (int i = 0; i + 2 < meshTriangles.Length; i += 3)
				{
					Vector3 p0 = affected.transform.TransformPoint(meshVertices[meshTriangles[i]]);
					Vector3 p1 = affected.transform.TransformPoint(meshVertices[meshTriangles[i + 1]]);
					Vector3 p2 = affected.transform.TransformPoint(meshVertices[meshTriangles[i + 2]]);

					Vector3 normal = Vector3.Cross(p1 - p0, p2 - p0).normalized;
					// Keeps triangles facing back along the projection: a normal equal to -forward
					// gives 1, while one edge-on or facing away gives 0 or less and is dropped.
					if (Vector3.Dot(normal, -projection) <= 0.0f)
					{
						continue;
					}

					Vector3 l0 = ToDecalSpace(p0);
					Vector3 l1 = ToDecalSpace(p1);
					Vector3 l2 = ToDecalSpace(p2);
					// A triangle is kept whole when its bounds overlap the unit box on all three
					// axes. Nothing is clipped, so kept triangles can reach past the decal's
					// edges, where their UVs fall outside 0..1.
					if (!TouchesBox(l0, l1, l2))
					{
						continue;
					}

					Vector3 localNormal = transform.InverseTransformDirection(normal);
					// Each kept triangle gets three new, unshared vertices, so the vertex count is
					// three times the triangle count.
					foreach (Vector3 p in new Vector3[] { p0, p1, p2 })
					{
						Vector3 d = ToDecalSpace(p);
						triangles.Add(vertices.Count);
						// UV is decal-space x and y shifted by 0.5: the decal's centre maps to
						// (0.5, 0.5) and its edges to 0 and 1.
						vertices.Add(transform.InverseTransformPoint(p + normal * pushDistance));
						normals.Add(localNormal);
						uvs.Add(new Vector2(d.x + 0.5f, d.y + 0.5f));
					}
				}
			}
		}

		BuildMesh(vertices.ToArray(), normals.ToArray(), uvs.ToArray(), triangles.ToArray());
	}

	// position in the decal's unit box (-0.5 .. 0.5 on each axis)
	private Vector3 ToDecalSpace(Vector3 worldPosition)
	{
		// InverseTransformDirection ignores scale, so decalSize is in world units. Dividing per
		// axis maps the box onto -0.5..0.5: with decalSize (2,2,1), a point 1 unit to the right
		// gives x 0.5, the box edge.
		Vector3 local = transform.InverseTransformDirection(worldPosition - transform.position);
		return new Vector3(local.x / decalSize.x, local.y / decalSize.y, local.z / decalSize.z);
	}

	private static bool TouchesBox(Vector3 a, Vector3 b, Vector3 c)
	{
		// Compares only the triangle's per-axis bounds with the box, so a triangle can pass while
		// missing the box diagonally.
		return Mathf.Min(a.x, Mathf.Min(b.x, c.x)) <= 0.5f && Mathf.Max(a.x, Mathf.Max(b.x, c.x)) >= -0.5f
			&& Mathf.Min(a.y, Mathf.Min(b.y, c.y)) <= 0.5f && Mathf.Max(a.y, Mathf.Max(b.y, c.y)) >= -0.5f
			&& Mathf.Min(a.z, Mathf.Min(b.z, c.z)) <= 0.5f && Mathf.Max(a.z, Mathf.Max(b.z, c.z)) >= -0.5f;
	}

	private void BuildMesh(Vector3[] vertices, Vector3[] normals, Vector2[] uvs, int[] triangles)
	{
		MeshFilter meshFilter = gameObject.GetComponent<MeshFilter>();
		if (meshFilter == null)
		{
			meshFilter = gameObject.AddComponent<MeshFilter>();
		}
		MeshRenderer meshRenderer = gameObject.GetComponent<MeshRenderer>();
		if (meshRenderer == null)
		{
			meshRenderer = gameObject.AddComponent<MeshRenderer>();
		}

		// Vertices are assigned before triangles because Unity checks triangle indices against the
		// current vertex array. Each call replaces the filter's mesh, so only the last calculation
		// shows.
		Mesh mesh = new Mesh();
		mesh.name = "Decal";
		mesh.vertices = vertices;
		mesh.normals = normals;
		mesh.uv = uvs;
		mesh.triangles = triangles;
		mesh.RecalculateBounds();
		meshFilter.mesh = mesh;
		meshRenderer.material = decalMaterial;
	}
}
