/*
 * Waits for the winning StarNode to activate, then hides every Clickable under this object and
 * activates winActivater; didWin makes this happen only once.
 */
using UnityEngine;

public class StarPuzzle : MonoBehaviour
{
    [SerializeField] private StarNode winNode;
    [SerializeField] private Activater winActivater;

    private bool didWin = false;

    void OnEnable()
    {
        winNode.OnActivated += Won;
    }

    void OnDisable()
    {
        winNode.OnActivated -= Won;
    }

    private void Won()
    {
        if(didWin) { return; }

        didWin = true;

        var clickables = gameObject.GetComponentsInChildren<Clickable>();
        for(int i = 0; i < clickables.Length; i++)
        {
            clickables[i].Hide();
        }
        winActivater.ManuallyActivate();
    }
}
