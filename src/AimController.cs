/*
 * Draws the aiming guide for the shooter: a dotted arrow along the first ray segment, a second
 * dotted dash after a side-wall hit, a landing marker on the board, a water laser guide, and a
 * pool of 30 break markers that preview which bubbles an item shot would clear. Callers pass ray
 * results to SetDirection, which lays out the arrow, dash and landing marker and runs the
 * SameSame, Rainbow and SkillBomb previews. The water variant of SetDirection rotates the laser
 * guide instead. Start must run first, since it places the guide roots at the shot point and fills
 * the marker pool that every preview indexes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AimController : MonoBehaviour
{
    /// <summary>
    /// Parent of the aim dots; each child needs a SpriteRenderer, and SetDirection shows or hides
    /// children by their distance from this object.
    /// </summary>
    public GameObject _arrow;
    public GameObject _goal;
    /// <summary>
    /// Second dotted segment shown after a side-wall hit, placed at the hit point and turned to the
    /// rebound direction.
    /// </summary>
    public GameObject _bounceDash;
    /// <summary>
    /// Laser guide shown while aiming the water item; its parent is what gets rotated and also
    /// holds the break markers.
    /// </summary>
    public GameObject _waterLaserGuide;
    /// <summary>
    /// Firing laser, shown for a short time by ActiveLaser.
    /// </summary>
    public GameObject _waterLaserActive;

    /// <summary>
    /// Indexed by the bubble type value for types below RANDOM, with index 0 otherwise, so both
    /// arrays need an entry for each such type.
    /// </summary>
    public Sprite[] _destinationTexture;
    public Sprite[] _dotTexture;
    public GameObject _bubbleBreak;
    /// <summary>
    /// Size of the break marker pool; a selection longer than this shows markers only on its first
    /// 30 bubbles.
    /// </summary>
    const int BUBBLE_BREAK_MAX_COUNT = 30;
    /// <summary>
    /// Highest column index that the SkillBomb and Rainbow bounds checks accept.
    /// </summary>
    const int MAX_COL = 18;
    
    /// <summary>
    /// Last aim direction stored by either SetDirection.
    /// </summary>
    private Vector2 _direction = Vector2.zero;
    private Vector2 _bounceDirection = Vector2.zero;
    /// <summary>
    /// Filled once in Start; entry i marks the i-th bubble of the current selection.
    /// </summary>
    private List<GameObject> _bubbleBreakList = new List<GameObject>();
    void Awake()
    {
    }

    void Start()
    {
        // The arrow and the laser guide root both start at the board's shot point.
        GetArrow().transform.localPosition = PlayManager.GetSharedInstance().GetBoardController().GetShotPoint().localPosition;
        GetWaterLaserGuide().transform.parent.localPosition = PlayManager.GetSharedInstance().GetBoardController().GetShotPoint().localPosition;
        for(var i = 0; i < BUBBLE_BREAK_MAX_COUNT; i++)
        {
            // Markers are created hidden under the laser guide's parent. Each copy's sprite at the
            // child path Set/New Sprite is cleared, so the prefab must have that child or Find
            // returns null and the line throws.
            GameObject go = Instantiate(_bubbleBreak, GetWaterLaserGuide().transform.parent);
            go.SetActive(false);
            go.transform.Find("Set/New Sprite").GetComponent<SpriteRenderer>().sprite =  null;
            GetBubbleBreakList().Add(go);
        }
    }

    // Update is called once per frame
    void Update()
    {
    }
    
    /// <summary>
    /// Reskins the aim for the bubble about to be shot.
    /// </summary>
    public void UpdateTexture(Bubble bubble)
    {
        // Index 0 is the fallback for a null bubble or any type at or above RANDOM.
        Sprite dotTexture = _dotTexture[0];
        Sprite destinationTexture = _destinationTexture[0];
        
        if(bubble != null && bubble.GetBubbleType() < BUBBLE_TYPE.RANDOM)
        {
            dotTexture = _dotTexture[(int)bubble.GetBubbleType()];
            destinationTexture = _destinationTexture[(int)bubble.GetBubbleType()];
        }

        // Arrow and dash dots share one sprite, so both segments match the bubble being aimed.
        for (var i = 0; i < _arrow.transform.childCount; i++)
        {
            _arrow.transform.GetChild(i).GetComponent<SpriteRenderer>().sprite = dotTexture;
        }
        for (var i = 0; i < _bounceDash.transform.childCount; i++)
        {
            _bounceDash.transform.GetChild(i).GetComponent<SpriteRenderer>().sprite = dotTexture;
        }
        _goal.GetComponent<SpriteRenderer>().sprite = destinationTexture;
    }

    /// <summary>
    /// Points the laser guide along angle and puts one break marker on each bubble in hitBubbles.
    /// </summary>
    private void WaterLaser(float angle, List<Bubble> hitBubbles)
    {
        var laserGuide = GetWaterLaserGuide();
        laserGuide.SetActive(true);
        // The markers are children of this parent, but their world positions are set after the
        // rotation, so they stay on the hit bubbles; rotating after placing them would swing them
        // away.
        laserGuide.transform.parent.localRotation = Quaternion.Euler(new Vector3(0, 0, -angle));
        // With 3 hit bubbles, markers 0 to 2 move onto them and markers 3 to 29 are hidden; any
        // hits past the 30th get no marker.
        for(var i = 0; i < BUBBLE_BREAK_MAX_COUNT; i++)
        {
            if(hitBubbles.Count > i)
            {
                GetBubbleBreakList()[i].SetActive(true);
                GetBubbleBreakList()[i].transform.position = hitBubbles[i].transform.position;
            }
            else if(GetBubbleBreakList()[i].activeSelf) GetBubbleBreakList()[i].SetActive(false);
        }
    }

    /// <summary>
    /// Aiming for the water item: the dotted arrow and dash stay hidden, but the arrow is still
    /// rotated and the direction stored. The laser and its markers are then laid out from
    /// laserResults, and the water sound plays on every call.
    /// </summary>
    public void SetDirection(List<Bubble> laserResults, Vector2 direction)
    {
        var arrow = GetArrow();
        var bounceDash = GetBounceDash();
        arrow.SetActive(false);
        bounceDash.SetActive(false);

        // The angle from Util.Angle goes through Util.LimitAngle and is applied negated as a z
        // rotation, here and to the laser parent.
        float degree = Util.LimitAngle(Util.Angle(direction));
        arrow.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, -degree));

        _direction = direction;
        
        WaterLaser(degree, laserResults);
        AudioPlayManager.GetSharedInstance().PlaySFX(SFXType.ITEM_WATER);
    }
    
    /// <summary>
    /// Preview for the SameSame item. When the first or second segment ends on a bubble, each board
    /// bubble at or below the enabled top row that matches it gets a break marker. Nothing happens
    /// unless the shot bubble is INGAME_ITEM_SAMESAME, in which case markers keep their earlier
    /// state. Reads results[0], so results must not be empty.
    /// </summary>
    private void SameSame(List<ShotRayResult> results)
    {
        BoardController boardController = PlayManager.GetSharedInstance().GetBoardController();
        if(boardController.GetShotBubble().GetBubbleType() == BUBBLE_TYPE.INGAME_ITEM_SAMESAME)
        {
            // Checking results[1] covers a shot that hits a side wall first and then a bubble; the
            // Count guard stops indexing past a one-segment result.
            if(results[0].collisionType == SHOT_RAY_RESULT_COLLISION_TYPE.BUBBLE  
            || (results.Count > 1 && results[1].collisionType == SHOT_RAY_RESULT_COLLISION_TYPE.BUBBLE))
            {
                Bubble bubble = null;
                if(results[0].collisionType == SHOT_RAY_RESULT_COLLISION_TYPE.BUBBLE) bubble = results[0].collider.GetComponent<Bubble>();
                else bubble = results[1].collider.GetComponent<Bubble>();


                // Hitting BUCHAIKU or either question box type previews nothing and hides every
                // marker.
                if(bubble.GetBubbleType() != BUBBLE_TYPE.BUCHAIKU
                && bubble.GetBubbleType() != BUBBLE_TYPE.QUESTION_BOX
                && bubble.GetBubbleType() != BUBBLE_TYPE.QUESTION_BOX_CHILD)
                {

                    // Board bubbles whose row index y is above this value are left out.
                    int topIndex = PlayManager.GetSharedInstance().GetUIController().GetEnableTopIndex();                
                    var list = boardController.GetBubbleList();
                    var select = new List<Bubble>();

                    // The hit bubble goes in first, so marker 0 always sits on it.
                    select.Add(bubble);

                    for(var i = 0; i < list.Count; i ++)
                    {
                        if(list[i].GetPositionIndex().y <= topIndex)
                        {
                            // Any one of three rules makes a match. Plain types below RANDOM need
                            // the same type. Types strictly between SKILL_BOMB and
                            // INGAME_ITEM_RAINBOW match the type whose value is theirs minus
                            // MISSILE_LEFT. Types from NORMAL_MISSILE_LEFT to PUZZLE_28 match
                            // their own type or the value theirs minus NORMAL_MISSILE_LEFT. These
                            // rules compare enum integers, so reordering BUBBLE_TYPE changes which
                            // bubbles match.
                            if( (bubble.GetBubbleType() < BUBBLE_TYPE.RANDOM && bubble.GetBubbleType() == list[i].GetBubbleType())
                                || (bubble.GetBubbleType() > BUBBLE_TYPE.SKILL_BOMB && bubble.GetBubbleType() < BUBBLE_TYPE.INGAME_ITEM_RAINBOW &&(int)bubble.GetBubbleType()-(int)BUBBLE_TYPE.MISSILE_LEFT == (int)list[i].GetBubbleType())
                                || (bubble.GetBubbleType() >= BUBBLE_TYPE.NORMAL_MISSILE_LEFT && bubble.GetBubbleType() <= BUBBLE_TYPE.PUZZLE_28 && (bubble.GetBubbleType() == list[i].GetBubbleType() || (int)bubble.GetBubbleType()-(int)BUBBLE_TYPE.NORMAL_MISSILE_LEFT == (int)list[i].GetBubbleType()))
                            )
                            {
                                select.Add(list[i]);   
                            }
                        }
                    }
                    // Marker i goes on select[i], markers past the selection are hidden, and only
                    // the first 30 selected bubbles get one.
                    for(var i = 0; i < BUBBLE_BREAK_MAX_COUNT; i++)
                    {
                        if(select.Count > i)
                        {
                            GetBubbleBreakList()[i].SetActive(true);
                            GetBubbleBreakList()[i].transform.position = select[i].transform.position;
                        }
                        else if(GetBubbleBreakList()[i].activeSelf) GetBubbleBreakList()[i].SetActive(false);
                    }
                }
                else
                {
                    for(var i = 0; i < BUBBLE_BREAK_MAX_COUNT; i++)
                    {
                        if(GetBubbleBreakList()[i].activeSelf) GetBubbleBreakList()[i].SetActive(false);
                    }
                }
            }
            else
            {
                for(var i = 0; i < BUBBLE_BREAK_MAX_COUNT; i++)
                {
                    if(GetBubbleBreakList()[i].activeSelf) GetBubbleBreakList()[i].SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// Preview for the SKILL_BOMB shot. It snaps the first bubble or roof hit among the first two
    /// segments to a board cell and marks the bubbles in the 18 cells around it, two rings deep.
    /// The hit cell itself is not in the list. It acts only for its own shot type, and results must
    /// not be empty.
    /// </summary>
    private void SkillBomb(List<ShotRayResult> results)
    {
        BoardController boardController = PlayManager.GetSharedInstance().GetBoardController();
        if(boardController.GetShotBubble().GetBubbleType() == BUBBLE_TYPE.SKILL_BOMB)
        {
            // A roof hit counts here as well, because only the hit position is used, not a target
            // bubble.
            if(results[0].collisionType == SHOT_RAY_RESULT_COLLISION_TYPE.BUBBLE || results[0].collisionType == SHOT_RAY_RESULT_COLLISION_TYPE.ROOF
            || (results.Count > 1 && (results[1].collisionType == SHOT_RAY_RESULT_COLLISION_TYPE.BUBBLE || results[1].collisionType == SHOT_RAY_RESULT_COLLISION_TYPE.ROOF)))
            {
                Vector3 hitPos = Vector3.zero;
                if(results[0].collisionType == SHOT_RAY_RESULT_COLLISION_TYPE.BUBBLE || results[0].collisionType == SHOT_RAY_RESULT_COLLISION_TYPE.ROOF) 
                {
                    hitPos = results[0].hitPosition;
                    
                }
                else
                {
                    hitPos = results[1].hitPosition;
                }
                
                // The hit position is snapped to the nearest board cell, whose grid point is the
                // centre of both rings.
                BoardUnit boardUnit = PlayManager.GetSharedInstance().GetBoardController().GetCloseBoardUnit(hitPos,true);                

                BoardUnit[,] boardArray = boardController.GetBoardArray();
                Point hitPoint = boardUnit.point;
                List<Point> clusterPoints = new List<Point>();
                
                // Inner ring: neighbours in the same row lie two columns apart, and neighbours in
                // adjacent rows lie one column apart. For a hit at (5,3) these are (4,4), (6,4),
                // (3,3), (7,3), (4,2) and (6,2).
                clusterPoints.Add(new Point(hitPoint.x-1, hitPoint.y+1));
                clusterPoints.Add(new Point(hitPoint.x+1, hitPoint.y+1));
                clusterPoints.Add(new Point(hitPoint.x-2, hitPoint.y));
                clusterPoints.Add(new Point(hitPoint.x+2, hitPoint.y));
                clusterPoints.Add(new Point(hitPoint.x-1, hitPoint.y-1));
                clusterPoints.Add(new Point(hitPoint.x+1, hitPoint.y-1));
                // Outer ring of 12 cells: two rows up and down at x-2, x and x+2, one row up and
                // down at x-3 and x+3, and the same row at x-4 and x+4.
                clusterPoints.Add(new Point(hitPoint.x-2, hitPoint.y+2));
                clusterPoints.Add(new Point(hitPoint.x, hitPoint.y+2));
                clusterPoints.Add(new Point(hitPoint.x+2, hitPoint.y+2));
                clusterPoints.Add(new Point(hitPoint.x-3, hitPoint.y+1));
                clusterPoints.Add(new Point(hitPoint.x+3, hitPoint.y+1));
                clusterPoints.Add(new Point(hitPoint.x-4, hitPoint.y));
                clusterPoints.Add(new Point(hitPoint.x+4, hitPoint.y));
                clusterPoints.Add(new Point(hitPoint.x-3, hitPoint.y-1));
                clusterPoints.Add(new Point(hitPoint.x+3, hitPoint.y-1));
                clusterPoints.Add(new Point(hitPoint.x-2, hitPoint.y-2));
                clusterPoints.Add(new Point(hitPoint.x, hitPoint.y-2));
                clusterPoints.Add(new Point(hitPoint.x+2, hitPoint.y-2));

                int roofIndex = PlayManager.GetSharedInstance().GetBoardController().GetRoofIndex();
                int topIndex = PlayManager.GetSharedInstance().GetUIController().GetEnableTopIndex();

                List<Bubble> select = new List<Bubble>();
                for(int i = 0; i < clusterPoints.Count; i++)
                {
                    Point p = clusterPoints[i];

                    // && short-circuits, so the bounds checks run before boardArray is indexed.
                    // Cells off the board are skipped without touching the array, such as x = -1
                    // from a hit at column 0, or a row above roofIndex or topIndex. Empty cells
                    // and the excluded types are skipped as well.
                    if(p.x >= 0 && p.x <= MAX_COL 
                        && p.y >= 0 && p.y <= roofIndex 
                        && p.y <= topIndex
                        && boardArray[p.x,p.y].bubble != null 
                        && boardArray[p.x,p.y].bubble.GetBubbleType() != BUBBLE_TYPE.BUCHAIKU
                        && boardArray[p.x,p.y].bubble.GetBubbleType() != BUBBLE_TYPE.QUESTION_BOX
                        && boardArray[p.x,p.y].bubble.GetBubbleType() != BUBBLE_TYPE.QUESTION_BOX_CHILD
                    )
                    {
                        
                        select.Add(boardArray[p.x,p.y].bubble);
                    }
                }

                for(var i = 0; i < BUBBLE_BREAK_MAX_COUNT; i++)
                {
                    if(select.Count > i)
                    {
                        GetBubbleBreakList()[i].SetActive(true);
                        GetBubbleBreakList()[i].transform.position = select[i].transform.position;
                    }
                    else if(GetBubbleBreakList()[i].activeSelf) GetBubbleBreakList()[i].SetActive(false);
                }
            }
            else
            {
                for(var i = 0; i < BUBBLE_BREAK_MAX_COUNT; i++)
                {
                    if(GetBubbleBreakList()[i].activeSelf) GetBubbleBreakList()[i].SetActive(false);
                }
            }
        }        
    }

    /// <summary>
    /// Preview for the INGAME_ITEM_RAINBOW shot. It snaps the first bubble hit among the first two
    /// segments to a board cell. For each of the cell's six neighbours that holds an eligible
    /// bubble, it adds whatever FindExplosionList returns. It acts only for its own shot type, and
    /// results must not be empty.
    /// </summary>
    private void Rainbow(List<ShotRayResult> results)
    {
        BoardController boardController = PlayManager.GetSharedInstance().GetBoardController();
        if(boardController.GetShotBubble().GetBubbleType() == BUBBLE_TYPE.INGAME_ITEM_RAINBOW)
        {
            if(results[0].collisionType == SHOT_RAY_RESULT_COLLISION_TYPE.BUBBLE  
            || (results.Count > 1 && results[1].collisionType == SHOT_RAY_RESULT_COLLISION_TYPE.BUBBLE))
            {
                Bubble bubble = null;
                Vector3 hitPos = Vector3.zero;
                if(results[0].collisionType == SHOT_RAY_RESULT_COLLISION_TYPE.BUBBLE) 
                {
                    bubble = results[0].collider.GetComponent<Bubble>();
                    hitPos = results[0].hitPosition;
                }
                else 
                {
                    bubble = results[1].collider.GetComponent<Bubble>();
                    hitPos = results[1].hitPosition;
                }

                BoardUnit boardUnit = PlayManager.GetSharedInstance().GetBoardController().GetCloseBoardUnit(hitPos,true);                

                BoardUnit[,] boardArray = boardController.GetBoardArray();
                Point hitPoint = boardUnit.point;
                List<Point> clusterPoints = new List<Point>();
                
                clusterPoints.Add(new Point(hitPoint.x-1, hitPoint.y+1));
                clusterPoints.Add(new Point(hitPoint.x+1, hitPoint.y+1));
                clusterPoints.Add(new Point(hitPoint.x-2, hitPoint.y));
                clusterPoints.Add(new Point(hitPoint.x+2, hitPoint.y));
                clusterPoints.Add(new Point(hitPoint.x-1, hitPoint.y-1));
                clusterPoints.Add(new Point(hitPoint.x+1, hitPoint.y-1));

                int roofIndex = PlayManager.GetSharedInstance().GetBoardController().GetRoofIndex();
                int topIndex = PlayManager.GetSharedInstance().GetUIController().GetEnableTopIndex();
                List<Bubble> select = new List<Bubble>();
                // The bound 6 equals the number of neighbour points added above.
                for(int i = 0; i < 6; i++)
                {
                    Point p = clusterPoints[i];


                    if(p.x >= 0 && p.x <= MAX_COL 
                        && p.y >= 0 && p.y <= roofIndex 
                        && p.y <= topIndex
                        && boardArray[p.x,p.y].bubble != null 
                        && boardArray[p.x,p.y].bubble.GetBubbleType() != BUBBLE_TYPE.BUCHAIKU
                        && boardArray[p.x,p.y].bubble.GetBubbleType() != BUBBLE_TYPE.QUESTION_BOX
                        && boardArray[p.x,p.y].bubble.GetBubbleType() != BUBBLE_TYPE.QUESTION_BOX_CHILD
                    )
                    {
                        // Lists from different neighbours are appended as returned, with no
                        // removal of repeats, and each entry takes its own marker.
                        select.AddRange(PlayManager.GetSharedInstance().GetMoveCollisionProcess().FindExplosionList(boardArray[p.x,p.y].bubble));
                    }
                }

                // Markers are filled in the same way as in SameSame.
                for(var i = 0; i < BUBBLE_BREAK_MAX_COUNT; i++)
                {
                    if(select.Count > i)
                    {
                        GetBubbleBreakList()[i].SetActive(true);
                        GetBubbleBreakList()[i].transform.position = select[i].transform.position;
                    }
                    else if(GetBubbleBreakList()[i].activeSelf) GetBubbleBreakList()[i].SetActive(false);
                }
            }
            else
            {
                for(var i = 0; i < BUBBLE_BREAK_MAX_COUNT; i++)
                {
                    if(GetBubbleBreakList()[i].activeSelf) GetBubbleBreakList()[i].SetActive(false);
                }
            }
        }            
    }

    /// <summary>
    /// Main aiming call for a normal or item shot, with one ray result per path segment. It rotates
    /// the arrow along the first segment and runs the three item previews. It then shows either the
    /// short first-use guide or the full display with wall bounce and landing marker. results needs
    /// at least one entry, and two when the first segment ends on a side wall.
    /// </summary>
    public void SetDirection(List<ShotRayResult> results)
    {
        var arrow = GetArrow();
        var goal = GetGoal();
        var bounceDash = GetBounceDash();
        arrow.SetActive(true);
        bounceDash.SetActive(false);
        
        float degree = Util.LimitAngle(Util.Angle(results[0].newDirection));
        arrow.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, -degree));

        _direction = results[0].newDirection;
        
        // Each preview returns at once unless the shot bubble is its own item type, so at most one
        // of them changes the markers.
        SameSame(results);
        Rainbow(results);
        SkillBomb(results);

        BoardController boardController = PlayManager.GetSharedInstance().GetBoardController();
        bool isFirst = false;
        
        // Guide mode applies while UserData reports the guide as unused and the shot is not one of
        // the four item types. Only dots that lie within the first segment and are among the first
        // five children are shown, with no bounce dash or landing marker.
        if( !UserData.Get.IsUsedGuide()
        && boardController.GetShotBubble().GetBubbleType() != BUBBLE_TYPE.INGAME_ITEM_SAMESAME 
        && boardController.GetShotBubble().GetBubbleType() != BUBBLE_TYPE.INGAME_ITEM_RAINBOW
        && boardController.GetShotBubble().GetBubbleType() != BUBBLE_TYPE.INGAME_ITEM_WARTER  
        && boardController.GetShotBubble().GetBubbleType() != BUBBLE_TYPE.SKILL_BOMB       
        && !isFirst) 
        {
            
            for (var i = 0; i < arrow.transform.childCount; i++)
            {
                if(Vector3.Distance(arrow.transform.GetChild(i).position, arrow.transform.position) < results[0].distanceWithPrev && i < 5 ) arrow.transform.GetChild(i).gameObject.SetActive(true);
                else arrow.transform.GetChild(i).gameObject.SetActive(false);
            }
        }
        else
        {
            // On a straight path to a bubble or the roof, dots closer to the arrow than the first
            // segment's distanceWithPrev are shown and the rest are hidden.
            if(results[0].collisionType == SHOT_RAY_RESULT_COLLISION_TYPE.BUBBLE || results[0].collisionType == SHOT_RAY_RESULT_COLLISION_TYPE.ROOF) // 화살표 그림자, 버블, 목적지 표시
            {
                for (var i = 0; i < arrow.transform.childCount; i++)
                {
                    if(Vector3.Distance(arrow.transform.GetChild(i).position, arrow.transform.position) < results[0].distanceWithPrev ) arrow.transform.GetChild(i).gameObject.SetActive(true);
                    else arrow.transform.GetChild(i).gameObject.SetActive(false);
                }

            }
            else if( results[0].collisionType == SHOT_RAY_RESULT_COLLISION_TYPE.LEFT //위치에서  길이만큼 표시
            || results[0].collisionType == SHOT_RAY_RESULT_COLLISION_TYPE.RIGHT )
            {
                // On a side-wall hit, the dash starts at the wall hit point and turns to the
                // second segment's direction.
                bounceDash.SetActive(true);
                bounceDash.transform.position = results[0].hitPosition;
                degree = Util.LimitAngle(Util.Angle(results[1].newDirection));
                bounceDash.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, -degree));
                // The limits are the wall lines moved inward by one bubble radius.
                float leftX = PlayManager.GetSharedInstance().GetWallLeft() + PlayManager.GetSharedInstance().GetBubbleRadius();
                float rightX = PlayManager.GetSharedInstance().GetWallRight() - PlayManager.GetSharedInstance().GetBubbleRadius();
                int childCount = 0;
                // Arrow dots past the limit on the hit side are hidden, so the arrow stops at the
                // wall and the dash carries on.
                for (var i = 0; i < arrow.transform.childCount; i++)
                {
                    if( 
                        (results[0].collisionType == SHOT_RAY_RESULT_COLLISION_TYPE.LEFT && arrow.transform.GetChild(i).position.x < leftX)
                        || (results[0].collisionType == SHOT_RAY_RESULT_COLLISION_TYPE.RIGHT && arrow.transform.GetChild(i).position.x > rightX)
                      )
                      {
                        arrow.transform.GetChild(i).gameObject.SetActive(false);
                        childCount++;
                      }
                    else arrow.transform.GetChild(i).gameObject.SetActive(true);
                }

                // Dash dots are cut off at the second segment's distanceWithPrev, measured from
                // the dash origin.
                for (var i = 0; i < bounceDash.transform.childCount; i++)
                {
                    if(Vector3.Distance(bounceDash.transform.GetChild(i).position, bounceDash.transform.position) < results[1].distanceWithPrev ) bounceDash.transform.GetChild(i).gameObject.SetActive(true);
                    else bounceDash.transform.GetChild(i).gameObject.SetActive(false);
                }
            }

            // The landing marker shows only for a one- or two-segment path that ends on a bubble
            // or the roof. For LEFT then BUBBLE it is shown; for LEFT, RIGHT, BUBBLE, or any path
            // ending on a wall, it is hidden.
            if(results.Count > 2
                || (results.Count <= 2 && results[results.Count-1].collisionType != SHOT_RAY_RESULT_COLLISION_TYPE.BUBBLE 
                && results[results.Count-1].collisionType != SHOT_RAY_RESULT_COLLISION_TYPE.ROOF))
            {
                goal.SetActive(false);
            }
            else
            {
                goal.SetActive(true);
                // The marker sits on the board cell nearest the last hit and is hidden when no
                // cell comes back.
                var closeBoardUnit = PlayManager.GetSharedInstance().GetBoardController().GetCloseBoardUnit(results[results.Count-1].hitPosition, true);
                if(closeBoardUnit != null)
                    goal.transform.position = closeBoardUnit.position;
                else
                    goal.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Shows the firing laser for 1.5 seconds, but only if the guide is active. Each call schedules
    /// its own hide through LeanTween, so a second call inside that window is still cut short by
    /// the first call's timer.
    /// </summary>
    public void ActiveLaser(Vector2 direction)
    {
        if(GetWaterLaserGuide().activeSelf)
        {
            GetWaterLaserActive().SetActive(true);
            LeanTween.delayedCall(1.5f, ()=>{
                GetWaterLaserActive().SetActive(false);
            });
        }
    }

    /// <summary>
    /// Hides the arrow, dash, landing marker, laser guide and each pooled marker, and leaves the
    /// firing laser to its timer. isShot is passed on to HidePlayCountText.
    /// </summary>
    public void HideAim(bool isShot = false)
    {
        GetArrow().SetActive(false);
        GetBounceDash().SetActive(false);
        GetGoal().SetActive(false);
        GetWaterLaserGuide().SetActive(false);
        for(var i = 0; i < GetBubbleBreakList().Count; i++)
        {
            if(GetBubbleBreakList()[i].activeSelf) GetBubbleBreakList()[i].SetActive(false);
        }
        PlayManager.GetSharedInstance().GetUIController().HidePlayCountText(isShot);
    }

    private GameObject GetArrow() { return _arrow; }
    private GameObject GetWaterLaserGuide() { return _waterLaserGuide; }
    private GameObject GetGoal() { return _goal; }
    private GameObject GetBounceDash() { return _bounceDash; }
    private GameObject GetWaterLaserActive() { return _waterLaserActive; }
    private Vector2 GetDirection() { return _direction; }
    private void SetBounceDirection(Vector2 direction) { _bounceDirection = direction; }
    private Vector2 GetBounceDirection() { return _bounceDirection; }
    private List<GameObject> GetBubbleBreakList() { return _bubbleBreakList; }
}
