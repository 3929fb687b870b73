namespace Assets.Src
{
    public delegate void OnDiedDelegate(IDamagable damagable);

    /// <summary>
    /// Something with health that can be hurt: mobs and destroyable tile occupants.
    /// </summary>
    public interface IDamagable
    {
        void TakeDamage(float damage);

        float GetCurrentHealth();

        float GetMaxHealth();
    }
}
