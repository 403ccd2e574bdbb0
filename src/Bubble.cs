/*
 * Holds one bubble's type, grid index and attachments (cloud and ice overlays, a plus count, a
 * bullet direction) and keeps its sprite in step with the type. Start applies per-type sorting,
 * transparency and collider changes, which differ depending on whether a PlayManager shared
 * instance exists. SetType is the one path that stores a type: it spawns the small bee child for
 * bee types and refreshes the sprite through UpdateTexture. Bullet bubbles keep a direction that
 * indexes rotation tables applied to the child GetBullet finds. Candidate next types are queued by
 * AddNextBubbleType and drawn once by GetNextBubbleType.
 */
using System.Collections.Generic;
using UnityEngine;
using Spine.Unity;

public class Bubble : MonoBehaviour
{
    public BUBBLE_TYPE _bubbleType;
    public Sprite[] _textures;
    public GameObject _smallBee;
    /// <summary>
    /// Overlay bubble parented under this one by AddCloud; null when there is none.
    /// </summary>
    private Bubble _cloud;
    /// <summary>
    /// Overlay bubble parented under this one by AddIce; null when there is none.
    /// </summary>
    private Bubble _ice;
    private int _plusCount;
    private BULLET_DIRECTION _bulletDirectionIndex;

    /// <summary>
    /// SetPositionIndex copies into this same instance instead of replacing it, so a Point returned
    /// by GetPositionIndex reflects later moves.
    /// </summary>
    public Point _pt = new Point();
    /// <summary>
    /// Duplicates are kept, so a type queued twice has twice the chance in GetNextBubbleType.
    /// </summary>
    private List<BUBBLE_TYPE> _nextBubbleType = new List<BUBBLE_TYPE>();

    void Start()
    {
        if (GetBubbleType() == BUBBLE_TYPE.HONEYCOMB)
        {
            gameObject.GetComponent<SpriteRenderer>().sortingOrder = 1;
        }
        else if (GetBubbleType() == BUBBLE_TYPE.CLOUD)
        {
            if (PlayManager.GetSharedInstance() == null)
            {
                gameObject.GetComponent<SpriteRenderer>().color = new Color(1, 1, 1, 0.75f);
            }
            Destroy(gameObject.GetComponent<CircleCollider2D>());
        }
        else if (GetBubbleType() == BUBBLE_TYPE.QUESTION_BOX)
        {
            gameObject.GetComponent<SpriteRenderer>().sortingOrder = 1;
        }
        // Destroy takes effect at the end of the frame, so a cloud's collider is still found here
        // and gets its radius set before it disappears.
        if (PlayManager.GetSharedInstance() != null && gameObject.GetComponent<CircleCollider2D>() != null)
        {
            gameObject.GetComponent<CircleCollider2D>().radius = PlayManager.GetSharedInstance().GetBubbleRadius();
            if (GetBubbleType() == BUBBLE_TYPE.QUESTION_BOX)
            {
                Destroy(gameObject.GetComponent<CircleCollider2D>());
            }
        }
        // Re-applies the inspector-set type through SetType, which loads the sprite and, for bee
        // types, spawns the small bee child.
        SetType(GetBubbleType());
    }

    // Update is called once per frame
    void Update()
    {
    }

    public void AddCloud(Bubble bubble)
    {
        bubble.name = "cloud";
        bubble.GetComponent<SpriteRenderer>().sortingOrder = 5;
        bubble.transform.parent = transform;
        _cloud = bubble;
    }

    public Bubble GetCloud()
    {
        return _cloud;
    }

    public void DestroyCloud()
    {
        // Requires a cloud to be attached; the field is cleared so GetCloud reports none
        // afterwards.
        Destroy(_cloud.gameObject);
        _cloud = null;
    }

    public void AddIce(Bubble bubble)
    {
        bubble.name = "ice";
        // Ice sorts at 10, above the cloud's 5, so ice draws over a cloud on the same bubble.
        bubble.GetComponent<SpriteRenderer>().sortingOrder = 10;
        bubble.transform.parent = transform;
        _ice = bubble;
    }

    public Bubble GetIce()
    {
        return _ice;
    }

    public void DestroyIce()
    {
        // Requires ice to be attached; the field is cleared so GetIce reports none afterwards.
        Destroy(_ice.gameObject);
        _ice = null;
    }

    public void SetPlusCount(int count)
    {
        _plusCount = count;
    }

    public int GetPlusCount()
    {
        return _plusCount;
    }

    public void SetRandomType()
    {
        // The int overload of Random.Range excludes its upper bound, so this yields type values 0
        // to 4.
        SetType((BUBBLE_TYPE)Random.Range(0, 5));
    }

    public void SetType(int type)
    {
        SetType((BUBBLE_TYPE)type);
    }

    public void SetType(BUBBLE_TYPE type)
    {
        _bubbleType = type;

        if (type == BUBBLE_TYPE.BEE_BLUE ||
            type == BUBBLE_TYPE.BEE_GREEN ||
            type == BUBBLE_TYPE.BEE_PUPPLE ||
            type == BUBBLE_TYPE.BEE_RED ||
            type == BUBBLE_TYPE.BEE_YELLOW)
        {
            GameObject go = Instantiate(_smallBee, transform);
            go.transform.localPosition = Vector3.zero;
        }
        UpdateTexture();
    }

    private void UpdateTexture()
    {
        // The type value indexes _textures directly, so the array needs an entry for every type
        // value in use.
        GetComponent<SpriteRenderer>().sprite = _textures[(int)GetBubbleType()];
        if (GetBubbleType() == BUBBLE_TYPE.RANDOM)
        {
            GetComponent<SpriteRenderer>().color = Color.blue;
        }
        else if (GetBubbleType() == BUBBLE_TYPE.REMOVE)
        {
            GetComponent<SpriteRenderer>().color = Color.green;
        }
        else if (GetBubbleType() == BUBBLE_TYPE.BUCHAIKU)
        {
            GetComponent<SpriteRenderer>().sortingOrder = 1;
        }
        // Only with a PlayManager instance present are bullet types left without a sprite;
        // elsewhere they keep the one set above.
        if (PlayManager.GetSharedInstance() != null)
        {
            if (GetBubbleType() == BUBBLE_TYPE.BULLET_LEFT || GetBubbleType() == BUBBLE_TYPE.BULLET_RIGHT)
            {
                GetComponent<SpriteRenderer>().sprite = null;
            }
        }
    }

    public BUBBLE_TYPE GetBubbleType()
    {
        return _bubbleType;
    }

    public Color GetColor()
    {
        // Only type values 0 to 6 have an entry; the table is rebuilt on each call.
        Color[] colors = new Color[] { Color.blue, Color.green, Color.red, Color.black, Color.white, Color.magenta, Color.gray };
        return colors[(int)GetBubbleType()];
    }

    public void SetPositionIndex(int x, int y)
    {
        SetPositionIndex(new Point(x, y));
    }

    public void SetPositionIndex(Point pt)
    {
        _pt.x = pt.x;
        _pt.y = pt.y;
        if (gameObject != null)
        {
            // Names the object by grid index, e.g. (3, 5) becomes "3-5".
            gameObject.name = pt.x + "-" + pt.y;
        }
    }

    private bool EqualPositionIndex(Point pt)
    {
        return pt.x == _pt.x && pt.y == _pt.y;
    }

    public Point GetPositionIndex()
    {
        return _pt;
    }

    public void AddNextBubbleType(BUBBLE_TYPE type)
    {
        _nextBubbleType.Add(type);
    }

    public BUBBLE_TYPE GetNextBubbleType()
    {
        BUBBLE_TYPE type = BUBBLE_TYPE.OIL;
        if (_nextBubbleType.Count > 0)
        {
            // Picks one queued entry uniformly, e.g. [RED, RED, BLUE] gives RED a 2/3 chance, then
            // empties the queue so the next call falls back to OIL.
            type = _nextBubbleType[Random.Range(0, _nextBubbleType.Count)];
            _nextBubbleType.Clear();
        }
        return type;
    }

    public void SetRandomBulletDirection()
    {
        // Gives 0 to 2; BULLET_RIGHT adds 3, so left bullets take directions 0 to 2 and right
        // bullets 3 to 5, matching the six-entry rotation tables.
        int randomDirection = Random.Range(0, 3);
        int extra = (GetBubbleType() == BUBBLE_TYPE.BULLET_RIGHT) ? 3 : 0;
        SetBulletDirection((BULLET_DIRECTION)(randomDirection + extra));
    }

    public void ChangeBulletDirection()
    {
        // Steps to the next direction, wrapping SEVEN to ELEVEN and FIVE to TWO; the result
        // indexes rotations below, so it must stay within 0 to 5.
        if (_bulletDirectionIndex == BULLET_DIRECTION.SEVEN)
        {
            _bulletDirectionIndex = BULLET_DIRECTION.ELEVEN;
        }
        else if (_bulletDirectionIndex == BULLET_DIRECTION.FIVE)
        {
            _bulletDirectionIndex = BULLET_DIRECTION.TWO;
        }
        else
        {
            _bulletDirectionIndex++;
        }
        int[] rotations = { -85, -25, 30, -150, 155, 95 };

        // Pulse: grows to 1.2 over 0.1 s, holds 0.1 s, shrinks back over 0.1 s, while the rotation
        // below runs over the same 0.3 s.
        LeanTween.scale(GetBullet(), Vector3.one * 1.2f, 0.1f).setOnComplete(() =>
        {
            LeanTween.delayedCall(0.1f, () =>
            {
                LeanTween.scale(GetBullet(), Vector3.one, 0.1f);
            });
        });

        LeanTween.rotate(GetBullet(), new Vector3(0, 0, rotations[(int)_bulletDirectionIndex]), 0.3f);
    }

    public void SetBulletDirection(BULLET_DIRECTION direction)
    {
        _bulletDirectionIndex = direction;
        int[] rotations = { -80, -25, 20, -150, 155, 100 };
        GameObject bullet = GetBullet();
        // Snaps rotation and scale at once, unlike ChangeBulletDirection, which tweens; GetBullet
        // must not return null, so call this only on bullet types.
        bullet.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, rotations[(int)direction]));
        bullet.transform.localScale = Vector3.one;
    }

    public BULLET_DIRECTION GetBulletDirection()
    {
        return _bulletDirectionIndex;
    }

    public GameObject GetBullet()
    {
        if (GetBubbleType() == BUBBLE_TYPE.BULLET_LEFT || GetBubbleType() == BUBBLE_TYPE.BULLET_RIGHT)
        {
            // The bullet is found by path under the instantiated idle effect child, so that child
            // hierarchy must exist under these names.
            Transform trans = transform.transform.Find("Fx_Bullet_Idle(Clone)/Set/Bullet");
            return trans.gameObject;
        }
        return null;
    }
}
