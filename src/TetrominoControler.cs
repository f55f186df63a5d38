/*
 * Builds and manipulates pieces made of cubes. A Tetromino owns its cube GameObjects and moves
 * them in local space. The TetrominoControler singleton deals types from a shuffled bag, rotates
 * pieces about cube 0 and reads offset tables from Data. Rotation state is a column index into the
 * type's offset table, kept in range by NextState.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

public class TetrominoType
{
    public string name;
    public string offsets;
    public Vector3[] cubesPos;
    public Color color;
}

public class Tetromino
{
    public TetrominoType type {get; private set;}
    public GameObject[] cubes {get; private set;}
    public int rotation;

    public Tetromino (Transform parent, TetrominoType t)
    {
        type = t;
        cubes = new GameObject[type.cubesPos.Length];
        for (int i = 0; i < cubes.Length; i++) {
            // Color(r, g, b) sets alpha to 1, so each cube is opaque whatever the type's alpha.
            // Cubes are named by the type name plus their index.
            cubes[i] = CubesPool.GetInstance().GetCube (parent, type.cubesPos[i], new Color(type.color.r, type.color.g, type.color.b), type.name + i, true);
        }
        rotation = 0;
    }
    public Tetromino (string name, GameObject[] c, int rot)
    {
        // Rebuilds a piece from existing cubes and a rotation, looking up its type by name.
        type = TetrominoControler.GetInstance().GetTetrominoType (name);
        cubes = c;
        rotation = rot;
    }

    public Vector3[] GetOffsets (int from, int to)
    {
        return TetrominoControler.GetInstance().GetOffsets(type.offsets, from, to);
    }

    /// <summary>
    /// Returns the vector from cube 0 to the lowest cube, found by local y. Example: centre (0,0)
    /// and lowest (0,-1) give (0,1).
    /// </summary>
    public Vector3 GetBottomOffset ()
    {
        Vector3 center = cubes[0].transform.localPosition;
        Vector3 bottom = center;
        // On a tie the earlier cube is kept, since only a strictly lower y replaces bottom.
        for (int i = 1; i < cubes.Length; i++) {
            if (cubes[i].transform.localPosition.y < bottom.y) {
                bottom = cubes[i].transform.localPosition;
            }
        }
        return center - bottom;
    }
    public Vector3 GetPosition ()
    {
        return cubes[0].transform.localPosition;
    }

    public void MoveBy (Vector3 offset)
    {
        foreach (var c in cubes) {
            c.transform.localPosition += offset;
        }
    }

    /// <summary>
    /// Moves cube 0 to pos and every other cube by the same amount, so the shape is kept.
    /// </summary>
    public void MoveTo (Vector3 pos)
    {
        Vector3 currentPos = GetPosition();
        foreach (var c in cubes) {
            c.transform.localPosition = pos + (c.transform.localPosition - currentPos);
        }
    }

    public void Rotate (bool clockwise)
    {
        TetrominoControler.GetInstance().Rotate(this, clockwise);
    }
}

// Singleton
class TetrominoControler
{
    private TetrominoControler () {
        bag = new List<int>();
    }
    private static TetrominoControler instance;
    public static TetrominoControler GetInstance ()
    {
        if (instance == null) {
            instance = new TetrominoControler();
        }
        return instance;
    }

    /// <summary>
    /// Holds indices of the types still to be dealt; it is refilled only when empty.
    /// </summary>
    private static List<int> bag;

    public TetrominoType GetTetrominoType (string name)
    {
        return Data.GetInstance().name2type[name];
    }
    public Tetromino GetTetromino (Transform parent, TetrominoType type = null)
    {
        if (type == null) {
            // Bag algo to get each type of TT 2 times every 14 spawns
            if (bag.Count == 0) {
                var n = Data.GetInstance().tetrominoTypes.Length;
                // With n types, each index is added twice; for n = 7 that gives 0 to 6 twice, 14
                // entries.
                for (int i = 0; i < 2 * n; i++) {
                    bag.Add(i % n);
                }
                // Each slot is swapped with a random slot from the whole bag, which mixes the
                // order without changing the counts.
                for (int i = 0; i < 2 * n; i++) {
                    int r = Random.Range(0, 2 * n);
                    int tmp = bag[r];
                    bag[r] = bag[i];
                    bag[i] = tmp;
                }
            }
            // Dealing from the front means a bag is used up before it is refilled.
            type = Data.GetInstance().tetrominoTypes[bag[0]];
            bag.RemoveAt(0);
        }
        LogControler.GetInstance().Create(type.name);
        return new Tetromino (parent, type);
    }

    public Vector3[] GetOffsets (string offsetType, int from, int to)
    {
        Vector3[] offsets = new Vector3[Data.GetInstance().tetrominoOffsets[offsetType].GetLength(0)];
        for (int i = 0; i < offsets.Length; i++) {
            // Each entry is row i's value at column from minus its value at column to. For
            // example, (1,0) minus (0,-1) gives (1,1), and z stays 0.
            Vector2Int offset = Data.GetInstance().tetrominoOffsets[offsetType][i,from] - Data.GetInstance().tetrominoOffsets[offsetType][i,to];
            offsets[i].x = offset.x;
            offsets[i].y = offset.y;
        }
        return offsets;
    }

    int NextState (int current, int size, bool clockwise = true)
    {
        // Adding size before the modulo keeps the result non-negative: counterclockwise from 0
        // with size 4 gives (-1+4)%4 = 3.
        return (((clockwise ? current+1 : current-1) + size) % size);
    }

    public void Rotate (Tetromino tetro, bool clockwise)
    {
        Vector3 center = tetro.cubes[0].transform.localPosition;
        // Clockwise maps (x, y) to (y, -x), so (1,0) becomes (0,-1); counterclockwise maps (x, y)
        // to (-y, x). Cube 0 is the pivot and stays put.
        Vector2Int[] rotMatrix = clockwise ? new Vector2Int[] {new Vector2Int(0, -1), new Vector2Int(1, 0)} : new Vector2Int[] {new Vector2Int(0, 1), new Vector2Int(-1, 0)};
        foreach (var c in tetro.cubes) {
            Vector3 pos = c.transform.localPosition - center;
            float x = (rotMatrix[0].x * pos.x + rotMatrix[1].x * pos.y);
            float y = (rotMatrix[0].y * pos.x + rotMatrix[1].y * pos.y);
            pos.x = x;
            pos.y = y;
            c.transform.localPosition = pos + center;
        }
        // The number of rotation states is the column count of this type's offset table.
        tetro.rotation = NextState(tetro.rotation, Data.GetInstance().tetrominoOffsets[tetro.type.offsets].GetLength(1), clockwise);
    }
}
