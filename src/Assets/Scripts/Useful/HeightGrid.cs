/*
 * Registers itself on Awake as the shared height grid. A ray is cast against the chosen layers,
 * and a square of two triangles is built on the hit surface, raised along the surface normal.
 */
using UnityEngine;


public class HeightGrid : MonoBehaviour
{
	public LayerMask	Layers;


	private int			layersMask;


	private void Awake()
	{
		Useful.UseHeightGrid = this;
		layersMask = Layers.value;
	}

	public bool GetTriangles(Vector3 pos, Vector3 dir, float dist, float radius, float yOffset, float yMin, ArrayR<Vector3> vertices, ArrayR<int> indices)
	{
		RaycastHit		ray;

		// The ray starts half a unit behind pos so that a surface right at pos is still hit.
		if (Physics.Raycast(pos - dir * 0.5f, dir, out ray, dist, layersMask))
		{
			Vector3		nrm;

			float normalY = ray.normal.y;
			// Near-vertical or downward normals are replaced by straight up.
			if (normalY < 0.1f)
			{
				nrm = Vector3.up;
			}
			else
			{
				nrm = ray.normal;
			}
			pos = ray.point + nrm * yOffset;
			if (pos.y < yMin)
			{
				pos.y = yMin;
			}

			// right and fwd lie in the surface plane, each radius long, so the square's side is
			// twice the radius.
			Vector3		right = radius * Vector3.Cross(nrm, Vector3.forward).normalized,
						fwd = radius * Vector3.Cross(right, nrm).normalized;

			vertices.ClearCount();
			vertices.Add(pos + fwd - right);
			vertices.Add(pos - fwd - right);
			vertices.Add(pos - fwd + right);
			vertices.Add(pos + fwd + right);
			
			indices.ClearCount();
			// Two triangles, (0,2,1) and (0,3,2), cover the four corners.
			indices.Add(0);
			indices.Add(2);
			indices.Add(1);
			indices.Add(0);
			indices.Add(3);
			indices.Add(2);

			return true;
		}
		return false;
	}
}
