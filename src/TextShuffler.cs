/*
 * Cycles a TextMeshPro label through three rounds of random character corruption, then restores
 * its original text and pauses longer, forever. Awake caches the starting text, OnEnable starts
 * the coroutine, and the coroutine tracks its progress in mixes and lastMix. When useAudio is set,
 * a sound plays on any pass that changed the text.
 */
using System.Collections;
using TMPro;
using UnityEngine;

/// <summary>
/// Shuffles the text, then unshuffles to show the content. This loops infinitely, and plays audio.
/// </summary>
public class TextShuffler : MonoBehaviour
{
    private TextMeshPro tm;
    private string text;
    private string lastMix;
    /// <summary>
    /// Pass counter: 0 to 2 are shuffle passes and -1 is the restore pass. After reaching 3 it
    /// wraps to -1.
    /// </summary>
    private int mixes;
    [SerializeField] private bool useAudio = true;

    private string[] replacers = {"-", " ", "|"};

    void Awake()
    {
        tm = GetComponent<TextMeshPro>();
        text = tm.text;
    }

    void OnEnable()
    {
        StartCoroutine(ShuffleAsync());
    }

    private IEnumerator ShuffleAsync()
    {
        yield return null;
        yield return null;
        yield return null;

        while (true)
        {
            string newMix = string.Empty;

            bool wasMixed = false;

            // Passes 1 and 2 shuffle the previous result, so the corruption accumulates. Pass 0
            // and the restore pass start from the cached original.
            string parent = mixes > 0 ? lastMix : text;

            // Gets text and shuffles based on chance, then sets it and waits a little before looping again
            if (mixes > -1)
            {
                for (int i = 0; i < parent.Length; i++)
                {
                    if (Random.value < .77f)
                    {
                        newMix += parent[i];
                    }
                    else
                    {
                        // Each character is replaced with probability 0.23 × 0.35, about 8%, so a
                        // 50-character line loses roughly 4 characters. Newlines are kept so the
                        // line layout survives.
                        if (Random.value < .35f)
                        {
                            if (parent[i] != '\n')
                            {
                                newMix += replacers[Random.Range(0, replacers.Length)];
                                wasMixed = true;
                            }
                            else
                            {
                                newMix += parent[i];
                            }
                        }
                        else
                        {
                            newMix += parent[i];
                        }
                    }
                }

                // Only one leading and one trailing space are swapped for a dash.
                if (newMix.EndsWith(" "))
                {
                    newMix = newMix.Substring(0, newMix.Length - 1) + "-";
                }

                if (newMix.StartsWith(" "))
                {
                    newMix = "-" + newMix.Substring(1, newMix.Length - 1);
                }
            }
            // Reset back to normal before starting to shuffle over again
            else
            {
                newMix = parent;

                // Restoring counts as a change only when the label actually differs, so an
                // unchanged restore plays no sound.
                if (parent != tm.text)
                {
                    wasMixed = true;
                }
            }

            tm.text = newMix;

            if (wasMixed && useAudio)
            {
                AudioManager.Instance.PlaySound2D(Settings.TextSound, Random.Range(0.90f, 1.0f), Random.Range(0.9f, 1.1f));
            }

            lastMix = newMix;
            mixes++;

            // Restart the process
            if (mixes == 3)
            {
                mixes = -1;

                lastMix = string.Empty;

                yield return new WaitForSeconds(Random.Range(0.05f, 0.25f));
            }
            else
            {
                if (mixes == 0)
                {
                    yield return new WaitForSeconds(Random.Range(0.5f, 0.8f));
                }
            }

            yield return new WaitForSeconds(Random.Range(0.05f, 0.2f));
        }
    }
}
