/*
 * Watches a group of activaters and calls ManuallyActivate on the complete activater once every
 * one of them is activated. In ordered mode, only entries up to orderedIndex are enabled. Each
 * activation unlocks the next entry, and each deactivation locks the last unlocked one again.
 */
using UnityEngine;

public class ActivaterSet : MonoBehaviour
{
    [SerializeField] private Activater[] set;
    [SerializeField] private bool ordered = false;
    [SerializeField] private Activater complete;
    
    private int orderedIndex = 0;

    /// <summary>
    /// Editor context-menu helper that fills set from this object and its children.
    /// </summary>
    [ContextMenu("SetupFromChildren")]
    public void SetupFromChildren()
    {
        set = GetComponentsInChildren<Activater>();
    }

    private void Start()
    {
        if (ordered)
        {
            SetupWithOrderedIndex();
        }
    }

    void OnEnable()
    {
        for (int i = 0; i < set.Length; i++)
        {
            set[i].OnActivated += Activated;
            set[i].OnDeactivated += Deactivated;
        }
    }

    void OnDisable()
    {
        for (int i = 0; i < set.Length; i++)
        {
            set[i].OnActivated -= Activated;
            set[i].OnDeactivated -= Deactivated;
        }
    }
    
    private void Activated()
    {
        if (ordered)
        {
            // The index is clamped to the array; for example, with three entries it goes 0, 1, 2
            // and then stays at 2.
            if (orderedIndex < (set.Length - 1))
            {
                orderedIndex++;
            }
            SetupWithOrderedIndex();
        }

        CheckState();
    }

    private void Deactivated()
    {
        if (ordered)
        {
            if (orderedIndex > 0)
            {
                orderedIndex--;
            }

            SetupWithOrderedIndex();
        }
    }

    /// <summary>
    /// Disabling an Activater runs its OnDisable, which unsubscribes and hides its clickable;
    /// entries at or below orderedIndex stay enabled.
    /// </summary>
    private void SetupWithOrderedIndex()
    {
        for (int i = 0; i < set.Length; i++)
        {
            set[i].enabled = i <= orderedIndex;
        }
    }

    /// <summary>
    /// Stops at the first entry that is not activated; the complete activater itself ignores repeat
    /// calls once it is activated.
    /// </summary>
    private void CheckState()
    {
        bool allActivated = true;
        for (int i = 0; i < set.Length; i++)
        {
            if (!set[i].IsActivated)
            {
                allActivated = false;
                break;
            }
        }

        if (allActivated)
        {
            complete.ManuallyActivate();
        }
    }
}
