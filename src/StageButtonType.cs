/// <summary>
/// Indexes into MenuSpriteManager.StageSprite after the cleared-stage sprites, which are indexed by
/// star count 0 to 3.
/// </summary>
public enum StageButtonType
{
    CURRENT = 4,
    LOCK,
}
