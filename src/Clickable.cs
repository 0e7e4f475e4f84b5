/*
 * Shows four corner markers around a box-collider target and animates them with Go tweens on
 * hover, exit, press and hide, raising OnClicked on press. The corner prefab and the sounds come
 * from Settings. Hide blocks clicks, pushes the corners outward and then switches the object off.
 * Show cancels that, switches the object back on and allows clicks again.
 */
using UnityEngine;

[RequireComponent(typeof(BoxCollider))]
public class Clickable : MonoBehaviour
{
    public event System.Action OnClicked;

    /// <summary>
    /// When set, the corners are visible only while the pointer is over the collider.
    /// </summary>
    [SerializeField] private bool hidden;
    /// <summary>
    /// Multiplier on each corner's resting position while the pointer is away; hovering tweens the
    /// corners to the unscaled position.
    /// </summary>
    [SerializeField] private float innerRadius;
        
    
    private Transform[] corners;
    /// <summary>
    /// Each corner's local position at the collider edge, captured in Awake before any scaling and
    /// used as the reference for every tween.
    /// </summary>
    private Vector3[] properPositions;

    [SerializeField] private float scale = 1f;

    void Awake()
    {
        var col = GetComponent<BoxCollider>();

        corners = new Transform[4];
        properPositions = new Vector3[4];

        // Corners sit at the collider's x/y extents in the local plane z = 0, in the order
        // top-left, top-right, bottom-left, bottom-right.
        corners[0] = Instantiate(Settings.CornerPrefab,     transform.TransformPoint(new Vector3(-col.size.x / 2f, col.size.y / 2f, 0)), transform.rotation, transform).transform;
        corners[1] = Instantiate(Settings.CornerPrefab,     transform.TransformPoint(new Vector3(col.size.x / 2f, col.size.y / 2f, 0)), transform.rotation, transform).transform;
        corners[2] = Instantiate(Settings.CornerPrefab,     transform.TransformPoint(new Vector3(-col.size.x / 2f, -col.size.y / 2f, 0)), transform.rotation, transform).transform;
        corners[3] = Instantiate(Settings.CornerPrefab,     transform.TransformPoint(new Vector3(col.size.x / 2f, -col.size.y / 2f, 0)), transform.rotation, transform).transform;

        for (int i = 0; i < corners.Length; i++)
        {
            properPositions[i] = corners[i].localPosition;

            // Negative scale mirrors the one prefab: index 1 flips x, index 2 flips y and index 3
            // flips both, so index 3 with scale 1 gets (-1, -1, 1).
            corners[i].localScale = new Vector3(i == 1 || i == 3 ? -1 : 1, i == 2 || i == 3 ? -1 : 1, 1) * scale;
            corners[i].localPosition = properPositions[i] * innerRadius;

            if (hidden)
            {
                corners[i].gameObject.SetActive(false);
            }
        }
    }

    private void OnMouseEnter()
    {
        for (int i = 0; i < corners.Length; i++)
        {
            // Killing running tweens first keeps an exit or hide tween from moving the corner at
            // the same time as this one.
            Go.killAllTweensWithTarget(corners[i]);
            corners[i].localPosition = properPositions[i] * innerRadius;
            if (hidden)
            {
                corners[i].gameObject.SetActive(true);
            }
            Go.to(corners[i], 0.5f, new GoTweenConfig().localPosition(properPositions[i]).setEaseType(GoEaseType.CircOut));
        }

        if (Settings.GainFocusSound != null)
        { 
            AudioManager.Instance.PlaySound2D(Settings.GainFocusSound);
        }
    }
    
    private void OnMouseExit()
    {
        for (int i = 0; i < corners.Length; i++)
        {
            Go.killAllTweensWithTarget(corners[i]);
            if (hidden)
            {
                corners[i].gameObject.SetActive(false);
            }
            else
            {
                corners[i].localPosition = properPositions[i];
                Go.to(corners[i], 0.5f, new GoTweenConfig().localPosition(properPositions[i] * innerRadius).setEaseType(GoEaseType.CircOut));
            }
        }

        if (Settings.LostFocusSound != null)
        {
            AudioManager.Instance.PlaySound2D(Settings.LostFocusSound);
        }
    }

    private void OnMouseDown()
    {
        // Presses after Hide are ignored until Show resets canClick.
        if (!canClick) { return; }

        for (int i = 0; i < corners.Length; i++)
        {
            Go.killAllTweensWithTarget(corners[i]);
            // As press feedback, corners snap to 90% of their edge position and ease back out over
            // half a second.
            corners[i].localPosition = properPositions[i] * 0.9f;
            Go.to(corners[i], 0.5f, new GoTweenConfig().localPosition(properPositions[i]).setEaseType(GoEaseType.CircOut));
        }

        if(Settings.ClickSound != null)
        {
            AudioManager.Instance.PlaySound2D(Settings.ClickSound);
        }

        if (OnClicked != null)
        {
            OnClicked();
        }
    }

    private bool canClick = true;

    public void Hide()
    {
        canClick = false;
        StartCoroutine(HideAsync());
    }

    private System.Collections.IEnumerator HideAsync()
    {
        for (int i = 0; i < corners.Length; i++)
        {
            Go.killAllTweensWithTarget(corners[i]);
            // Corners move out to 125% of their edge position over 0.2 s, the same time waited
            // below before the object is switched off.
            Go.to(corners[i], 0.2f, new GoTweenConfig().localPosition(properPositions[i] * 1.25f).setEaseType(GoEaseType.CircOut));
        }

        yield return new WaitForSeconds(0.2f);

        gameObject.SetActive(false);
    }
    public void Show()
    {
        // Cancels a pending HideAsync so this object is not switched off after it was shown again, and
        // switches it back on when HideAsync already has.
        StopAllCoroutines();
        gameObject.SetActive(true);
        canClick = true;
        for (int i = 0; i < corners.Length; i++)
        {
            Go.killAllTweensWithTarget(corners[i]);
            corners[i].localPosition = properPositions[i] * innerRadius;
        }
    }
}
