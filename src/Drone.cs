/// <summary>
/// Flying enemies; ExplodingDrone is one.
/// </summary>
public abstract class Drone : Enemy
{
}
