/*
 * Spawns short-lived sprites that drop from removed bubbles toward a floor line at y = -3 and
 * destroys them when done. The list overload spreads a batch across shuffled horizontal slots and
 * hands each bubble to the single-bubble overload, which chooses a sprite and motion by type:
 * color bubbles drift to their slot with iTween, while honeycomb, oil and plus bubbles fall
 * straight or burst in place with effect prefabs under LeanTween. Start must run before any fall,
 * since it fills the table color sprites come from. BeginFallingBuchaiku separately animates and
 * discards a FallingBuchaiku.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FallingNeko : MonoBehaviour
{
    /// <summary>
    /// Five sprite variants per color; one is chosen at random for each fall.
    /// </summary>
    public Sprite[] _fallingTextrueBlue = new Sprite[5];

    public Sprite[] _fallingTextrueGreen = new Sprite[5];

    public Sprite[] _fallingTextruePupple = new Sprite[5];

    public Sprite[] _fallingTextrueRed = new Sprite[5];

    public Sprite[] _fallingTextrueYellow = new Sprite[5];

    public Sprite _fallingTextrueBuchaiku;

    public Sprite _fallingTextrueHoneycomb;

    public Sprite _fallingTextrueOil;

    public GameObject _buchaikuExplosionEffect;
    public GameObject _oilExplosionEffect;
    public GameObject _honeycomExplosionEffect;
    public GameObject _plusDropEffect;

    /// <summary>
    /// Filled in Start in blue, green, purple, red, yellow order and indexed by the bubble's type
    /// value, so that order must match the first five BUBBLE_TYPE values.
    /// </summary>
    private List<Sprite[]> _spriteList = new List<Sprite[]>();
    /// <summary>
    /// Number of horizontal drop slots; slot i lands at x = -3.5 + i * 0.35.
    /// </summary>
    private const int DROP_VARIATION = 20;

    // Use this for initialization
    void Start()
    {
        GetSpriteList().Add(_fallingTextrueBlue);
        GetSpriteList().Add(_fallingTextrueGreen);
        GetSpriteList().Add(_fallingTextruePupple);
        GetSpriteList().Add(_fallingTextrueRed);
        GetSpriteList().Add(_fallingTextrueYellow);
    }

    // Update is called once per frame
    void Update()
    {
    }

    public void BeginFalling(List<Bubble> bubbles)
    {
        if (bubbles == null)
        {
            return;
        }
        List<int> indexList = new List<int>();
        for (int i = 0; i < DROP_VARIATION; i++)
        {
            indexList.Add(i);
        }
        //shuffle
        for (int i = 0; i < DROP_VARIATION; i++)
        {
            // Twenty random pair swaps of the slot list; a round where a equals b leaves the list
            // unchanged.
            int a = Random.Range(0, DROP_VARIATION);
            int b = Random.Range(0, DROP_VARIATION);
            if (a != b)
            {
                int tmp = indexList[a];
                indexList[a] = indexList[b];
                indexList[b] = tmp;
            }
        }

        for (int k = 0; k < bubbles.Count; k++)
        {
            // A bundle drops three pieces, each after re-rolling the bubble's own type to a random
            // color, using shuffled entries k, k+1 and k+2 wrapped by 20; e.g. k = 19 uses entries
            // 19, 0 and 1.
            if (bubbles[k].GetBubbleType() == BUBBLE_TYPE.BUNDLE)
            {
                for (int i = 0; i < 3; i++)
                {
                    bubbles[k].SetRandomType();
                    BeginFalling(bubbles[k], indexList[(k + i) % DROP_VARIATION]);
                }
            }
            else
            {
                // Bubble k takes the k-th shuffled slot, so in a batch of up to 20 non-bundle
                // bubbles no two share a slot.
                BeginFalling(bubbles[k], indexList[k % DROP_VARIATION]);
            }
        }
        if (bubbles.Count > 0)
        {
            // One sound plays per batch, chosen from three consecutive SFXType values starting at
            // FALLING_01.
            AudioPlayManager.GetSharedInstance().PlaySFX(SFXType.FALLING_01 + Random.Range(0, 3));
        }
    }

    public void BeginFallingBuchaiku(FallingBuchaiku buchaiku)
    {
        // Starts the show and fall animations, then squashes to 1.5, 0.5 and 1.2 at 0.1 s each,
        // snaps back to 1, waits 0.3 s and drops to y = -3 in 5/13 s before destroying the object.
        buchaiku.Play();
        LeanTween.scale(buchaiku.gameObject, Vector3.one * 1.5f, 0.1f).setOnComplete(() =>
        {
            LeanTween.scale(buchaiku.gameObject, Vector3.one * 0.5f, 0.1f).setOnComplete(() =>
            {
                LeanTween.scale(buchaiku.gameObject, Vector3.one * 1.2f, 0.1f).setOnComplete(() =>
                {
                    buchaiku.gameObject.transform.localScale = Vector3.one;
                    LeanTween.delayedCall(0.3f, () =>
                    {
                        LeanTween.moveY(buchaiku.gameObject, -3, 5f / 13f).setOnComplete(() =>
                        {
                            Destroy(buchaiku.gameObject);
                        });
                    });
                });
            });
        });
    }

    public void BeginFalling(Bubble bubble, int dropXIndex)
    {
        // Only color types (below RANDOM) and the six listed special types fall; every other type
        // returns here.
        if ((bubble.GetBubbleType() >= BUBBLE_TYPE.RANDOM) &&
            bubble.GetBubbleType() != BUBBLE_TYPE.BUCHAIKU &&
            bubble.GetBubbleType() != BUBBLE_TYPE.HONEYCOMB &&
            bubble.GetBubbleType() != BUBBLE_TYPE.OIL &&
            bubble.GetBubbleType() != BUBBLE_TYPE.PLUS_1 &&
            bubble.GetBubbleType() != BUBBLE_TYPE.PLUS_2 &&
            bubble.GetBubbleType() != BUBBLE_TYPE.PLUS_3)
        {
            return;
        }
        Sprite sprite = null;
        if (bubble.GetBubbleType() < BUBBLE_TYPE.RANDOM)
        {
            // Picks one of the five variants; Random.Range excludes 5.
            int index = Random.Range(0, 5);
            sprite = GetSpriteList()[(int)bubble.GetBubbleType()][index];
        }
        else if (bubble.GetBubbleType() == BUBBLE_TYPE.BUCHAIKU ||
                    bubble.GetBubbleType() == BUBBLE_TYPE.PLUS_1 ||
                    bubble.GetBubbleType() == BUBBLE_TYPE.PLUS_2 ||
                    bubble.GetBubbleType() == BUBBLE_TYPE.PLUS_3)
        {
            sprite = null;
        }
        else if (bubble.GetBubbleType() == BUBBLE_TYPE.OIL)
        {
            sprite = _fallingTextrueOil;
        }
        else
        {
            sprite = _fallingTextrueHoneycomb;
        }
        GameObject go = new GameObject();
        go.AddComponent<SpriteRenderer>().sprite = sprite;
        go.transform.parent = transform;
        go.transform.position = bubble.transform.position;
        go.transform.localScale = Vector3.one * 0.6f;
        // Buchaiku and plus types have no sprite, so the object is destroyed; Destroy runs at
        // frame end, so its position is still read below for the timing and effect placement.
        if (sprite == null)
        {
            Destroy(go);
        }

        if (bubble.GetBubbleType() >= BUBBLE_TYPE.RANDOM)
        {
            // Special types fall under their own grid column instead of a shuffled slot: column x
            // uses slot x + 1.
            dropXIndex = bubble.GetPositionIndex().x + 1;
        }
        // E.g. slot 10 gives x = 0 and slot 19 gives x = 3.15.
        float finalPositionX = -3.5f + dropXIndex * 0.35f;

        // Duration at 6 units per second: from (0, 3) to (0, -3) the distance is 6, so time = 1 s.
        float time = Vector3.Distance(go.transform.position, new Vector3(finalPositionX, -3)) / 6f;
        if (bubble.GetBubbleType() == BUBBLE_TYPE.BUCHAIKU)
        {
        }
        else if (bubble.GetBubbleType() == BUBBLE_TYPE.HONEYCOMB)
        {
            GameObject effect = Instantiate(_honeycomExplosionEffect, transform);
            effect.transform.position = go.transform.position;
            LeanTween.scale(go, Vector3.one * 1.5f, 0.1f).setOnComplete(() =>
            {
                LeanTween.scale(go, Vector3.one * 0.7f, 0.1f).setOnComplete(() =>
                {
                    LeanTween.scale(go, Vector3.one * 1.2f, 0.1f).setOnComplete(() =>
                    {
                        // Drops straight down in time / 1.5 and fades to half alpha over the last
                        // third of that drop; the effect is destroyed together with the sprite.
                        LeanTween.moveY(go, -3, time / 1.5f).setOnComplete(() =>
                        {
                            Destroy(go);
                            Destroy(effect);
                        });
                        LeanTween.delayedCall(time / 1.5f * 2 / 3, () =>
                        {
                            LeanTween.alpha(go, 0.5f, time / 1.5f * 1 / 3);
                        });
                    });
                });
            });
        }
        else if (bubble.GetBubbleType() == BUBBLE_TYPE.OIL)
        {
            GameObject effect = Instantiate(_oilExplosionEffect, transform);
            effect.transform.position = go.transform.position;
            go.transform.localScale = new Vector3(0.8f, 1.3f);
            // Ease-in cubic drop over time / 1.5; the effect outlives it and is removed at time *
            // 1.5, e.g. about 0.67 s and 1.5 s for time = 1.
            LeanTween.moveY(go, -3, time / 1.5f).setEaseInCubic().setOnComplete(() =>
            {
                Destroy(go);
            });
            LeanTween.delayedCall(time / 1.5f * 2 / 3, () =>
            {
                LeanTween.alpha(go, 0.5f, time / 1.5f * 1 / 3);
            });
            LeanTween.delayedCall(time * 1.5f, () =>
            {
                Destroy(effect);
            });
        }
        else if (bubble.GetBubbleType() == BUBBLE_TYPE.PLUS_1 ||
                    bubble.GetBubbleType() == BUBBLE_TYPE.PLUS_2 ||
                    bubble.GetBubbleType() == BUBBLE_TYPE.PLUS_3)
        {
            GameObject effect = Instantiate(_plusDropEffect, transform);
            effect.transform.position = go.transform.position;
            // Particle count grows with the plus level: 5, 10 or 20.
            int emission = 5;
            if (bubble.GetBubbleType() == BUBBLE_TYPE.PLUS_2)
            {
                emission = 10;
            }
            else if (bubble.GetBubbleType() == BUBBLE_TYPE.PLUS_3)
            {
                emission = 20;
            }
            effect.SetActive(false);
            // Burst at time 0 of emission particles, one cycle, 0.01 s interval, swapped in while
            // the effect is switched off and then switched back on.
            effect.GetComponentInChildren<ParticleSystem>().emission.SetBurst(0, new ParticleSystem.Burst(0, emission, 1, 0.01f));
            effect.SetActive(true);
            LeanTween.delayedCall(2, () =>
            {
                Destroy(effect);
            });
        }
        else
        {
            // Tilts by 20 degrees per unit of target x, e.g. x = -3.5 gives -70 degrees.
            go.transform.rotation = Quaternion.Euler(new Vector3(0, 0, finalPositionX * 20));
            Hashtable hash = new Hashtable();
            hash.Add("x", finalPositionX);
            hash.Add("y", -3);
            hash.Add("time", time);
            hash.Add("easetype", iTween.EaseType.easeOutSine);
            // iTween calls OnFallingEnd by name on this object with go as its argument, so that
            // method's name and parameter must keep matching.
            hash.Add("oncomplete", "OnFallingEnd");
            hash.Add("oncompletetarget", this.gameObject);
            hash.Add("oncompleteparams", go);
            iTween.MoveTo(go, hash);

            Hashtable hash2 = new Hashtable();
            hash2.Add("alpha", 0);
            // Fades out over the last 20 % of the fall while shrinking toward 0.9 over the first
            // 80 %.
            hash2.Add("time", time * 0.2f);
            hash2.Add("delay", time * 0.8f);
            iTween.FadeTo(go, hash2);
            iTween.ScaleTo(go, Vector3.one * 0.9f, time * 0.8f);
        }
    }

    public void OnFallingEnd(object obj)
    {
        // Receives the falling object passed as oncompleteparams.
        GameObject go = (GameObject)obj;
        Destroy(go);
    }

    private List<Sprite[]> GetSpriteList()
    {
        return _spriteList;
    }
}
