/*
 * Flips an Activater between activated and deactivated each time the linked Clickable raises
 * OnClicked.
 */
using UnityEngine;

/// <summary>
/// Toggles an Activater on and off when clicked
/// </summary>
public class Toggler : MonoBehaviour
{
    [SerializeField] private Activater activater;
    [SerializeField] private Clickable clickable;

    void OnEnable()
    {
        // Subscribing here and unsubscribing in OnDisable means clicks are ignored while this
        // component is disabled.
        clickable.OnClicked += Clicked;
    }

    void OnDisable()
    {
        clickable.OnClicked -= Clicked;
    }

    private void Clicked()
    {
        if (activater.IsActivated)
        {
            activater.Deactivate();
        }
        else
        {
            activater.ManuallyActivate();
        }
    }
}
