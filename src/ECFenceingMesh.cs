/*
 * Builds a closed fence strip from a polyline and writes it into the object's MeshFilter mesh.
 * Each point gets a bottom vertex 1 below and a top vertex 2 above. Neighbouring pairs are joined
 * by two triangles, and a last quad joins the final pair back to the first.
 */
using System;
using UnityEngine;

public class ECFenceingMesh
{
    public static void CreateMesh(GameObject go, Vector3[] pts)
    {
        if (pts.Length < 2)
            return;

        Vector3[] vertices = new Vector3[pts.Length * 2]; // 顶点
        // Six indices per point: one quad for each of the n-1 neighbouring pairs, plus the closing
        // quad.
        int[] faces = new int[pts.Length * 6]; // 面
        Vector2[] uv = new Vector2[pts.Length * 2]; // uv

        Vector3 start = pts[0];
        vertices[0].Set(start.x, start.y - 1f, start.z);
        vertices[1].Set(start.x, start.y + 2f, start.z);
        uv[0].Set(0, 0);
        uv[1].Set(0, 1);

        int j = 0;
        int k = 0;
        float lx = start.x;
        float lz = start.z;
        float length = 0f;
        for (int i = 1; i < pts.Length; i++)
        {
            Vector3 p = pts[i];
            vertices[j + 2].Set(p.x, p.y - 1f, p.z);
            vertices[j + 3].Set(p.x, p.y + 2f, p.z);

            float dx = p.x - lx;
            float dz = p.z - lz;
            length += (float)Math.Sqrt(dx * dx + dz * dz);
            // U follows horizontal (XZ) distance only, so the texture repeats every 5 units; e.g.
            // a step from (0,0,0) to (3,y,4) gives length 5 and u = 1.
            float u = length * 0.2f;
            uv[j + 2].Set(u, 0);
            uv[j + 3].Set(u, 1);

            faces[k++] = j;
            faces[k++] = j + 1;
            faces[k++] = j + 2;
            faces[k++] = j + 1;
            faces[k++] = j + 3;
            faces[k++] = j + 2;

            j += 2;

            lx = p.x;
            lz = p.z;
        }

        faces[k++] = j;
        faces[k++] = j + 1;
        faces[k++] = 0;
        faces[k++] = j + 1;
        faces[k++] = 1;
        faces[k++] = 0;

        Mesh mesh = go.GetComponent<MeshFilter>().mesh;
        mesh.Clear();
        mesh.vertices = vertices;
        mesh.uv = uv;
        mesh.triangles = faces;
    }
}
