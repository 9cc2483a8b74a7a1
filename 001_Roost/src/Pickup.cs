/// <summary>
/// An item dropped into the world when an entity dies (EntityPickupSpawner). What collecting it
/// gives is described by a PickupData; nothing in the game reads that yet, so the pickup is a
/// plain entity.
/// </summary>
public class Pickup : BaseEntity
{
}
