/*
 * Moves this transform vertically by speed on each call, clamping local y to the range yScrollMin
 * to yScrollMax.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScrollControler : MonoBehaviour
{
    [Tooltip("X coordinate for minimum scroll")]
    public float yScrollMin;
    [Tooltip("X coordinate for maximum scroll")]
    public float yScrollMax;
    [Tooltip("Scroll speed : pixels per scroll step")]
    public float speed;
    Vector2 localPos;

    void Awake ()
    {
        localPos = transform.localPosition;
    }

    public void scrollUp ()
    {
        // scrollUp lowers y: with speed 20 and y 10, y becomes -10, or yScrollMin if that is
        // higher. The cached localPos overwrites any outside change to the position.
        localPos.y -= speed;
        if (localPos.y < yScrollMin) localPos.y = yScrollMin;
        transform.localPosition = localPos;
    }

    public void scrollDown ()
    {
        localPos.y += speed;
        if (localPos.y > yScrollMax) localPos.y = yScrollMax;
        transform.localPosition = localPos;
    }
}
