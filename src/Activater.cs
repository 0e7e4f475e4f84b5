/*
 * Turns a click on the optional Clickable, or a call to ManuallyActivate, into a one-shot
 * activation. The clickable is hidden, the optional sound, timeline and animation play, and
 * objectsToDeactivate are switched off. A coroutine then switches on objectsToActivate and, after
 * a further delay, the linked activaters' game objects. Deactivate reverses these object states
 * and shows the clickable again, so the activater can be used again. isActivated guards both
 * directions, so repeated clicks or repeated deactivations do nothing. Three events report the
 * start of activation, the end of the delayed step, and deactivation.
 */
using UnityEngine;
using UnityEngine.Playables;

public class Activater : MonoBehaviour
{
    /// <summary>
    /// Raised inside Clicked before any other effect, while OnActivated waits until
    /// InternalActivate has finished its delays.
    /// </summary>
    public event System.Action OnImmediateActivated;
    public event System.Action OnActivated;
    public event System.Action OnDeactivated;

    [SerializeField] private Clickable clickable;
    /// <summary>
    /// A value of zero or less skips the wait, so objectsToActivate switch on in the same frame as
    /// the click.
    /// </summary>
    [SerializeField] private float activateDelay = 0;
    [SerializeField] private float extraActivaterDelay = 0f;
    [SerializeField] private PlayableDirector timeline;
    [SerializeField] private Animation animToPlay;
    [SerializeField] private AudioClip soundToPlay;
    
    [SerializeField] private GameObject[] objectsToActivate;
    [SerializeField] private GameObject[] objectsToDeactivate;
    /// <summary>
    /// Linked activaters stay switched off until this one finishes activating; when each is
    /// enabled, its own OnEnable shows and subscribes its clickable.
    /// </summary>
    [SerializeField] private Activater[] linkedActivaters;

    private bool isActivated;    
    public bool IsActivated => isActivated;

    /// <summary>
    /// Hides every linked activater and every object to activate at start, so nothing from a later
    /// step appears before activation; a null array is skipped.
    /// </summary>
    private void Start()
    {
        if(linkedActivaters != null)
        {
            for (int i = 0; i < linkedActivaters.Length; i++)
            {
                linkedActivaters[i].gameObject.SetActive(false);
            }
        }
        if(objectsToActivate != null)
        {
            for (int i = 0; i < objectsToActivate.Length; i++)
            {
                objectsToActivate[i].SetActive(false);
            }
        }
    }

    /// <summary>
    /// Ties the clickable's visibility and subscription to this component's enabled state, which
    /// ActivaterSet uses to unlock entries one at a time.
    /// </summary>
    void OnEnable()
    {
        if(clickable != null)
        {
            clickable.OnClicked += Clicked;
            clickable.gameObject.SetActive(true);
        }
    }

    void OnDisable()
    {
        if(clickable != null)
        {
            clickable.OnClicked -= Clicked;
            clickable.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Takes the same path as a click, so it is ignored while already activated.
    /// </summary>
    public void ManuallyActivate()
    {
        Clicked();
    }

    public void Deactivate()
    {
        if (isActivated)
        {
            // Clearing the flag first lets Clicked run again later.
            isActivated = false;
            // A pending InternalActivate would otherwise enable the objects after this.
            StopAllCoroutines();

            if (clickable != null)
            {
                clickable.Show();
            }

            if(objectsToActivate != null)
            {
                for (int i = 0; i < objectsToActivate.Length; i++)
                {
                    objectsToActivate[i].SetActive(false);
                }
            }

            if(objectsToDeactivate != null)
            {
                for (int i = 0; i < objectsToDeactivate.Length; i++)
                {
                    objectsToDeactivate[i].SetActive(true);
                }
            }

            if(linkedActivaters != null)
            {
                for (int i = 0; i < linkedActivaters.Length; i++)
                {
                    linkedActivaters[i].gameObject.SetActive(false);
                }
            }

            if (OnDeactivated != null)
            {
                OnDeactivated();
            }
        }
    }

    private void Clicked()
    {
        if(!isActivated)
        {
            isActivated = true;

            if (OnImmediateActivated != null)
            {
                OnImmediateActivated();
            }

            if (clickable != null)
            {
                clickable.Hide();
            }

            if (soundToPlay != null)
            {
                AudioManager.Instance.PlaySound2D(soundToPlay);
            }

            if (objectsToDeactivate != null)
            {
                for (int i = 0; i < objectsToDeactivate.Length; i++)
                {
                    objectsToDeactivate[i].SetActive(false);
                }
            }

            if(timeline != null)
            {
                timeline.Play();
            }

            if(animToPlay != null)
            {
                animToPlay.Play();
            }

            StartCoroutine(InternalActivate());
        }
    }

    /// <summary>
    /// Example: with activateDelay 1 and extraActivaterDelay 0.5, objectsToActivate switch on 1 s
    /// after the click, and linked activaters and OnActivated follow at 1.5 s.
    /// </summary>
    private System.Collections.IEnumerator InternalActivate()
    {
        if(activateDelay > 0)
        {
            yield return new WaitForSeconds(activateDelay);
        }

        if (objectsToActivate != null)
        {
            for (int i = 0; i < objectsToActivate.Length; i++)
            {
                objectsToActivate[i].SetActive(true);
            }
        }

        if (extraActivaterDelay > 0)
        {
            yield return new WaitForSeconds(extraActivaterDelay);
        }

        if (linkedActivaters != null)
        {
            for (int i = 0; i < linkedActivaters.Length; i++)
            {
                linkedActivaters[i].gameObject.SetActive(true);
            }
        }        

        if (OnActivated != null)
        {
            OnActivated();
        }
    }
}
