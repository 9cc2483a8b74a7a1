/// <summary>
/// What a hit does to the victim besides damage; HitInfo.CrowdControlTime says for how long.
/// </summary>
public enum CrowdControlType
{
    None,
    Stun,
    Freeze
}
