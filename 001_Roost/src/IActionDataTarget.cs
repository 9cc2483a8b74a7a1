/// <summary>
/// An entity that takes level data from the challenge that spawned it (a boss's ActionDataSource).
/// </summary>
public interface IActionDataTarget
{
  void SetActionData(ActionDataSource actionDataSource);
}
