/*
 * Flies a shot bubble along a precomputed ray path, snaps it into the board grid when it hits a
 * bubble or the roof, and then resolves what the landing sets off: colour matches, item bombs,
 * special neighbours and the cascades that follow. A ShotBubble overload stores the direction and
 * ray segments and raises the moving flag; Update then calls MoveWithShotRayResult each frame
 * until the last segment is used up. Most outcomes feed ProcessMatching, which destroys a list,
 * works out which bubbles lost their hold and drop, and hands off to ProcessAfterMatching. That
 * step chains the bee, ninja, bullet and empty follow-ups through callbacks and calls
 * ProcessMatching again on any new list, or PushBubble when nothing is left. The seed bubble,
 * combo flag, pending bundle and extra drop points are shared fields that carry state across these
 * delayed and asynchronous steps.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MoveCollisionProcess : MonoBehaviour {
    private enum COLLISION_TYPE {
        NONE,
        ROOF,
        BUBBLE
    }

    /// <summary>
    /// Unit travel direction of the shot bubble. It is multiplied by SPEED and the frame time each
    /// frame, and replaced by the next segment's newDirection whenever a ray segment is reached.
    /// </summary>
    private	 Vector2 _direction = Vector2.zero;
    /// <summary>
    /// Travel speed in world units per second. At 60 frames per second one frame moves 13 / 60 ≈
    /// 0.217 units.
    /// </summary>
    private	 const float SPEED = 13;
    private	 const int MIN_LANE_INDEX = 0;
    /// <summary>
    /// Highest valid column index. Every bounds check rejects x &lt; 0 or x &gt; 18, so columns 0
    /// to 18 are addressable.
    /// </summary>
    private	 const int MAX_LANE_INDEX = 18;
    /// <summary>
    /// Gate for Update. It is raised by both ShotBubble overloads and lowered once the final ray
    /// segment has been reached, before any matching starts.
    /// </summary>
    private bool _isMoving = false;

    /// <summary>
    /// The bubble that last landed, or null after a water bomb. Neighbour scans in later chain
    /// rounds still use it.
    /// </summary>
    private Bubble _seedBubble = null;
    /// <summary>
    /// Remaining ray segments of the current flight, held as the caller's list and consumed in
    /// place from the front as each segment is reached.
    /// </summary>
    private List<ShotRayResult> _shotRayResults = null;

    private float _prevHitDistance = 0;
    /// <summary>
    /// Combo flag handed to CountingBubble. The list overload of ShotBubble sets it true, and
    /// bombs, dust clears and the end of each ProcessMatching round set it false, so later cascade
    /// rounds score without combo.
    /// </summary>
    private bool _withCombo = false;

    /// <summary>
    /// Grid positions of bubbles removed outside the main matched list (ninjas, bullets, nearby
    /// dust). Their neighbours must also be checked for dropping. The next drop calculation that
    /// reads this list clears it.
    /// </summary>
    private List<Point> _extraCalculateDropPoints = new List<Point>();

    /// <summary>
    /// A BUNDLE bubble found next to the landed bubble, kept so that the ninja or bullet callbacks
    /// or ProcessAfterMatching can still add it to a round. It is set back to null once used.
    /// </summary>
    private Bubble _bundle = null;

    void Start () {
    }
	
	/// <summary>
	/// Advances the flying bubble once per frame while a shot is active.
	/// </summary>
	void Update () {
		if(IsMoving()) {
            MoveWithShotRayResult();
		}
    }

	/// <summary>
	/// Starts a flight along ray results computed elsewhere. The list must hold at least one entry,
	/// because its first segment supplies the initial direction. The list is stored as is and
	/// emptied during the flight.
	/// </summary>
	public void  ShotBubble (List<ShotRayResult> results)
	{

        this.SetDirection(results[0].newDirection);
        this.SetShotRayResult(results);
        this.SetIsMoving();
        this.SetPrevHitDistance(1000);

        // Only this overload turns combo scoring on, so the first match of this shot counts with
        // combo.
        this.SetWithCombo(true);
	}

    /// <summary>
    /// Clears a given set of bubbles with no shot landing. It strips unclearable types, sorts the
    /// rest by row and runs them through ProcessMatching after 0.4 s. An empty remainder still
    /// reaches ProcessMatching, which then just calls PushBubble.
    /// </summary>
    public void WaterBomb(List<Bubble> results)
    {
        // No bubble lands, so the last shot's bubble is no seed for this match.
        this.SetSeedBubble(null);
        // Iterates backwards so that RemoveAt does not shift entries that have not been visited
        // yet.
        for (var i = results.Count - 1; i >= 0; i--)
        {
            if (results[i].GetBubbleType() == BUBBLE_TYPE.BUCHAIKU
                || results[i].GetBubbleType() == BUBBLE_TYPE.QUESTION_BOX
                || results[i].GetBubbleType() == BUBBLE_TYPE.QUESTION_BOX_CHILD)
            {
                results.RemoveAt(i);
            }
        }
        // Orders the bubbles by row index y, ascending. List.Sort is not stable, so bubbles on the
        // same row keep no fixed order.
        results.Sort((Bubble a, Bubble b) => {
            Point apt = a.GetPositionIndex();
            return apt.y.CompareTo(b.GetPositionIndex().y);
        });

        // Score is added only when something is left to clear. ProcessMatching with an empty list
        // just advances to the next bubble.
        LeanTween.delayedCall(0.4f, () => {
            if(results.Count > 0)
            {
                PlayManager.GetSharedInstance().GetMissionScoreProcess().AddIngameItemBombAndSkillShotScore();
            }
            this.ProcessMatching(results);
            
        });
        
        // Runs right away, before the delayed call, so this match scores without combo.
        this.SetWithCombo(false);
    }

    /// <summary>
    /// Rainbow item effect. For each of the six neighbours of the landed item it flood-fills the
    /// same-colour group that starts at that neighbour, then merges the groups. For example, an
    /// item at (6,4) seeds from (5,5), (7,5), (4,4), (8,4), (5,3) and (7,3); a red and a blue
    /// neighbour would pull in both whole groups.
    /// </summary>
    private void ProcessRainbowBomb()
    {
        List<Bubble> dropList = new List<Bubble>();

        BoardUnit[,] board = PlayManager.GetSharedInstance().GetBoardController().GetBoardArray();

        // The shot bubble has already been snapped to a grid cell by MoveWithShotRayResult, so its
        // position index is a valid board cell.
        Point shotPt = PlayManager.GetSharedInstance().GetBoardController().GetShotBubble().GetPositionIndex();
        List<Point> targetPtList = new List<Point>();
        targetPtList.Add(new Point(shotPt.x - 1, shotPt.y + 1));
        targetPtList.Add(new Point(shotPt.x + 1, shotPt.y + 1));
        targetPtList.Add(new Point(shotPt.x - 2, shotPt.y));
        targetPtList.Add(new Point(shotPt.x + 2, shotPt.y));
        targetPtList.Add(new Point(shotPt.x - 1, shotPt.y - 1));
        targetPtList.Add(new Point(shotPt.x + 1, shotPt.y - 1));

        int roofIndex = PlayManager.GetSharedInstance().GetBoardController().GetRoofIndex();
        int enableTopIndex = PlayManager.GetSharedInstance().GetUIController().GetEnableTopIndex();
        // Six is the number of neighbour offsets listed above.
        for (var i = 0; i < 6; i++)
        {
            Point explosionSeedPt = targetPtList[i];
            // Keeps only cells in columns 0 to 18, rows 0 up to both the roof row and the enabled
            // top row, that hold a bubble. A neighbour already taken by an earlier group is
            // skipped so the same group is not flooded twice.
            if (explosionSeedPt.x < 0 || explosionSeedPt.x > MAX_LANE_INDEX || explosionSeedPt.y < 0 || explosionSeedPt.y > roofIndex || explosionSeedPt.y > enableTopIndex || board[explosionSeedPt.x, explosionSeedPt.y].bubble == null
                || dropList.Exists(bb => bb == board[explosionSeedPt.x, explosionSeedPt.y].bubble ))
            {
                continue;
            }
            List<Bubble> explosionList = FindExplosionList(board[explosionSeedPt.x, explosionSeedPt.y].bubble);

            dropList.AddRange(explosionList);
        }

        // Removes BUCHAIKU and question box bubbles, which bombs never clear. The loop runs
        // backwards so RemoveAt is safe.
        for (var i = dropList.Count - 1; i >= 0; i--)
        {
            if(dropList[i].GetBubbleType() == BUBBLE_TYPE.BUCHAIKU
                || dropList[i].GetBubbleType() == BUBBLE_TYPE.QUESTION_BOX
                || dropList[i].GetBubbleType() == BUBBLE_TYPE.QUESTION_BOX_CHILD)
            {
                dropList.RemoveAt(i);
            }
        }


        if (dropList.Count > 0)
        {

            PlayManager.GetSharedInstance().GetMissionScoreProcess().AddIngameItemBombAndSkillShotScore();
            this.ProcessMatching(dropList);
            this.SetWithCombo(false);

        }
        else
        {
            // Nothing was hit. After half a second the board is told the bomb did nothing, and the
            // next bubble is loaded.
            LeanTween.delayedCall(0.5f, () =>
            {
                PlayManager.GetSharedInstance().GetBoardController().NothingSkillBomb();
                PlayManager.GetSharedInstance().GetBoardController().PushBubble();

            });
        }
    }

    /// <summary>
    /// Skill bomb effect. It clears single bubbles at eighteen fixed offsets around the landed
    /// bomb: the six direct neighbours plus the twelve cells two steps away, such as (x±4, y),
    /// (x±3, y±1) and (x, y±2). Unlike the rainbow item it does no flood fill, so colour groups
    /// beyond those cells stay.
    /// </summary>
    private void ProcessSkillBomb(Bubble colBubble)
    {
        // The combo flag is cleared before any scoring, so a bomb never scores as combo.
        this.SetWithCombo(false);
        List<Bubble> dropList = new List<Bubble>();

        int roofIndex = PlayManager.GetSharedInstance().GetBoardController().GetRoofIndex();
        int enableTopIndex = PlayManager.GetSharedInstance().GetUIController().GetEnableTopIndex();
        BoardUnit[,] board = PlayManager.GetSharedInstance().GetBoardController().GetBoardArray();

        Point shotPt = PlayManager.GetSharedInstance().GetBoardController().GetShotBubble().GetPositionIndex();
        List<Point> targetPtList = new List<Point>();
        targetPtList.Add(new Point(shotPt.x - 1, shotPt.y + 1));
        targetPtList.Add(new Point(shotPt.x + 1, shotPt.y + 1));
        targetPtList.Add(new Point(shotPt.x - 2, shotPt.y));
        targetPtList.Add(new Point(shotPt.x + 2, shotPt.y));
        targetPtList.Add(new Point(shotPt.x - 1, shotPt.y - 1));
        targetPtList.Add(new Point(shotPt.x + 1, shotPt.y - 1));
        targetPtList.Add(new Point(shotPt.x - 2, shotPt.y + 2));
        targetPtList.Add(new Point(shotPt.x, shotPt.y + 2));
        targetPtList.Add(new Point(shotPt.x + 2, shotPt.y + 2));
        targetPtList.Add(new Point(shotPt.x - 3, shotPt.y + 1));
        targetPtList.Add(new Point(shotPt.x + 3, shotPt.y + 1));
        targetPtList.Add(new Point(shotPt.x - 4, shotPt.y));
        targetPtList.Add(new Point(shotPt.x + 4, shotPt.y));
        targetPtList.Add(new Point(shotPt.x - 3, shotPt.y - 1));
        targetPtList.Add(new Point(shotPt.x + 3, shotPt.y - 1));
        targetPtList.Add(new Point(shotPt.x - 2, shotPt.y - 2));
        targetPtList.Add(new Point(shotPt.x, shotPt.y - 2));
        targetPtList.Add(new Point(shotPt.x + 2, shotPt.y - 2));
        for (var i = 0; i < targetPtList.Count; i++)
        {
            Point explosionSeedPt = targetPtList[i];
            // Same bounds and occupancy test as the rainbow bomb: columns 0 to 18, rows 0 up to
            // the lower of the roof and enabled top index.
            if (explosionSeedPt.x < 0 || explosionSeedPt.x > MAX_LANE_INDEX || explosionSeedPt.y < 0 || explosionSeedPt.y > roofIndex || explosionSeedPt.y > enableTopIndex || board[explosionSeedPt.x, explosionSeedPt.y].bubble == null)
            {
                continue;
            }

            dropList.Add(board[explosionSeedPt.x, explosionSeedPt.y].bubble);
        }
        for(var i = dropList.Count - 1; i >= 0; i--)
        {
            if(dropList[i].GetBubbleType() == BUBBLE_TYPE.BUCHAIKU
                || dropList[i].GetBubbleType() == BUBBLE_TYPE.QUESTION_BOX
                || dropList[i].GetBubbleType() == BUBBLE_TYPE.QUESTION_BOX_CHILD)
            {
                dropList.RemoveAt(i);
            }
        }

        // Score for the bomb is added whether or not any bubble was in range.
        PlayManager.GetSharedInstance().GetMissionScoreProcess().AddIngameItemBombAndSkillShotScore();
        if (dropList.Count > 0)
        {
            this.ProcessMatching(dropList);
        }
        else
        {
            List<Point> explosionPts = this.GetExplosionPointList(dropList);
            List<Bubble> fallDropList = this.CalculateDropBubbles(explosionPts);

            if (fallDropList != null && fallDropList.Count > 0)
            {
                
                //2020-03-17 dropBubble Score 전달
                PlayManager.GetSharedInstance().GetMissionScoreProcess().CountingBubble(dropList, fallDropList, this.GetWithCombo());
                PlayManager.GetSharedInstance().GetMissionScoreProcess().DropBubble(fallDropList);
                List<Point> fallPts = new List<Point>();
                if (fallDropList != null)
                {
                    for (int i = 0; i < fallDropList.Count; i++)
                    {
                        fallPts.Add(fallDropList[i].GetPositionIndex());
                    }
                }
                
                PlayManager.GetSharedInstance().GetBoardController().DropBubblesAtPoint(fallPts.ToArray());
            }

            // A longer 1.5 s wait than the other no-hit paths, before reporting that the bomb did
            // nothing and loading the next bubble.
            LeanTween.delayedCall(1.5f, () =>
            {
                PlayManager.GetSharedInstance().GetBoardController().NothingSkillBomb();
                PlayManager.GetSharedInstance().GetBoardController().PushBubble();
            });
        }
    }

    /// <summary>
    /// Same-colour item effect. It clears every bubble at or below the enabled top row that shares
    /// the hit bubble's colour family. A base colour (type up to PURPLE) takes only exact matches.
    /// A BONUS type takes the type nine below it, and a BOMB type takes itself and the type
    /// twenty-four below it. hitBubble is null unless the flight ended on a single bubble-hit
    /// segment, and a null or unclearable hit only waits and advances.
    /// </summary>
    private void ProcessSameSameBomb(Bubble colBubble)
    {
        this.SetWithCombo(false);
        if (colBubble != null && colBubble.GetBubbleType() != BUBBLE_TYPE.BUCHAIKU && colBubble.GetBubbleType() != BUBBLE_TYPE.QUESTION_BOX
            && colBubble.GetBubbleType() != BUBBLE_TYPE.QUESTION_BOX_CHILD)
        {
            int topIndex = PlayManager.GetSharedInstance().GetUIController().GetEnableTopIndex();
            List<Bubble> dropList = new List<Bubble>();
            // Scans the whole bubble array rather than a flood fill, so matching bubbles anywhere
            // on the board are taken, even if they are not connected.
            Bubble[] bubbles = PlayManager.GetSharedInstance().GetBoardController().GetBubbleArray();
            for (var j = 0; j < bubbles.Length; j++)
            {
                if (bubbles[j].GetPositionIndex().y <= topIndex)
                {
                    if ((colBubble.GetBubbleType() <= BUBBLE_TYPE.PURPLE && colBubble.GetBubbleType() == bubbles[j].GetBubbleType())
                        || ((colBubble.GetBubbleType() >= BUBBLE_TYPE.BONUS_BLUE && colBubble.GetBubbleType() <= BUBBLE_TYPE.BONUS_PURPLE)
                            && (colBubble.GetBubbleType() - 9) == bubbles[j].GetBubbleType())
                        || ((colBubble.GetBubbleType() >= BUBBLE_TYPE.BOMB_BLUE && colBubble.GetBubbleType() <= BUBBLE_TYPE.BOMB_PURPLE)
                            && (colBubble.GetBubbleType() == bubbles[j].GetBubbleType()
                            || (colBubble.GetBubbleType() - 24 == bubbles[j].GetBubbleType()))))
                    {

                        dropList.Add(bubbles[j]);
                    }
                }
            }

            // Hit bubbles above PURPLE are also added themselves, unless the scan already took them.
            if (colBubble.GetBubbleType() > BUBBLE_TYPE.PURPLE && !dropList.Exists(bb => bb == colBubble))
            {
                dropList.Add(colBubble);
            }

            if (dropList.Count > 0)
            {
                PlayManager.GetSharedInstance().GetMissionScoreProcess().AddIngameItemBombAndSkillShotScore();
                this.ProcessMatching(dropList);
            }
            else
            {
                // The hit bubble's colour matched nothing within the enabled rows.
                LeanTween.delayedCall(0.5f, () =>
                {
                    PlayManager.GetSharedInstance().GetBoardController().NothingSkillBomb();
                    PlayManager.GetSharedInstance().GetBoardController().PushBubble();
                });
            }
        }
        else
        {
            // No usable hit bubble: the flight did not end on a bubble, or it hit a type bombs
            // cannot clear.
            LeanTween.delayedCall(0.5f, () =>
            {
                PlayManager.GetSharedInstance().GetBoardController().NothingSkillBomb();
                PlayManager.GetSharedInstance().GetBoardController().PushBubble();

            });
        }
    }



    /// <summary>
    /// Moves the shot bubble one frame along the current ray segment. A segment is reached once the
    /// distance from its originPosition is at least its distanceWithPrev. For example, with
    /// distanceWithPrev 2.0 at 13 units per second and 1/60 s frames, it is reached on the tenth
    /// frame (2.0 / 0.217 ≈ 9.2). On the last segment, the landed bubble's type picks the bomb
    /// handler or normal matching.
    /// </summary>
    private void MoveWithShotRayResult()
    {
        List<ShotRayResult> results = this.GetShotRayResult();
        Bubble bubble = PlayManager.GetSharedInstance().GetBoardController().GetShotBubble();
        Vector2 direction = this.GetDirection();
        bubble.transform.position = (Vector2)bubble.transform.position + (direction * SPEED * Time.deltaTime);

        // Makes the flying bubble the seed for the neighbour scans (plus, bullet, ninja, dust)
        // that run after it lands.
        this.SetSeedBubble(bubble);

        // Remaining length of the segment minus the distance already covered. A value of zero or
        // below means the bubble reached or passed the hit point.
        if ((results[0].distanceWithPrev - Vector3.Distance(bubble.transform.position, results[0].originPosition)) <= 0)
        {
            // Clamps any overshoot back onto the exact hit point before the direction changes.
            bubble.transform.position = results[0].hitPosition;
            if (results.Count > 1)
            {
                this.SetDirection(results[1].newDirection);
            }
			NLOG.Nlog("MoveCollisionProcess", "MoveWithShotRayResult", "[SHOT] real collision type"+results[0].collisionType);
            // Only roof and bubble hits attach the bubble to the board. Here, other collision
            // types just switch to the next segment's direction.
            if (results[0].collisionType == SHOT_RAY_RESULT_COLLISION_TYPE.ROOF
                || results[0].collisionType == SHOT_RAY_RESULT_COLLISION_TYPE.BUBBLE)
            {
                // Snaps to the nearest board cell, then records that cell's index on the bubble so
                // the grid scans that follow can find it.
                BoardUnit unit = PlayManager.GetSharedInstance().GetBoardController().GetCloseBoardUnit(bubble.transform.position, true);
                bubble.transform.position = unit.position;
                bubble.SetPositionIndex(unit.point.x, unit.point.y);
                PlayManager.GetSharedInstance().GetBoardController().AttachBubbleAtFront(bubble);
                AudioPlayManager.GetSharedInstance().PlaySFX(SFXType.BUBBLE_STACK);
            } 



            Bubble hitBubble = null;
            // A hit bubble is read only when this is the sole remaining segment and it ended on a
            // bubble. The same-colour and skill bombs get null in every other case.
            if (results.Count == 1 && results[0].collisionType == SHOT_RAY_RESULT_COLLISION_TYPE.BUBBLE)
            {

                hitBubble = results[0].collider.GetComponent<Bubble>();
            }

            // Drops the reached segment so the next frame measures against the following one.
            results.RemoveAt(0);

            if (results.Count == 0)
            {

                // Movement stops before resolution starts, so Update does not keep moving the
                // bubble while the matching callbacks run.
                this.SetIsMoving(false);
                if (bubble.GetBubbleType() == BUBBLE_TYPE.INGAME_ITEM_RAINBOW)
                {
                    this.ProcessRainbowBomb();
                }
                else if (bubble.GetBubbleType() == BUBBLE_TYPE.INGAME_ITEM_SAMESAME)
                {
                    this.ProcessSameSameBomb(hitBubble);
                }else if(bubble.GetBubbleType() == BUBBLE_TYPE.SKILL_BOMB)
                {
                    this.ProcessSkillBomb(hitBubble);
                }
                else
                {
                    // Normal landing. It gathers the landed bubble's colour group, the cloud
                    // carriers on and around its cell, a neighbouring bundle, neighbouring plus
                    // bubbles and neighbouring ninjas. The outcome is decided in this order:
                    // ninja, bullet, a group of three or more, bundle, then clouds followed by
                    // nearby dust.
                    List<Bubble> exploredList = this.FindExplosionList(bubble);
                    List<Bubble> seedList = new List<Bubble>();
                    seedList.Add(bubble);
                    List<Bubble> cloudList = this.FindHasCloud(seedList);
     
                    
                    Bubble bundleBubble = this.FindBundleBubble(bubble);
                    List<Bubble> plus = this.FindPlus();
                    // Stored so that the ninja and bullet callbacks can still clear the bundle
                    // when nothing else remains.
                    _bundle = bundleBubble;

                    //explosion(Ninja)
                    List<Bubble> ninjaList = this.FindNinja();
                    // ProcessMatchingNinja returns true when it has taken over the resolution;
                    // false falls through to the bullet check.
                    if(ProcessMatchingNinja(ninjaList, exploredList, cloudList, plus) == false)
                    {
                        if(ProcessMatchingBullet(exploredList, cloudList, plus) == false)
                        {
                            // Three is the smallest group that clears. Landing next to two
                            // connected bubbles of the same colour gives a group of three, and the
                            // neighbouring plus bubbles join it.
                            if(exploredList.Count >= 3)
                            {
                                exploredList.AddRange(plus.ToArray());
                                this.ProcessMatching(exploredList);
        
                            }else if(bundleBubble != null)
                            {
                                // No colour match, but a bundle touches the landing spot. It is
                                // cleared together with any plus neighbours, and the field is
                                // reset so ProcessAfterMatching does not add it again.
                                List<Bubble> list = new List<Bubble>();
                                list.Add(bundleBubble);
                                list.AddRange(plus.ToArray());
                                this.ProcessMatching(list);
                                _bundle = null;
                            }else{
                                // Nothing matched. Clouds around the landing spot are handled
                                // first; then dust next to the landed bubble, or failing that the
                                // plus neighbours, is cleared.
                                PlayManager.GetSharedInstance().GetBoardController().ProcessMatchingCloud(cloudList, () => {

                                    List<Bubble> nearSeedList = new List<Bubble>();
                                    nearSeedList.Add(bubble);
                                    List<Bubble> nearDustList = this.FindNearDust(nearSeedList);
                                    if(nearDustList.Count > 0)
                                    {
                                        // Clearing dust does not score as combo.
                                        this.SetWithCombo(false);
                                        nearDustList.AddRange(plus.ToArray());
                                        this.ProcessMatching(nearDustList);
                                    }else if(plus.Count > 0){
                                        this.ProcessMatching(plus);
                                    }else{
                                        // The shot triggered nothing. After 0.3 s an empty count
                                        // with the combo flag set is recorded, and the next bubble
                                        // is loaded.
                                        LeanTween.delayedCall(0.3f,() =>
                                        {
                                            PlayManager.GetSharedInstance().GetMissionScoreProcess().CountingBubble(null, null, true);
                                            PlayManager.GetSharedInstance().GetBoardController().PushBubble();
                                        });
                                    }
                                });
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Finds EMPTY bubbles next to matched bubbles and queues a colour on each through
    /// AddNextBubbleType. The colour is the matched bubble's base type: BONUS-range types are
    /// lowered by nine and BOMB types by twenty-four. An empty touching several matched bubbles
    /// takes the colour of the first one in list order, because it is then skipped as already
    /// found. Matched bubbles are never treated as empties.
    /// </summary>
    private List<Bubble> FindEmpty(List<Bubble> matchingList)
    {
        List<Bubble> emptyList = new List<Bubble>();
        BoardUnit[,] board = PlayManager.GetSharedInstance().GetBoardController().GetBoardArray();
        int roofIndex = PlayManager.GetSharedInstance().GetBoardController().GetRoofIndex();
        int enableTopIndex = PlayManager.GetSharedInstance().GetUIController().GetEnableTopIndex();
        for (var i = 0; i < matchingList.Count; i++)
        {
            Point pt = matchingList[i].GetPositionIndex();
            List<Point> explorerList = new List<Point>();
            explorerList.Add(new Point(pt.x - 1, pt.y + 1));
            explorerList.Add(new Point(pt.x + 1, pt.y + 1));
            explorerList.Add(new Point(pt.x - 2, pt.y));
            explorerList.Add(new Point(pt.x + 2, pt.y));
            explorerList.Add(new Point(pt.x - 1, pt.y - 1));
            explorerList.Add(new Point(pt.x + 1, pt.y - 1));
            for (var j = 0; j < explorerList.Count; j++)
            {
                pt = explorerList[j];
                if (pt.x < 0 || pt.x > MAX_LANE_INDEX || pt.y < 0 || pt.y > roofIndex || pt.y > enableTopIndex
                    || board[pt.x, pt.y].bubble == null || board[pt.x, pt.y].bubble.GetBubbleType() != BUBBLE_TYPE.EMPTY
                    || emptyList.Exists(bb => bb == board[pt.x, pt.y].bubble) || matchingList.Exists(bb => bb == board[pt.x, pt.y].bubble))
                {
                    continue;
                }
                BUBBLE_TYPE nextType = matchingList[i].GetBubbleType();

                // The first range covers every type above PURPLE up to BONUS_PURPLE, and each is
                // lowered by nine.
                if(nextType > BUBBLE_TYPE.PURPLE && nextType <= BUBBLE_TYPE.BONUS_PURPLE)
                {
                    nextType = nextType - 9;
                }else if(nextType >= BUBBLE_TYPE.BOMB_BLUE && nextType <= BUBBLE_TYPE.BOMB_PURPLE){
                    nextType = nextType - 24;
                }
                board[pt.x, pt.y].bubble.AddNextBubbleType(nextType);
                
                emptyList.Add(board[pt.x, pt.y].bubble);
            }
        }

        return emptyList;
    }

    /// <summary>
    /// World positions of matched bonus-range bubbles (BONUS_BLUE up to, but not including, CLOUD).
    /// They are collected before destruction so the bee step still has the positions after the
    /// bubbles are gone.
    /// </summary>
    private List<Vector3> FindBeePositions(List<Bubble> matchingList)
    {
        List<Bubble> beeList = matchingList.FindAll(bb => bb.GetBubbleType() >= BUBBLE_TYPE.BONUS_BLUE && bb.GetBubbleType() < BUBBLE_TYPE.CLOUD);

        List<Vector3> list = new List<Vector3>();
        for(var i = 0; i < beeList.Count; i++)
        {
            list.Add(beeList[i].transform.position);
        }
        return list;
    }

    /// <summary>
    /// Same filter as FindBeePositions, but it returns the bubbles themselves.
    /// </summary>
    private List<Bubble> FindBee(List<Bubble> matchingList)
    {
        return matchingList.FindAll(bb => bb.GetBubbleType() >= BUBBLE_TYPE.BONUS_BLUE && bb.GetBubbleType() < BUBBLE_TYPE.CLOUD);
    }

    /// <summary>
    /// Bee step of the after-match chain. With no positions it reports null to endListener straight
    /// away. Otherwise ProcessBeeCat does the work and its added list is forwarded.
    /// </summary>
    private void ProcessMatchingBee(List<Vector3> beePositionList, List<Bubble> matchingList, List<Bubble> dropList, List<Bubble> ninjaList, Action<List<Bubble>> endListener)
    {
        if(beePositionList.Count == 0)
        {
            endListener(null);
            return;
        }


        PlayManager.GetSharedInstance().GetBoardController().ProcessBeeCat(beePositionList,
            matchingList, dropList, ninjaList, (List<Bubble> addList) => {
                endListener(addList);
        });
    }

    /// <summary>
    /// Collects PLUS_1, PLUS_2 and PLUS_3 bubbles among the six neighbours of the seed bubble. The
    /// seed must be set; this runs only on the normal landing path, after the flying bubble became
    /// the seed.
    /// </summary>
    private List<Bubble> FindPlus()
    {
        BoardUnit[,] board = PlayManager.GetSharedInstance().GetBoardController().GetBoardArray();
        int roofIndex = PlayManager.GetSharedInstance().GetBoardController().GetRoofIndex();
        int enableTopIndex = PlayManager.GetSharedInstance().GetUIController().GetEnableTopIndex();
        List<Bubble> plusList = new List<Bubble>();
        Point pt = this.GetSeedBubble().GetPositionIndex();
        List<Point> explorerList = new List<Point>();
        explorerList.Add(new Point(pt.x - 1, pt.y + 1));
        explorerList.Add(new Point(pt.x + 1, pt.y + 1));
        explorerList.Add(new Point(pt.x - 2, pt.y));
        explorerList.Add(new Point(pt.x + 2, pt.y));
        explorerList.Add(new Point(pt.x - 1, pt.y - 1));
        explorerList.Add(new Point(pt.x + 1, pt.y - 1));
        for (var j = 0; j < explorerList.Count; j++)
        {
            if (explorerList[j].x < 0 || explorerList[j].x > MAX_LANE_INDEX || explorerList[j].y < 0 || explorerList[j].y > roofIndex || explorerList[j].y > enableTopIndex
                || board[explorerList[j].x, explorerList[j].y].bubble == null)
            {
                continue;
            }
            Bubble bb = board[explorerList[j].x, explorerList[j].y].bubble;

            if (plusList.Exists(bubble => bubble == bb))
            {
                continue;
            }

            if (bb.GetBubbleType() == BUBBLE_TYPE.PLUS_1
                || bb.GetBubbleType() == BUBBLE_TYPE.PLUS_2
                || bb.GetBubbleType() == BUBBLE_TYPE.PLUS_3)
            {

                plusList.Add(bb);
            }
        }
        return plusList;
    }

    /// <summary>
    /// Collects BULLET_LEFT and BULLET_RIGHT bubbles next to the seed. It returns an empty list
    /// when there is no seed, as after a water bomb, so ProcessMatching can call it on every round.
    /// </summary>
    private List<Bubble> FindBullet()
    {
        BoardUnit[,] board = PlayManager.GetSharedInstance().GetBoardController().GetBoardArray();
        int roofIndex = PlayManager.GetSharedInstance().GetBoardController().GetRoofIndex();
        int enableTopIndex = PlayManager.GetSharedInstance().GetUIController().GetEnableTopIndex();
        List<Bubble> bulletList = new List<Bubble>();
        if (this.GetSeedBubble() == null)
        {
            return bulletList;
        }
        Point pt = this.GetSeedBubble().GetPositionIndex();
        List<Point> explorerList = new List<Point>();
        explorerList.Add(new Point(pt.x - 1, pt.y + 1));
        explorerList.Add(new Point(pt.x + 1, pt.y + 1));
        explorerList.Add(new Point(pt.x - 2, pt.y));
        explorerList.Add(new Point(pt.x + 2, pt.y));
        explorerList.Add(new Point(pt.x - 1, pt.y - 1));
        explorerList.Add(new Point(pt.x + 1, pt.y - 1));
        for (var j = 0; j < explorerList.Count; j++)
        {
            if (explorerList[j].x < 0 || explorerList[j].x > MAX_LANE_INDEX || explorerList[j].y < 0 || explorerList[j].y > roofIndex || explorerList[j].y > enableTopIndex
                || board[explorerList[j].x, explorerList[j].y].bubble == null)
            {
                continue;
            }
            Bubble bb = board[explorerList[j].x, explorerList[j].y].bubble;

            if (bulletList.Exists(bubble => bubble == bb))
            {
                continue;
            }

            if (bb.GetBubbleType() == BUBBLE_TYPE.BULLET_LEFT || bb.GetBubbleType() == BUBBLE_TYPE.BULLET_RIGHT)
            {

                bulletList.Add(bb);
            }
        }
        return bulletList;
    }

    /// <summary>
    /// Collects NINJA_BAMBOO and NINJA_DAGGER bubbles among the seed's six neighbours. Like
    /// FindPlus, it reads the seed without a null check.
    /// </summary>
    private List<Bubble> FindNinja()
    {
        BoardUnit[,] board = PlayManager.GetSharedInstance().GetBoardController().GetBoardArray();
        int roofIndex = PlayManager.GetSharedInstance().GetBoardController().GetRoofIndex();
        int enableTopIndex = PlayManager.GetSharedInstance().GetUIController().GetEnableTopIndex();
        List<Bubble> ninjaList = new List<Bubble>();
        Point pt = this.GetSeedBubble().GetPositionIndex();
        List<Point> explorerList = new List<Point>();
        explorerList.Add(new Point(pt.x - 1, pt.y + 1));
        explorerList.Add(new Point(pt.x + 1, pt.y + 1));
        explorerList.Add(new Point(pt.x - 2, pt.y));
        explorerList.Add(new Point(pt.x + 2, pt.y));
        explorerList.Add(new Point(pt.x - 1, pt.y - 1));
        explorerList.Add(new Point(pt.x + 1, pt.y - 1));
        for (var j = 0; j < explorerList.Count; j++)
        {
            if (explorerList[j].x < 0 || explorerList[j].x > MAX_LANE_INDEX || explorerList[j].y < 0 || explorerList[j].y > roofIndex || explorerList[j].y > enableTopIndex
                || board[explorerList[j].x, explorerList[j].y].bubble == null)
            {
                continue;
            }
            Bubble bb = board[explorerList[j].x, explorerList[j].y].bubble;

            if (ninjaList.Exists(bubble => bubble == bb))
            {
                continue;
            }

            if (bb.GetBubbleType() == BUBBLE_TYPE.NINJA_BAMBOO
                || bb.GetBubbleType() == BUBBLE_TYPE.NINJA_DAGGER)
            {

                ninjaList.Add(bb);
            }
        }
        return ninjaList;
    }

    /// <summary>
    /// Ninja step of the after-match chain, for ninjas that were inside a matched list. It records
    /// their cells for the later drop check, counts them without combo, lets ProcessNinja act, and
    /// forwards its result. With no ninjas it reports null at once.
    /// </summary>
    private void ProcessAfterMatchingNinja(List<Bubble> ninjaList, Action<List<Bubble>> endListener)
    {
        if(ninjaList.Count == 0)
        {
            endListener(null);
            return;
        }

        for(var i = 0; i < ninjaList.Count; i++)
        {
            this.GetExtraCalculateDropPoints().Add(ninjaList[i].GetPositionIndex());
        }

        PlayManager.GetSharedInstance().GetMissionScoreProcess().CountingBubble(ninjaList, null, false);

        PlayManager.GetSharedInstance().GetBoardController().ProcessNinja(ninjaList, (List<Bubble> addList) =>{
            endListener(addList);
        });
    }

    /// <summary>
    /// Bullet step of the after-match chain. It has the same shape as the ninja step: it records
    /// cells, counts without combo, runs ProcessBullet and forwards its list, or reports null when
    /// there are no bullets.
    /// </summary>
    private void ProcessAfterMatchingBullet(List<Bubble> bulletList, Action<List<Bubble>> endListener)
    {
        if(bulletList.Count == 0)
        {
            endListener(null);
            return;
        }

        for(var i = 0; i < bulletList.Count; i++)
        {
            this.GetExtraCalculateDropPoints().Add(bulletList[i].GetPositionIndex());
        }


        PlayManager.GetSharedInstance().GetMissionScoreProcess().CountingBubble(bulletList, null, false);

        PlayManager.GetSharedInstance().GetBoardController().ProcessBullet(bulletList, (List<Bubble> addList) =>{
            endListener(addList);
        });

    }

    /// <summary>
    /// Handles bullets next to the landed bubble in place of a normal match. It returns false when
    /// there are none, so the caller falls through. Otherwise the bullets are counted and recorded,
    /// clouds are resolved, and ProcessBullet fires. Its returned bubbles, the plus neighbours and
    /// the colour group are then cleared together.
    /// </summary>
    private bool ProcessMatchingBullet(List<Bubble> matchingList, List<Bubble> cloudList, List<Bubble> plus)
    {
        
        List<Bubble> bulletList = this.FindBullet();
        if(bulletList.Count == 0)
        {
            return false;
        }
        PlayManager.GetSharedInstance().GetMissionScoreProcess().CountingBubble(bulletList, null, false);
        for (var i = 0; i < bulletList.Count; i++)
        {
            this.GetExtraCalculateDropPoints().Add(bulletList[i].GetPositionIndex());            
        }
        
        PlayManager.GetSharedInstance().GetBoardController().ProcessMatchingCloud(cloudList, () => {
            PlayManager.GetSharedInstance().GetBoardController().ProcessBullet(bulletList, (List<Bubble> addList) =>{

                    // A group under three does not clear, so it is emptied and contributes
                    // nothing.
                    if (matchingList.Count < 3)
                    {
                        matchingList.Clear();
                    }

                    addList.AddRange(plus.ToArray());
                    for (var i = 0; i < addList.Count; i++)
                    {
                        if (matchingList.Exists(bb => bb = addList[i]))
                        {
                            matchingList.Remove(addList[i]);
                        }
                    }
                    // The combined list holds the bullet results and the plus bubbles, plus the
                    // colour group when it had at least three members.
                    addList.AddRange(matchingList);

                    if (addList.Count != 0)
                    {
                        ProcessMatching(addList);
                    }
                    else if(_bundle != null)
                    {
                        List<Bubble> matching = new List<Bubble>();
                        matching.Add(_bundle);
                        this.ProcessMatching(matching);
                        _bundle = null;
                    }
                    else
                    {
                        
                        // Nothing cleared. Only the bullet cells recorded above are checked for
                        // bubbles that lost their hold; those fall, are scored, and the next
                        // bubble is loaded.
                        List<Point> explosionPointList = new List<Point>();
                        if (GetExtraCalculateDropPoints().Count > 0)
                        {
                            explosionPointList.AddRange(this.GetExtraCalculateDropPoints());
                            GetExtraCalculateDropPoints().Clear();
                        }
                        List<Bubble> dropList = this.CalculateDropBubbles(explosionPointList);
                        List<Point> dropPoints = new List<Point>();
                        if(dropList != null)
                        {
                            for(var i = 0; i < dropList.Count; i++)
                            {
                                dropPoints.Add(dropList[i].GetPositionIndex());
                            }
                        }
                        PlayManager.GetSharedInstance().GetMissionScoreProcess().CountingBubble(null, dropList, this.GetWithCombo());
                        PlayManager.GetSharedInstance().GetMissionScoreProcess().DropBubble(dropList);
                        PlayManager.GetSharedInstance().GetBoardController().DropBubblesAtPoint(dropPoints.ToArray());

                        PlayManager.GetSharedInstance().GetFallingNeko().BeginFalling(dropList);
                    PlayManager.GetSharedInstance().GetBoardController().PushBubble();
                        
                    }
            });
        });
        
        return true;
    }

    /// <summary>
    /// The ninja counterpart of ProcessMatchingBullet, and the first check on a normal landing.
    /// Neighbouring ninjas are counted without combo and their cells recorded. After clouds
    /// resolve, ProcessNinja runs, and its returned bubbles, the plus neighbours and a group of
    /// three or more go through ProcessMatching. It returns false when there are no ninja
    /// neighbours.
    /// </summary>
    private bool ProcessMatchingNinja(List<Bubble> ninjaList, List<Bubble> matchingList, List<Bubble> cloudList, List<Bubble> plus)
    {
        if(ninjaList.Count > 0)
        {

            PlayManager.GetSharedInstance().GetMissionScoreProcess().CountingBubble(ninjaList, null, false);
            for(var i = 0; i < ninjaList.Count; i++)
            {
                this.GetExtraCalculateDropPoints().Add(ninjaList[i].GetPositionIndex());
            }

            PlayManager.GetSharedInstance().GetBoardController().ProcessMatchingCloud(cloudList, () => {
                PlayManager.GetSharedInstance().GetBoardController().ProcessNinja(ninjaList, (List<Bubble> addList) =>{

                    if (matchingList.Count < 3)
                    {
                        matchingList.Clear();
                    }

                    addList.AddRange(plus.ToArray());
                    for (var i = 0; i < addList.Count; i++)
                    {
                        if (matchingList.Exists(bb => bb = addList[i]))
                        {
                            matchingList.Remove(addList[i]);
                        }
                    }
                    addList.AddRange(matchingList);

                    if (addList.Count != 0)
                    {
                        ProcessMatching(addList);
                    }
                    else if(_bundle != null)
                    {
                        List<Bubble> matching = new List<Bubble>();
                        matching.Add(_bundle);
                        this.ProcessMatching(matching);
                        _bundle = null;
                    }
                    else
                    {
                        
                        // Drop check limited to the recorded ninja cells, used when nothing else
                        // is left to clear.
                        List<Point> explosionPointList = new List<Point>();
                        if (GetExtraCalculateDropPoints().Count > 0)
                        {
                            explosionPointList.AddRange(this.GetExtraCalculateDropPoints());
                            GetExtraCalculateDropPoints().Clear();
                        }
                        List<Bubble> dropList = this.CalculateDropBubbles(explosionPointList);

                        List<Point> dropPoints = new List<Point>();
                        if(dropList != null)
                        {
                            for(var i = 0; i < dropList.Count; i++)
                            {
                                dropPoints.Add(dropList[i].GetPositionIndex());
                            }
                        }
                        PlayManager.GetSharedInstance().GetMissionScoreProcess().CountingBubble(null, dropList, this.GetWithCombo());
                        PlayManager.GetSharedInstance().GetMissionScoreProcess().DropBubble(dropList);
                        PlayManager.GetSharedInstance().GetBoardController().DropBubblesAtPoint(dropPoints.ToArray());
                        PlayManager.GetSharedInstance().GetFallingNeko().BeginFalling(dropList);
                    PlayManager.GetSharedInstance().GetBoardController().PushBubble();
                    }
                });
            });

            return true;
        }

        return false;
    }

    /// <summary>
    /// Empty step of the after-match chain. Empties that are falling in this round are discarded.
    /// ProcessEmpty colours the rest, and each recoloured empty's group is flood-filled; groups of
    /// three or more go to endListener. With no empties left it reports null at once.
    /// </summary>
    private void ProcessMatchingEmpty(List<Bubble> emptyList, List<Bubble> matchingList, List<Bubble> dropList, Action<List<Bubble>> endListener = null)
    {
        for(var i = emptyList.Count - 1; i >= 0; i--)
        {
            if(dropList != null && dropList.Exists(bb => bb == emptyList[i]))
            {
                emptyList.RemoveAt(i);
            }
        }

        if (emptyList.Count == 0)
        {
            endListener(null);
            return;
        }
		
        PlayManager.GetSharedInstance().GetBoardController().ProcessEmpty(emptyList, () => {

            

            List<Bubble> emptyNextList = new List<Bubble>();
            for (var i = 0; i < emptyList.Count; i++)
            {

                List<Bubble> group = this.FindExplosionList(emptyList[i]);
                // The flood adds its start first, so group[0] is the empty itself. An empty
                // already pulled in by an earlier group is skipped, which keeps that group from
                // being added twice.
                if (group.Count >= 3 && !emptyNextList.Exists(bb => bb == group[0]))
                {                    
                    emptyNextList.AddRange(group);
                }
            }

            endListener(emptyNextList);
        });

    }
    /// <summary>
    /// Finds DUST bubbles next to any seed and takes each one's whole dust group from
    /// FindExplosionList. Seeds and already-found bubbles are left out. Null seeds are skipped,
    /// which covers the water bomb case where the seed is cleared.
    /// </summary>
    private List<Bubble>  FindNearDust(List<Bubble> seedList)
    {
        List<Bubble> dustList = new List<Bubble>();
        int roofIndex = PlayManager.GetSharedInstance().GetBoardController().GetRoofIndex();
        int enableTopIndex = PlayManager.GetSharedInstance().GetUIController().GetEnableTopIndex();
        BoardUnit[,] board = PlayManager.GetSharedInstance().GetBoardController().GetBoardArray();
        for (var i = 0; i < seedList.Count; i++)
        {
            if (seedList[i] == null)
            {
                continue;
            }
            Point pt = seedList[i].GetPositionIndex();

            List<Point> explorerList = new List<Point>();
            explorerList.Add(new Point(pt.x - 1, pt.y + 1));
            explorerList.Add(new Point(pt.x + 1, pt.y + 1));
            explorerList.Add(new Point(pt.x - 2, pt.y));
            explorerList.Add(new Point(pt.x + 2, pt.y));
            explorerList.Add(new Point(pt.x - 1, pt.y - 1));
            explorerList.Add(new Point(pt.x + 1, pt.y - 1));

            for (var j = 0; j < explorerList.Count; j++)
            {
                if (explorerList[j].x < 0 || explorerList[j].x > MAX_LANE_INDEX || explorerList[j].y < 0 || explorerList[j].y > roofIndex || explorerList[j].y > enableTopIndex
                    || board[explorerList[j].x, explorerList[j].y].bubble == null || board[explorerList[j].x, explorerList[j].y].bubble.GetBubbleType() != BUBBLE_TYPE.DUST)
                {
                    continue;
                }

                
                List<Bubble> chain =  this.FindExplosionList(board[explorerList[j].x, explorerList[j].y].bubble);
                for(var k = 0; k < chain.Count; k++)
                {
                    if (!dustList.Exists(bb => bb == chain[k]) && !seedList.Exists(bb => bb == chain[k]))
                    {
                        dustList.Add(chain[k]);
                    }
                }
            }
        }
        return dustList;
    }

    /// <summary>
    /// Returns the first BUNDLE bubble among the six neighbours, checked in the order listed, or
    /// null if there is none.
    /// </summary>
    private Bubble FindBundleBubble(Bubble seed)
    {
        BoardUnit[,] board = PlayManager.GetSharedInstance().GetBoardController().GetBoardArray();
        int roofIndex = PlayManager.GetSharedInstance().GetBoardController().GetRoofIndex();
        int enableTopIndex = PlayManager.GetSharedInstance().GetUIController().GetEnableTopIndex();

        Point pt = seed.GetPositionIndex();
        List<Point> explorerList = new List<Point>();
        explorerList.Add(new Point(pt.x - 1, pt.y + 1));
        explorerList.Add(new Point(pt.x + 1, pt.y + 1));
        explorerList.Add(new Point(pt.x - 2, pt.y));
        explorerList.Add(new Point(pt.x + 2, pt.y));
        explorerList.Add(new Point(pt.x - 1, pt.y - 1));
        explorerList.Add(new Point(pt.x + 1, pt.y - 1));

        for (var i = 0; i < explorerList.Count; i++)
        {
            if (explorerList[i].x < 0 || explorerList[i].x > MAX_LANE_INDEX || explorerList[i].y < 0 || explorerList[i].y > roofIndex || explorerList[i].y > enableTopIndex
                || board[explorerList[i].x, explorerList[i].y].bubble == null)
            {
                continue;
            }
            if (board[explorerList[i].x, explorerList[i].y].bubble.GetBubbleType() == BUBBLE_TYPE.BUNDLE)
            {
                return board[explorerList[i].x, explorerList[i].y].bubble;
            }
        }

        return null;
    }

    /// <summary>
    /// Returns the bubbles that carry a cloud (GetCloud not null) on each seed's own cell or its
    /// six neighbours. Unlike the other scans, it includes the centre cell (x, y). The list holds
    /// the carrier bubbles, not the clouds.
    /// </summary>
    public List<Bubble> FindHasCloud(List<Bubble> seedList)
    {
        List<Bubble> cloudList = new List<Bubble>();
        
        int roofIndex = PlayManager.GetSharedInstance().GetBoardController().GetRoofIndex();
        int enableTopIndex = PlayManager.GetSharedInstance().GetUIController().GetEnableTopIndex();
        BoardUnit[,] board = PlayManager.GetSharedInstance().GetBoardController().GetBoardArray();
        for (var i = 0; i < seedList.Count; i++)
        {
            Point pt = seedList[i].GetPositionIndex();

            List<Point> explorerList = new List<Point>();
            explorerList.Add(new Point(pt.x - 1, pt.y + 1));
            explorerList.Add(new Point(pt.x + 1, pt.y + 1));
            explorerList.Add(new Point(pt.x - 2, pt.y));
            explorerList.Add(new Point(pt.x, pt.y));
            explorerList.Add(new Point(pt.x + 2, pt.y));
            explorerList.Add(new Point(pt.x - 1, pt.y - 1));
            explorerList.Add(new Point(pt.x + 1, pt.y - 1));

            for (var j = 0; j < explorerList.Count; j++)
            {
                if (explorerList[j].x < 0 || explorerList[j].x > MAX_LANE_INDEX || explorerList[j].y < 0 || explorerList[j].y > roofIndex || explorerList[j].y > enableTopIndex
                    || board[explorerList[j].x, explorerList[j].y].bubble == null)
                {
                    continue;
                }
                Bubble cloud = board[explorerList[j].x, explorerList[j].y].bubble.GetCloud();
                if (cloud == null || cloudList.Exists(bb => bb == board[explorerList[j].x, explorerList[j].y].bubble))
                {
                    continue;
                }
                cloudList.Add(board[explorerList[j].x, explorerList[j].y].bubble);
            }
        }
        return cloudList;
    }

    /// <summary>
    /// One clearing round. The steps run in this order: record the cleared cells and bee positions,
    /// set aside ninjas and bullets, find empties and clouds, add dust near the seed, and swap iced
    /// bubbles for their ice. It then resolves clouds, destroys the list, drops bubbles that lost
    /// their hold, scores, and passes everything to ProcessAfterMatching. An empty list just loads
    /// the next bubble.
    /// </summary>
    private void ProcessMatching(List<Bubble> matchingList)
    {
        if (matchingList.Count == 0)
        {
            PlayManager.GetSharedInstance().GetBoardController().PushBubble();
            return;
        }

        // Taken before ninjas, bullets and ice change the list, so their cells still count as
        // cleared for the drop check, except for iced cells, which are removed further down.
        List<Point> explosionPointList = this.GetExplosionPointList(matchingList);

        List<Vector3> beePositionList = this.FindBeePositions(matchingList);
        List<Bubble> beeList = this.FindBee(matchingList);

        // Ninjas are taken out so DestroyBubbles skips them; ProcessAfterMatchingNinja handles
        // them later.
        List<Bubble> extraNinjaList = matchingList.FindAll(bb => bb.GetBubbleType() == BUBBLE_TYPE.NINJA_BAMBOO || bb.GetBubbleType() == BUBBLE_TYPE.NINJA_DAGGER);
        if (extraNinjaList.Count > 0)
        {
            for (var i = 0; i < extraNinjaList.Count; i++)
            {
                matchingList.Remove(extraNinjaList[i]);
            }
        }


        List<Bubble> extraBulletList = matchingList.FindAll(bb => bb.GetBubbleType() == BUBBLE_TYPE.BULLET_LEFT || bb.GetBubbleType() == BUBBLE_TYPE.BULLET_RIGHT);
        if (extraBulletList.Count > 0)
        {
            for (var i = 0; i < extraBulletList.Count; i++)
            {
                matchingList.Remove(extraBulletList[i]);
            }
        }

        // Bullets next to the seed join those pulled from the list, so a bullet beside the landing
        // spot fires after the match even if it was not in the group.
        extraBulletList.AddRange(this.FindBullet().ToArray());
        List<Bubble> emptyList = this.FindEmpty(matchingList);
        List<Bubble> cloudList = this.FindHasCloud(matchingList);

        // Dust is added only when the list does not already contain dust, for example when the
        // list came from FindNearDust.
        if (!matchingList.Exists(bb => bb.GetBubbleType() == BUBBLE_TYPE.DUST))
        {
            List<Bubble> seedList = new List<Bubble>();
            seedList.Add(this.GetSeedBubble());
            List<Bubble> nearDustList = this.FindNearDust(seedList);
            if (nearDustList.Count > 0)
            {
                NLOG.Nlog("MoveCollisionProcess", "ProcessMatching", nearDustList.Count.ToString());
                matchingList.AddRange(nearDustList);
            }


            for(var i = 0; i < nearDustList.Count; i++)
            {
                // Dust cells are not in explosionPointList, so they are recorded here for the drop
                // check.
                this.GetExtraCalculateDropPoints().Add(nearDustList[i].GetPositionIndex());
            }
        }

        for (var i = 0; i < matchingList.Count; i++)
        {
            Bubble ice = matchingList[i].GetIce();
            if (ice != null)
            {
                // The iced bubble stays on the board, so its cell is removed from the cleared
                // points, including a second copy if present. The drop pass then neither starts
                // from that cell nor treats it as emptied.
                Point icePoint = explosionPointList.Find(pt => pt.x == matchingList[i].GetPositionIndex().x && pt.y == matchingList[i].GetPositionIndex().y);
                explosionPointList.Remove(icePoint);
                if (explosionPointList.Exists(bb => bb.x == icePoint.x && bb.y == icePoint.y))
                {
                    explosionPointList.Remove(icePoint);
                }
                // The ice takes the bubble's place in the list, so destruction and scoring act on
                // the ice.
                matchingList[i] = ice;
            }
        }

        PlayManager.GetSharedInstance().GetBoardController().ProcessMatchingCloud(cloudList, () => {
            PlayManager.GetSharedInstance().GetBoardController().DestroyBubbles(this.GetSeedBubble(), matchingList.ToArray(), () => {

                // Consumes the cells recorded for dust and for earlier ninja or bullet work, then
                // clears them so they are not counted twice.
                if (GetExtraCalculateDropPoints().Count > 0)
                {
                    explosionPointList.AddRange(GetExtraCalculateDropPoints());
                    GetExtraCalculateDropPoints().Clear();
                }
                List<Bubble> dropList = this.CalculateDropBubbles(explosionPointList);

                if (dropList != null)
                {
                    // Ninjas set aside earlier are not counted as falling; their own step handles
                    // them.
                    for (var i = 0; i < extraNinjaList.Count; i++)
                    {
                        if (dropList.Exists(bb => bb == extraNinjaList[i]))
                        {
                            dropList.Remove(extraNinjaList[i]);
                        }
                    }   

                    // A round made of only a bundle drops nothing.
                    if (matchingList.Count == 1 && matchingList[0].GetBubbleType() == BUBBLE_TYPE.BUNDLE)
                    {
                        dropList.Clear();
                    }
                }


                PlayManager.GetSharedInstance().GetMissionScoreProcess().CountingBubble(matchingList, dropList, this.GetWithCombo());

                PlayManager.GetSharedInstance().GetMissionScoreProcess().DropBubble(dropList);
                List<Point> fallPts = new List<Point>();
                if (dropList != null)
                {
                    for (int i = 0; i < dropList.Count; i++)
                    {
                        fallPts.Add(dropList[i].GetPositionIndex());
                    }
                }

                PlayManager.GetSharedInstance().GetBoardController().DropBubblesAtPoint(fallPts.ToArray());

                // Every later round of this cascade scores without combo.
                this.SetWithCombo(false);

                PlayManager.GetSharedInstance().GetFallingNeko().BeginFalling(dropList);
                this.ProcessAfterMatching(matchingList, dropList, extraNinjaList, extraBulletList, beePositionList, emptyList);
            });
        });
    }

    /// <summary>
    /// Runs the follow-ups of a cleared round in a fixed order: bees, then ninjas, then bullets,
    /// then empties. Each step's callback feeds the next. It waits 0.5 s first when the round
    /// dropped bubbles, else no wait. The bubbles returned by the steps, empty groups and a pending
    /// bundle form the next round. Drops from cells recorded during the steps are handled here. The
    /// cascade continues through ProcessMatching or ends with PushBubble.
    /// </summary>
    private void ProcessAfterMatching(List<Bubble> matchingList, List<Bubble> dropList, List<Bubble> extraNinjaList, List<Bubble> extraBulletList, List<Vector3> beePositionList, List<Bubble> emptyList)
    {
        float delay = (dropList != null && dropList.Count > 0) ? 0.5f : 0f;
        LeanTween.delayedCall(delay, () => {
            List<Bubble> nextList = new List<Bubble>();
            this.ProcessMatchingBee(beePositionList, matchingList, dropList, extraNinjaList, (List<Bubble> beeNextList) => {
                if (beeNextList != null && beeNextList.Count > 0)
                {
                    nextList.AddRange(beeNextList);
                }
                this.ProcessAfterMatchingNinja(extraNinjaList, (List<Bubble> ninjaNextList) => {
                    this.ProcessAfterMatchingBullet(extraBulletList, (List<Bubble> bulletNextList) => {
                        if (bulletNextList != null && bulletNextList.Count > 0)
                        {
                            nextList.AddRange(bulletNextList);
                        }
                        if (ninjaNextList != null && ninjaNextList.Count > 0)
                        {
                            nextList.AddRange(ninjaNextList);
                        }
                        this.ProcessMatchingEmpty(emptyList, matchingList, dropList, (List<Bubble> emptyNextList) => {
                            // Each accepted empty group already has three or more members, so a
                            // non-empty result always meets this test.
                            if (emptyNextList != null && emptyNextList.Count >= 3)
                            {
                                nextList.AddRange(emptyNextList);
                            }
                            if (_bundle != null)
                            {
                                nextList.Add(_bundle);
                                _bundle = null;
                            }
                            // The ninja and bullet steps record their cells during this chain, so
                            // they are checked for drops here, before the next round starts.
                            if (GetExtraCalculateDropPoints().Count > 0)
                            {
                                List<Point> extraPoints = new List<Point>();
                                extraPoints.AddRange(GetExtraCalculateDropPoints());
                                GetExtraCalculateDropPoints().Clear();

                                List<Bubble> extraDropList = this.CalculateDropBubbles(extraPoints);
                                // Same rule as in ProcessMatching: a bundle-only round drops
                                // nothing.
                                if (extraDropList != null && matchingList.Count == 1 && matchingList[0].GetBubbleType() == BUBBLE_TYPE.BUNDLE)
                                {
                                    extraDropList.Clear();
                                }
                                PlayManager.GetSharedInstance().GetMissionScoreProcess().CountingBubble(null, extraDropList, this.GetWithCombo());
                                PlayManager.GetSharedInstance().GetMissionScoreProcess().DropBubble(extraDropList);
                                List<Point> extraFallPts = new List<Point>();
                                if (extraDropList != null)
                                {
                                    for (int i = 0; i < extraDropList.Count; i++)
                                    {
                                        extraFallPts.Add(extraDropList[i].GetPositionIndex());
                                    }
                                }
                                PlayManager.GetSharedInstance().GetBoardController().DropBubblesAtPoint(extraFallPts.ToArray());
                                this.SetWithCombo(false);
                                PlayManager.GetSharedInstance().GetFallingNeko().BeginFalling(extraDropList);
                            }
                            // New bubbles to clear start another round, which repeats this whole
                            // sequence; otherwise the turn ends and the next bubble is loaded.
                            if (nextList.Count > 0)
                            {
                                this.ProcessMatching(nextList);
                            }
                            else
                            {
                                PlayManager.GetSharedInstance().GetBoardController().PushBubble();
                            }
                        });
                    });
                });
            });
        });
    }

    /// <summary>
    /// Works out the bubbles that ninja and bee effects would target, then only writes their names
    /// to the log. It changes no board state. A bamboo ninja targets cells along its row, a dagger
    /// ninja its six neighbours (not unclearable types), and each bee a random bubble outside the
    /// matched, dropped, ninja and bee lists.
    /// </summary>
    private void ProcessDestroyAfterProcess(List<Bubble> beeList, List<Bubble> matchingList, List<Bubble> dropList, List<Bubble> extraNinjaList, List<Bubble> emptyList)
    {
        BoardUnit[,] board = PlayManager.GetSharedInstance().GetBoardController().GetBoardArray();

        List<Bubble> bubbleAllList = PlayManager.GetSharedInstance().GetBoardController().GetBubbleList();

        List<Bubble> ninjaTarget = new List<Bubble>();
        for(var i = 0; i < extraNinjaList.Count; i++)
        {
            if(extraNinjaList[i].GetBubbleType() == BUBBLE_TYPE.NINJA_BAMBOO)
            {
                for(var j = 0; j < 20; j++)
                {
                    Bubble bubbleTarget = board[j, extraNinjaList[i].GetPositionIndex().y].bubble;
                    if(bubbleTarget == null || bubbleTarget == extraNinjaList[i]
                        || matchingList.Exists(bb => bb == bubbleTarget)
                        || dropList.Exists(bb => bb == bubbleTarget)
                        || extraNinjaList.Exists(bb => bb == bubbleTarget)
                        || ninjaTarget.Exists(bb => bb == bubbleTarget))
                    {
                        j--;
                        continue;
                    }
                    
                    ninjaTarget.Add(bubbleTarget);
                }
            }else{
                Point pt = extraNinjaList[i].GetPositionIndex();
                List<Point> explorerList = new List<Point>();
                explorerList.Add(new Point(pt.x - 1, pt.y + 1));
                explorerList.Add(new Point(pt.x + 1, pt.y + 1));
                explorerList.Add(new Point(pt.x + 2, pt.y));
                explorerList.Add(new Point(pt.x + 1, pt.y - 1));
                explorerList.Add(new Point(pt.x - 1, pt.y - 1));
                explorerList.Add(new Point(pt.x - 2, pt.y));

                int enableTopIndex = PlayManager.GetSharedInstance().GetUIController().GetEnableTopIndex();
                for (var j = 0; j < explorerList.Count; j++)
                {
                    if (explorerList[j].x < 0 || explorerList[j].x > MAX_LANE_INDEX || explorerList[j].y < 0 || explorerList[j].y > enableTopIndex || extraNinjaList.Exists(bb => bb == board[explorerList[j].x, explorerList[j].y].bubble)
                        || board[explorerList[j].x, explorerList[j].y].bubble == null || ninjaTarget.Exists(bb => bb == board[explorerList[j].x, explorerList[j].y].bubble)
                        || board[explorerList[j].x, explorerList[j].y].bubble.GetBubbleType() == BUBBLE_TYPE.BUCHAIKU
                        || board[explorerList[j].x, explorerList[j].y].bubble.GetBubbleType() == BUBBLE_TYPE.QUESTION_BOX
                        || board[explorerList[j].x, explorerList[j].y].bubble.GetBubbleType() == BUBBLE_TYPE.QUESTION_BOX_CHILD)
                    {
                        continue;
                    }
                    ninjaTarget.Add(board[explorerList[j].x, explorerList[j].y].bubble);
                }
            }            
        }


        List<Bubble> beeTarget =  new List<Bubble>();
        for(var i = 0; i < beeList.Count; i++)
        {
            Bubble bubbleTarget = bubbleAllList[UnityEngine.Random.Range(0, bubbleAllList.Count)];
            if(matchingList.Exists(bb => bb == bubbleTarget)
                || dropList.Exists(bb => bb == bubbleTarget)
                || extraNinjaList.Exists(bb => bb == bubbleTarget)
                || beeList.Exists(bb => bb == bubbleTarget))
            {
                i--;
                continue;
            }
            
            beeTarget.Add(bubbleTarget);
        }

        for(var i = 0; i < ninjaTarget.Count; i++)
        {
            NLOG.Nlog("MoveCollisionProcess", "ProcessDestroyAfterProcess", "ninjatarget : "+ninjaTarget[i].name);
        }
        for(var i = 0; i < beeTarget.Count; i++)
        {
            NLOG.Nlog("MoveCollisionProcess", "ProcessDestroyAfterProcess", "beeTarget : "+beeTarget[i].name);
        }
        
    }

    /// <summary>
    /// Grid positions of the given bubbles, in list order.
    /// </summary>
    private List<Point> GetExplosionPointList(List<Bubble> matchingList)
    {
        List<Point> ptList = new List<Point>();
        for(var i = 0; i < matchingList.Count; i++)
        {
            ptList.Add(matchingList[i].GetPositionIndex());
        }
        return ptList;
    }

    private void SetPrevHitDistance(float distance)
    {
        this._prevHitDistance = distance;
    }
    private float GetPrevHitDistance()
    {
        return this._prevHitDistance;
    }

    /// <summary>
    /// Starts a flight toward a screen-space point. The direction runs from the bubble's screen
    /// position to the point and is limited by Util.LimitShotDirection, then normalised. The ray
    /// segments come from ShotProcess. This overload does not change the combo flag or the previous
    /// hit distance.
    /// </summary>
    public void ShotBubble(Bubble shotBubble, Vector2 point)
    {
        Vector2 result = point - (Vector2)(Camera.main.WorldToScreenPoint(shotBubble.transform.position));
        result = Util.LimitShotDirection(result).normalized;
        this.SetDirection(result);
        this.SetShotRayResult(PlayManager.GetSharedInstance().GetShotProcess().GetShotRayResults(point, true));

        this.SetIsMoving();
    }

    /// <summary>
    /// Returns the bubbles that lost their hold after the given cells were cleared. It takes the
    /// occupied, uncleared neighbours of those cells and flood-fills each into a connected
    /// component; components on the roof row stay. It returns null when no such neighbour exists,
    /// and may return an empty list. Example: clearing (6,4) leaves (4,4) with no other neighbours;
    /// its component [(4,4)] has no cell on roofIndex, so it falls.
    /// </summary>
    private List<Bubble> CalculateDropBubbles(List<Point> explosionPointList)
    {
        BoardUnit[,] board = PlayManager.GetSharedInstance().GetBoardController().GetBoardArray();

        List<Point> tempPointList = new List<Point>();
        int roofIndex = PlayManager.GetSharedInstance().GetBoardController().GetRoofIndex();
        for (var i = 0; i < explosionPointList.Count; i++)
        {
            Point pt = explosionPointList[i];
            List<Point> explorerList = new List<Point>();
            explorerList.Add(new Point(pt.x - 1, pt.y + 1));
            explorerList.Add(new Point(pt.x + 1, pt.y + 1));
            explorerList.Add(new Point(pt.x - 2, pt.y));
            explorerList.Add(new Point(pt.x + 2, pt.y));
            explorerList.Add(new Point(pt.x - 1, pt.y - 1));
            explorerList.Add(new Point(pt.x + 1, pt.y - 1));
            for (var j = explorerList.Count - 1; j >= 0; j--)
            {
                // Bounds stop at the roof row, not the enabled top row, so hidden rows still hold
                // bubbles up.
                if (explorerList[j].x < 0 || explorerList[j].x > MAX_LANE_INDEX || explorerList[j].y < 0 || explorerList[j].y > roofIndex
                    || board[explorerList[j].x, explorerList[j].y].bubble == null
                    || explosionPointList.FindAll(item => item.x == explorerList[j].x && item.y == explorerList[j].y).Count != 0
                    || tempPointList.FindAll(item => item.x == explorerList[j].x && item.y == explorerList[j].y).Count != 0)
                {
                    continue;
                }
                tempPointList.Add(explorerList[j]);
            }
        }

        List<List<Point>> dropListList = new List<List<Point>>();
        List<Point> exploredList = new List<Point>();

        //find chained bubbles
        for (var i = 0; i < tempPointList.Count; i++)
        {
            // The explored list is shared, so a start already reached from an earlier start yields
            // an empty component, and each bubble belongs to at most one component.
            List<Point> aloneList = new List<Point>();
            this.ExploreChainBubbles(exploredList, aloneList, tempPointList[i]);
            if (aloneList.Count > 0)
            {
                dropListList.Add(aloneList);
            }
        }

        if (dropListList.Count > 0)
        {
            List<Bubble> returnList = new List<Bubble>();
            for (var i = dropListList.Count - 1; i >= 0; i--)
            {
                bool containRoofBubble = dropListList[i].Exists(er => er.y == roofIndex);
                // A HONEYCOMB holds its component up only when the component has at least two
                // cells. A lone honeycomb falls; a honeycomb with one attached bubble stays.
                bool containMoveableBubble = dropListList[i].Count > 1 && dropListList[i].Exists(er => board[er.x, er.y].bubble.GetBubbleType() == BUBBLE_TYPE.HONEYCOMB);
                if (!containRoofBubble
                    && !containMoveableBubble)
                {
                    // Moves each cell's bubble to the result. The component is removed after its
                    // last cell; i stays valid because the outer loop runs downward.
                    for (var j = dropListList[i].Count - 1; j >= 0; j--)
                    {
                        returnList.Add(board[dropListList[i][j].x, dropListList[i][j].y].bubble);
                        dropListList[i].RemoveAt(j);
                        if (dropListList[i].Count == 0)
                        {
                            dropListList.RemoveAt(i);
                        }
                    }
                }
            }

            // Special case: when exactly one component is left hanging and it is seven cells made
            // only of QUESTION_BOX and QUESTION_BOX_CHILD bubbles, it falls as well.
            if(dropListList.Count == 1 && dropListList[0].Count == 7)
            {
                bool allQuestionBox = true;
                for(var i = 0; i < dropListList[0].Count; i++)
                {
                    if(board[dropListList[0][i].x, dropListList[0][i].y].bubble.GetBubbleType() != BUBBLE_TYPE.QUESTION_BOX)
                    {
                        if(board[dropListList[0][i].x, dropListList[0][i].y].bubble.GetBubbleType() != BUBBLE_TYPE.QUESTION_BOX_CHILD)
                        {
                            allQuestionBox = false;
                        }
                    }
                }
                if(allQuestionBox == true)
                {
                    for(var i = 0; i < dropListList[0].Count; i++)
                    {
                        returnList.Add(board[dropListList[0][i].x, dropListList[0][i].y].bubble);
                    }
                }
            }
            
            return returnList;
        }
        else
            return null;
    }

    /// <summary>
    /// Recursive depth-first fill over occupied cells in columns 0 to 18 and rows 0 to roofIndex.
    /// Each newly reached cell goes into both exploredList (shared by every start) and aloneList
    /// (the current component). The recursion depth can grow with the size of the component.
    /// </summary>
    void ExploreChainBubbles(List<Point> exploredList, List<Point> aloneList, Point pt)
    {
        BoardUnit[,] board = PlayManager.GetSharedInstance().GetBoardController().GetBoardArray();
        int roofIndex = PlayManager.GetSharedInstance().GetBoardController().GetRoofIndex();

        if (pt.x < 0 || pt.x > MAX_LANE_INDEX || pt.y < 0 || pt.y > roofIndex || board[pt.x, pt.y].bubble == null
            || exploredList.Exists(item => item.x == pt.x && item.y == pt.y))
        {
            return;
        }
        exploredList.Add(pt);
        aloneList.Add(pt);

        Point[] explorerList = {
            new Point(pt.x - 1, pt.y + 1),
            new Point(pt.x + 1, pt.y + 1),
            new Point(pt.x - 2, pt.y),
            new Point(pt.x + 2, pt.y),
            new Point(pt.x - 1, pt.y - 1),
            new Point(pt.x + 1, pt.y - 1)
        };

        for (var i = 0; i < explorerList.Length; i++)
        {
            this.ExploreChainBubbles(exploredList, aloneList, explorerList[i]);
        }
    }

    /// <summary>
    /// Flood-fills, from the bubble's own cell, every connected bubble of its colour family and
    /// returns them in visit order, starting with the bubble itself when its cell is in range.
    /// </summary>
    public List<Bubble> FindExplosionList(Bubble bubble)
    {
        List<Bubble> list = new List<Bubble>();
        this.ExploreExplosion(list, bubble, bubble.GetPositionIndex());
        return list;
    }

    /// <summary>
    /// Recursive step of the colour flood. Each cell is compared with the original seed's type, not
    /// its neighbour's. A base seed (up to PURPLE) accepts its own type, that type plus nine and
    /// plus twenty-four. A BONUS seed accepts only itself and the type nine below; a BOMB seed only
    /// itself and the type twenty-four below. Cells above the enabled top row are never reached.
    /// </summary>
    void ExploreExplosion(List<Bubble> explosionBubbles, Bubble bubble, Point pt)
    {
        BoardUnit[,] board = PlayManager.GetSharedInstance().GetBoardController().GetBoardArray();
        int roofIndex = PlayManager.GetSharedInstance().GetBoardController().GetRoofIndex();
        int enableTopIndex = PlayManager.GetSharedInstance().GetUIController().GetEnableTopIndex();

        if (pt.x < 0 || pt.x > MAX_LANE_INDEX || pt.y < 0 || pt.y > roofIndex || pt.y > enableTopIndex || board[pt.x, pt.y].bubble == null)
        {
            return;
        }

        BUBBLE_TYPE seedType = bubble.GetBubbleType();
        BUBBLE_TYPE targetType = board[pt.x, pt.y].bubble.GetBubbleType();
        if (seedType != targetType)
        {
            bool sameColor = (seedType <= BUBBLE_TYPE.PURPLE && seedType + 9 == targetType)
                || (seedType >= BUBBLE_TYPE.BONUS_BLUE && seedType <= BUBBLE_TYPE.BONUS_PURPLE && seedType - 9 == targetType)
                || (seedType <= BUBBLE_TYPE.PURPLE && seedType + 24 == targetType)
                || (seedType >= BUBBLE_TYPE.BOMB_BLUE && seedType <= BUBBLE_TYPE.BOMB_PURPLE && seedType - 24 == targetType);
            if (!sameColor)
            {
                return;
            }
        }

        // Stops on a bubble already collected, which ends the recursion on cycles in the grid.
        if (explosionBubbles.Exists(bb => bb == board[pt.x, pt.y].bubble))
        {
            return;
        }


        explosionBubbles.Add(board[pt.x, pt.y].bubble);


        // Types strictly between BONUS_PURPLE and BOMB_BLUE are collected but not expanded from,
        // so the flood does not pass through them.
        if (targetType > BUBBLE_TYPE.BONUS_PURPLE && targetType < BUBBLE_TYPE.BOMB_BLUE)
        {
            return;
        }
        
        Point[] explorerList = {
            new Point(pt.x - 1, pt.y + 1),
            new Point(pt.x + 1, pt.y + 1),
            new Point(pt.x - 2, pt.y),
            new Point(pt.x + 2, pt.y),
            new Point(pt.x - 1, pt.y - 1),
            new Point(pt.x + 1, pt.y - 1)
        };

        for (var i = 0; i < explorerList.Length; i++)
        {
            this.ExploreExplosion(explosionBubbles, bubble, explorerList[i]);
        }
    }
    private void SetShotRayResult(List<ShotRayResult> list)
    {
        this._shotRayResults = list;
    }
    private List<ShotRayResult> GetShotRayResult()
    {
        return this._shotRayResults;
    }

    private void SetDirection(Vector2 direction)
    {
        this._direction = direction;
    }

    public Vector2 GetDirection()
    {
        return this._direction;
    }

    private bool IsMoving()
    {
        return this._isMoving;
    }
    private void SetIsMoving(bool moving = true)
    {
        this._isMoving = moving;
    }

    private void SetSeedBubble(Bubble seed)
    {
        this._seedBubble = seed;
    }

    private Bubble GetSeedBubble()
    {
        return this._seedBubble;
    }

    private void SetWithCombo(bool combo)
    {
        this._withCombo = combo;
    }

    private bool GetWithCombo()
    {
        
        return this._withCombo;
    }

    /// <summary>
    /// Returns the live field, so the Add and Clear calls made by callers change the shared list
    /// directly.
    /// </summary>
    private List<Point> GetExtraCalculateDropPoints()
    {
        return this._extraCalculateDropPoints;
    }
}
