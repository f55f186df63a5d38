using UnityEngine;

/// <summary>
/// Singleton that makes the cubes of the tetrominoes; nothing hands a cube back.
/// </summary>
public class CubesPool
{
    private CubesPool () { }
    private static CubesPool instance;
    public static CubesPool GetInstance ()
    {
        if (instance == null) {
            instance = new CubesPool ();
        }
        return instance;
    }

    public GameObject GetCube (Transform parent, Vector3 localPosition, Color color, string name, bool active)
    {
        GameObject cube = new GameObject (name);
        cube.transform.SetParent (parent);
        cube.transform.localPosition = localPosition;
        // LogControler.DestroyCube reads the colour from the SpriteRenderer.
        cube.AddComponent<SpriteRenderer> ().color = color;
        cube.SetActive (active);
        return cube;
    }
}
