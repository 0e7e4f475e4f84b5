/*
 * Runs the overall flow of the game. An intro camera plays, and after eleven seconds the intro
 * activator appears. Activations of the world activaters then drive two world timelines, and
 * clicking the final puzzle activater plays the ending. Every timeline switches clickBlock on, and
 * a coroutine switches it off again 0.1 s after the timeline's duration. Escape quits the
 * application.
 */
using UnityEngine;
using UnityEngine.Playables;

public class Game : MonoBehaviour
{
    [SerializeField] private GameObject introCam;
	
	[SerializeField] private Activater[] worldActivators;
    [SerializeField] private PlayableDirector worldAnimation1;
    [SerializeField] private PlayableDirector worldAnimation2;

    [SerializeField] private GameObject finalPuzzleButton;
    [SerializeField] private GameObject finalPuzzle;
    [SerializeField] private GameObject clickBlock;
    
    [SerializeField] private GameObject introActivator;
    [SerializeField] private GameObject introText;

    [SerializeField] private Activater finalPuzzleActivater;    
    [SerializeField] private PlayableDirector endingSequence;

    private int worldStage = 0;

    void Awake()
    {
        introCam.SetActive(true);
    }

    /// <summary>
    /// Start runs as a coroutine, so the intro text and clickBlock stay as they are for 11 s before
    /// the intro activator is shown.
    /// </summary>
    private System.Collections.IEnumerator Start()
    {
        yield return new WaitForSeconds(11f);

        introActivator.SetActive(true);
        introText.SetActive(false);

        clickBlock.SetActive(false);
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            Application.Quit();
        }
    }

    /// <summary>
    /// Waits for the timeline length plus the margin, then reopens clicking; after the second world
    /// stage it also reveals the final puzzle and its button.
    /// </summary>
    private System.Collections.IEnumerator EnsureClicking(double duration)
    {
        yield return new WaitForSeconds((float)duration);
        clickBlock.SetActive(false);

        if (worldStage == 2)
        {
            finalPuzzleButton.SetActive(true);
            finalPuzzle.SetActive(true);
        }
    }

    void OnEnable()
    {
        for (int i = 0; i < worldActivators.Length; i++)
        {
            worldActivators[i].OnActivated += WorldActivated;
        }

        finalPuzzleActivater.OnImmediateActivated += FinalPuzzleActivated;        
    }

    void OnDisable()
    {
        for (int i = 0; i < worldActivators.Length; i++)
        {
            worldActivators[i].OnActivated -= WorldActivated;
        }

        finalPuzzleActivater.OnImmediateActivated -= FinalPuzzleActivated;
    }

    private void FinalPuzzleActivated()
    {
        clickBlock.SetActive(true);
        endingSequence.Play();
        // Dropping any earlier EnsureClicking keeps it from switching clickBlock off partway
        // through this timeline.
        StopAllCoroutines();
        StartCoroutine(EnsureClicking(endingSequence.duration + 0.1f));
    }

    /// <summary>
    /// Any world activater advances the stage, so the stage counts activations, not which activater
    /// fired; after stage 2, further activations do nothing here.
    /// </summary>
    private void WorldActivated()
    {
        if(worldStage == 0)
        {
            clickBlock.SetActive(true);
            worldAnimation1.Play();
            StopAllCoroutines();
            StartCoroutine(EnsureClicking(worldAnimation1.duration + 0.1f));
            worldStage = 1;
        }
        else if (worldStage == 1)
        {
            clickBlock.SetActive(true);
            worldAnimation2.Play();
            worldStage = 2;
            StopAllCoroutines();
            StartCoroutine(EnsureClicking(worldAnimation2.duration + 0.1f));
        }
    }
}
