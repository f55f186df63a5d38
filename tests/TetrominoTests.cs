/*
 * Checks tetromino spawning from TetrominoControler's bag and the geometry of one T piece:
 * rotation about its first cube, the kick offsets for a turn from state 0 to 1, and moving under a
 * parent placed away from the origin. The bag test also matches the CREATE_NEXT log entries to the
 * draw order.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using static Game;

public class TetrominoTests
{
    readonly LogControler log = Reset();

    static Tetromino T(Transform parent = null) => new Tetromino(parent, Data.GetInstance().name2type["T"]);
    static Vector3[] Positions(Tetromino t) => t.cubes.Select(c => c.transform.localPosition).ToArray();

    [Fact]
    public void BagGivesEachTypeTwiceInFourteenSpawnsAndLogsThem()
    {
        var name = StartLog();
        // Fourteen draws hold each type exactly twice, and the logged names follow the order of
        // the draws.
        var names = Enumerable.Range(0, 14).Select(_ => TetrominoControler.GetInstance().GetTetromino(null).type.name).ToArray();
        Assert.All(Data.GetInstance().tetrominoTypes, type => Assert.Equal(2, names.Count(n => n == type.name)));
        Assert.Equal(names, Entries(StopLog(name), "CREATE_NEXT").Select(e => (string)e["data"]["name"]));
    }

    [Fact]
    public void RotatesAboutCubeZeroThroughFourStates()
    {
        // A clockwise turn swings cubes 1 to 3 about cube 0 at (5,5) and sets rotation to 1; two
        // counter-clockwise turns reach state 3, and one more clockwise turn wraps to 0.
        var t = T();
        t.MoveTo(V(5, 5));
        t.Rotate(true);
        Assert.Equal(new[] { V(5, 5), V(5, 6), V(5, 4), V(6, 5) }, Positions(t));
        Assert.Equal(1, t.rotation);
        t.Rotate(false);
        t.Rotate(false);
        Assert.Equal(new[] { V(5, 5), V(5, 4), V(5, 6), V(4, 5) }, Positions(t));
        Assert.Equal(3, t.rotation);
        t.Rotate(true);
        Assert.Equal(0, t.rotation);
    }

    [Fact]
    public void GivesTheStandardKicks()
    {
        // The offsets to try, in order, for a turn from rotation 0 to 1.
        Assert.Equal(new[] { V(0, 0), V(-1, 0), V(-1, 1), V(0, -2), V(-1, -2) }, T().GetOffsets(0, 1));
    }

    [Fact]
    public void MovesAndFindsItsBottomUnderAParentAwayFromTheOrigin()
    {
        // Positions are local, so the grid's offset of (0,20) leaves them equal to the target;
        // cube 0 starts at (0,0), and both MoveBy and MoveTo place it at the target.
        var parent = new GameObject("Grid");
        parent.transform.localPosition = V(0, 20);
        var t = T(parent.transform);
        t.MoveBy(V(1, 2));
        Assert.Equal(new[] { V(1, 2), V(0, 2), V(2, 2), V(1, 3) }, Positions(t));
        t.MoveTo(V(4, 4));
        Assert.Equal(new[] { V(4, 4), V(3, 4), V(5, 4), V(4, 5) }, Positions(t));
        // The bottom offset is zero in the spawn state and (0,1) after one clockwise turn, when a
        // cube lies one row below cube 0.
        Assert.Equal(V(0, 0), t.GetBottomOffset());
        t.Rotate(true);
        Assert.Equal(V(0, 1), t.GetBottomOffset());
    }
}
