/// <summary>
/// Triggered action that completes immediately on activation, passing control straight on.
/// </summary>
public class PassThruAction : TriggeredAction
{
    protected override void OnActivated()
    {
        Complete();
    }
}
