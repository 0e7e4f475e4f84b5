/*
 * Builds a tree of nodes, each wrapping an Activater; children register with their parent in Awake
 * and start hidden, with a line and particles pointing toward the parent. Activating a node shows
 * its children in a reset state and hides its siblings, so only one branch is open at a time.
 * Deactivating a node shows its siblings again if the parent is still active, and deactivates and
 * hides all of its descendants. OnActivated lets StarPuzzle detect the winning node.
 */
using UnityEngine;
using System.Collections.Generic;

public class StarNode : MonoBehaviour
{
    public event System.Action OnActivated;

    [SerializeField] public Activater activater;
    [SerializeField] private StarNode parentNode;

    [SerializeField] private LineRenderer line;
    [SerializeField] private ParticleSystem pfx;

    private List<StarNode> childNodes = new List<StarNode>();

    void Awake()
    {
        if (parentNode != null)
        {
            // childNodes is created when the field is initialised, so registering works even if
            // the parent's Awake has not run yet.
            parentNode.RegisterChild(this);

            gameObject.SetActive(false);
            line.enabled = true;
            line.SetPositions(new Vector3[] { transform.position, parentNode.transform.position });

            pfx.gameObject.SetActive(true);
            pfx.transform.LookAt(parentNode.transform.position);
            var main = pfx.main;
            // Particle lifetime grows with distance, one second per 10 units; for example, nodes
            // 25 units apart give 2.5 s.
            main.startLifetime = Vector3.Distance(transform.position, parentNode.transform.position) / 10;
        }
        else
        {
            line.enabled = false;
            pfx.gameObject.SetActive(false);
        }
    }

    public void RegisterChild(StarNode node)
    {
        childNodes.Add(node);
    }

    void OnEnable()
    {
        activater.OnActivated += Activated;
        activater.OnDeactivated += Deactivated;
    }

    void OnDisable()
    {
        activater.OnActivated -= Activated;
        activater.OnDeactivated -= Deactivated;
    }

    private void Activated()
    {
        for (int i = 0; i < childNodes.Count; i++)
        {
            childNodes[i].gameObject.SetActive(true);
            // Deactivate only acts on a child that was activated, so each child is reset before it
            // is shown again.
            childNodes[i].activater.Deactivate();
        }

        if (parentNode != null)
        {
            parentNode.SetStateOfSiblings(this, false);
        }

        if (OnActivated != null)
        {
            OnActivated();
        }
    }

    private void Deactivated()
    {
        // When the parent itself is being deactivated, its own TurnOffAllChildrenAndSelf hides
        // these siblings instead.
        if (parentNode != null && parentNode.activater.IsActivated)
        {
            parentNode.SetStateOfSiblings(this, true);
        }

        TurnOffAllChildrenAndSelf(true);
    }

    /// <summary>
    /// With top set, this node stays as it is and only its descendants are deactivated and hidden,
    /// deepest first.
    /// </summary>
    public void TurnOffAllChildrenAndSelf(bool top = false)
    {
        for (int i = 0; i < childNodes.Count; i++)
        {
            childNodes[i].TurnOffAllChildrenAndSelf();
        }
        if (!top)
        {
            // Deactivating an activated child raises that child's Deactivated handler, which walks
            // its own subtree as well.
            activater.Deactivate();
            gameObject.SetActive(false);
        }
    }

    public void SetStateOfSiblings(StarNode actor, bool state)
    {
        for (int i = 0; i < childNodes.Count; i++)
        {
            if (childNodes[i] != actor)
            {
                childNodes[i].gameObject.SetActive(state);
            }
        }
    }

    void OnDrawGizmos()
    {
        if (parentNode != null)
        {
            Gizmos.color = Color.yellow;
            Gizmos.DrawLine(transform.position, parentNode.transform.position);
        }
        if(childNodes != null)
        {
            for(int i = 0; i < childNodes.Count; i++)
            {
                if(childNodes[i] != null)
                {
                    Gizmos.color = Color.green;
                    Gizmos.DrawLine(transform.position, childNodes[i].transform.position);
                }
            }
        }
    }
}
