/*
 * Flips a switch cursor to the mirrored x position of its anchor on each toggle call, for example
 * from x = 20 to x = -20, and Update applies the new position when the x values differ.
 */
using UnityEngine;

public class Toogle : MonoBehaviour
{
    [SerializeField] private GameObject cursor;
    private float lerpDuration = 3;

    Vector3 currentPosition;
    Vector3 nextPosition;
    float timeElapsed;
    float valueToLerp;

    void Start()
    {
        var p = cursor.transform.GetComponent<RectTransform>().anchoredPosition3D;
        currentPosition = p;
        nextPosition = p;
    }

    public void toogle()
    {
        var p = cursor.transform.GetComponent<RectTransform>().anchoredPosition3D;
        // The two-argument constructor sets z to 0, so any z offset is dropped.
        nextPosition = new Vector3(-1 * p.x, p.y);
    }

    void Update()
    {
        if (currentPosition.x != nextPosition.x)
        {
            cursor.transform.GetComponent<RectTransform>().anchoredPosition3D = nextPosition;
            currentPosition = nextPosition;
        }
    }
}
