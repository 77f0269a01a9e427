/*
 * Draws one skid mark as a world-space triangle strip built from sampled positions and right
 * vectors. Setup resets the mark and takes its material from SkidMarksController, the longer
 * overload also enabling random UV jitter. Set either records a new point and rebuilds the whole
 * mesh or, while the path stays nearly straight, only stretches the trBlock transform from the
 * last point to the current one.
 */
using UnityEngine;
using System.Collections.Generic;

public class VehicleSkidMark : MonoBehaviour
{
    // VARIABLES PUBLICAS
    public float maxAngle = 20f;
    public List<Vector3> points = new List<Vector3>();
    public List<Vector3> rights = new List<Vector3>();
    public Transform trBlock;
    public Vector3 lastPos;
    // VARIABLES PRIVADAS
    private float width;
    private float widthLast;

    private int seed;

    private float dspX;
    private float dspY;

    private int count;
    public Mesh mesh;


    /// <summary>
    /// Detached at the origin with unit scale, so vertices given in world positions render where
    /// they were sampled.
    /// </summary>
    private void Awake()
    {
        transform.position = Vector3.zero;
        transform.localScale = Vector3.one;
        transform.parent = null;

        gameObject.AddComponent(typeof(MeshFilter));
        gameObject.AddComponent(typeof(MeshRenderer));

        mesh = (GetComponent(typeof(MeshFilter)) as MeshFilter).mesh;
    }

    public void Setup(Vector3 _pos, Vector3 _right, int _material, float _width, float _widthLast)
    {
        dspX = 0f;
        dspY = 0f;
        // A negative seed tells BuildMesh to skip the jitter.
        seed = -1;

        width = _width;
        widthLast = _widthLast;

        points.Clear();
        rights.Clear();

        lastPos = _pos;
        points.Add(_pos);
        rights.Add(_right);

        mesh.Clear();

        gameObject.renderer.material = SkidMarksController.Instance.material[_material];
    }

    public void Setup(Vector3 _pos, Vector3 _right, int _material, float _width, float _widthLast, float _dspX, float _dspY)
    {
        Setup(_pos, _right, _material, _width, _widthLast);

        dspX = _dspX;
        dspY = _dspY;

        // Time since level load picks the seed, so the jitter differs between marks.
        seed = (int)(Time.timeSinceLevelLoad * 1323.223f);
    }

    public void Set(Vector3 _pos, Vector3 _right, bool _last = false)
    {
        // A point is recorded on the last call, while fewer than two points exist, or when
        // ShouldRebuild asks for it.
        if (_last || points.Count < 2 || ShouldRebuild(_pos, _right))
        {
            lastPos = _pos;
            points.Add(_pos);
            rights.Add(_right);

            BuildMesh();

            // The block is hidden because the mesh now reaches this point.
            trBlock.localScale = Vector3.zero;
        }
        else
        {
            // Move and build block
            trBlock.position = (lastPos + _pos) / 2f;
            trBlock.rotation = Quaternion.Euler(90, -BravoMaths.AngleSigned(_pos - lastPos, Vector3.right, Vector3.up), 0f);
            // The block spans the gap from the last point, 0.2 thick and width wide.
            trBlock.localScale = new Vector3(Vector3.Distance(lastPos, _pos), 0.2f, width);
        }
    }

    private bool ShouldRebuild(Vector3 _pos, Vector3 _right)
    {
        bool _result = false;

        // A squared distance above 99999 means a jump of more than about 316 units.
        if ((_pos - lastPos).sqrMagnitude > 99999f)
            _result = true;
        else if (Mathf.Abs(Vector3.Angle(points[points.Count - 2] - lastPos, _pos - lastPos) - 180f) > maxAngle)
        {
            _result = true;
            count++;
        }

        return _result;
    }

    private void BuildMesh()
    {
        if (points.Count < 2)
            return;

        Vector3[] _vertices = new Vector3[points.Count * 2];
        Vector2[] _uvs = new Vector2[points.Count * 2];
        int[] _triangles = new int[(points.Count - 1) * 6];

        float _uvY = 0f;
        float _uvX = 0f;

        // Reseeding Unity's global random gives the same jitter for existing points on every
        // rebuild.
        Random.seed = seed;

        float _currentWidth = width;

        for (int i = 0; i < points.Count; i++)
        {
            if (i == points.Count - 1)
            {
                _currentWidth = widthLast;
            }
            else {
                _currentWidth = width;
            }

            int _vertexIndex = i * 2;

            // Each point gives two vertices offset along its right vector; only the last point
            // uses widthLast.
            _vertices[_vertexIndex] = points[i] - rights[i] * _currentWidth;
            _vertices[_vertexIndex + 1] = points[i] + rights[i] * _currentWidth;

            _uvs[_vertexIndex] = new Vector2(_uvX, _uvY);
            _uvs[_vertexIndex + 1] = new Vector2(_uvX, _uvY + 1f);

            if (seed < 0)
                _uvX += 0.3f;
            else
            {
                _uvY += Random.Range(-dspX, dspX);
                _uvX += 0.3f * Random.Range(1f - dspY, 1f + dspY);
            }
        }
        for (int i = 0; i < points.Count - 1; i++)
        {
            int _index = i * 2;
            int _index2 = i * 6;

            // Each segment uses two triangles; three points make six vertices and twelve indices.
            _triangles[_index2] = _index + 0;
            _triangles[_index2 + 1] = _index + 1;
            _triangles[_index2 + 2] = _index + 2;

            _triangles[_index2 + 3] = _index + 3;
            _triangles[_index2 + 4] = _index + 2;
            _triangles[_index2 + 5] = _index + 1;
        }

        mesh.Clear();

        mesh.vertices = _vertices;
        mesh.uv = _uvs;
        mesh.triangles = _triangles;
    }
}
