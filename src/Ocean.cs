/*
 * On Awake, builds a flat grid mesh in the XZ plane, centered on the object, with size quads per
 * side spaced spacing units apart and UVs running from 0 to 1 across it. Example: size 50 gives 51
 * × 51 = 2601 vertices and 50 × 50 × 6 = 15000 triangle indices.
 */
using UnityEngine;

[RequireComponent(typeof(MeshFilter), typeof(MeshRenderer))]
public class Ocean : MonoBehaviour
{
    public int size = 50;
    public float spacing = 1.0f;

    private void Awake()
    {
        GenerateGrid();
    }

    private void GenerateGrid()
    {
        Mesh mesh = new Mesh();
        mesh.name = "Generated Ocean Grid";

        int vertsPerRow = size + 1;

        Vector3[] vertices = new Vector3[vertsPerRow * vertsPerRow];
        Vector2[] uvs = new Vector2[vertices.Length];
        int[] triangles = new int[size * size * 6];

        int v = 0;
        for (int z = 0; z <= size; z++)
        {
            for (int x = 0; x <= size; x++)
            {
                vertices[v] = new Vector3(
                    (x - size / 2.0f) * spacing,
                    0,
                    (z - size / 2.0f) * spacing
                );

                uvs[v] = new Vector2(
                    (float)x / size,
                    (float)z / size
                );

                v++;
            }
        }

        int tri = 0;
        for (int z = 0; z < size; z++)
        {
            for (int x = 0; x < size; x++)
            {
                int i = z * vertsPerRow + x;

                // Each quad is two triangles that share the edge from i + 1 to i + vertsPerRow. In
                // this order they wind clockwise seen from above, so the faces point up (+Y).
                triangles[tri++] = i;
                triangles[tri++] = i + vertsPerRow;
                triangles[tri++] = i + 1;

                triangles[tri++] = i + 1;
                triangles[tri++] = i + vertsPerRow;
                triangles[tri++] = i + vertsPerRow + 1;
            }
        }

        mesh.vertices = vertices;
        mesh.uv = uvs;
        mesh.triangles = triangles;
        // Normals are computed from the triangles, so the flat grid gets upward normals.
        mesh.RecalculateNormals();

        GetComponent<MeshFilter>().mesh = mesh;
    }
}
