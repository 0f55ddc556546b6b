/*
 * Prepares a mesh for a billboard shader. setVertColor, run through initialize, puts the object's
 * scale and pivot into material vectors and resets localScale. It then stores each vertex's
 * size-normalized, rotated position in its vertex color, with y and z swapped. Update feeds the
 * camera offset to the shader every frame, and OnDisable resets the scale and pivot vectors.
 */
using UnityEngine;

public class Billboard1 : APresenterSymbolScript
{
    public override void initialize()
    {
        setVertColor();
    }

    private Quaternion origRot;
    public bool YAxisOnly = true;

    void Awake()
    {
    }

    public void Start()
    {
    }

    public bool setVertColor()
    {
        Mesh m = ((MeshFilter)GetComponent(typeof(MeshFilter))).mesh;

        // Example: bounds (2,4,0.5) become (2,4,1), then (2,1,4) after the swap below, giving
        // sizeInvScale (0.5,1,0.25).
        var size = Vector3.Max(Vector3.one, m.bounds.size); // prevent divide-by-zero
        size = new Vector3(size.x, size.z, size.y);
        Vector3 sizeInvScale = new Vector3(1 / size.x, 1 / size.y, 1 / size.z);
        Vector3 scale = transform.rotation * Vector3.Scale(transform.localScale, size);
        Vector3 center = Vector3.one * 0.5f - transform.rotation * m.bounds.center;
        var material = renderer.sharedMaterial;
        material.SetVector("_Scale", new Vector4(scale.x, scale.y, scale.z, 1));
        material.SetVector("_Distance", Vector4.one * 1000);
        material.SetVector("_PivotOffset", center);
        // This reset happens before the matrix below is read. Vertices are therefore transformed
        // by rotation and parent scale, but not by the object's own scale, which is already in
        // _Scale.
        transform.localScale = Vector3.one;
        var vertices = m.vertices;
        var colors = new Color[vertices.Length];



        Matrix4x4 matrix = base.transform.localToWorldMatrix;
        for (int i = 0; i < vertices.Length; i++)
        {
            vertices[i] = matrix.MultiplyVector(Vector3.Scale(sizeInvScale, vertices[i]));// best positioning is wanted --> including orientation
            colors[i] = (Vector4)(vertices[i] + center);// worldposition in size
            colors[i].a = 1;

            vertices[i] = new Vector3(vertices[i].x, vertices[i].z, vertices[i].y);
        }

        m.colors = colors;
        m.vertices = vertices;
        m.RecalculateNormals();
        m.RecalculateBounds();

        return true;
    }


    public static Quaternion roundRotation(Quaternion q)
    {
        return Quaternion.Euler(roundEuler(q.eulerAngles));
    }

    public static Vector3 roundEuler(Vector3 vec)
    {
        // Snaps each angle down to a multiple of 90. eulerAngles lie in [0,360), so through
        // roundRotation an angle of 200 becomes 180.
        Vector3 v = vec / 90;
        for (int i = 0; i < 3; i++)
        {
            v[i] = Mathf.Floor(v[i]) * (v[i] < 0 ? -1 : 1);
        }
        return v * 90;
    }

    void Update()
    {
        if (!enabled) return;

        renderer.sharedMaterial.SetVector("_Distance", Camera.main.transform.position - transform.position);
    }


    void OnEnable()
    {
    }

    void OnDisable()
    {
        renderer.sharedMaterial.SetVector("_Scale", Vector4.one);
        renderer.sharedMaterial.SetVector("_PivotOffset", Vector3.one);
    }

}
