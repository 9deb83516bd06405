/// <summary>
/// Enemies that a BossManager introduces; its health bar sets their health.
/// </summary>
public abstract class Boss : Enemy
{
    public void setHealth(int newHealth) {
        indHealth = newHealth;
        health = newHealth;
    }
}
