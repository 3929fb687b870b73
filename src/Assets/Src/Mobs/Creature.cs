using Assets.Src.Player;
using UnityEngine;

namespace Assets.Src.Mobs
{
    /// <summary>
    /// Path follower with health; it dies when health runs out or when it reaches the final
    /// waypoint.
    /// </summary>
    public class Creature : PathFollower, IDamagable
    {
        /// <summary>
        /// HP of the creature
        /// </summary>
        public float health;

        /// <summary>
        /// The regular character sprite - not the selected one
        /// </summary>
        public SpriteRenderer mainSprite;

        /// <summary>
        /// Coins this mob drops
        /// </summary>
        public int coinOnDeath = 5;

        /// <summary>
        /// Boolean to check if the mob's sprite is facing right.
        /// </summary>
        public bool mobSpriteIsFacingRight = true;

        /// <summary>
        /// This event gets fired when the creature is destroyed. Used to track the current mob count
        /// </summary>
        public event OnDiedDelegate OnDied;

        private float currentHealth;
        private PlayerCurrency playerCurrency;

        public void Awake()
        {
            // Call the base class's awake method.
            base.Awake();

            // Find the player currency, for whenever the mob is killed.
            playerCurrency = FindObjectOfType<PlayerCurrency>();

            // Pooled objects are reused, so health is reset on every reactivation as well as on
            // first creation.
            OnReactivated += InitializeCreature;
            InitializeCreature();
        }

        protected void Update()
        {
            base.Update();

            // Flips the sprite while the mob walks against the way it is drawn facing.
            mainSprite.flipX = mobSpriteIsFacingRight ? CurrentDirection.x < 0f : CurrentDirection.x > 0f;
        }

        protected override void GoalReached()
        {
            Die();
        }

        private void InitializeCreature()
        {
            currentHealth = health;
        }

        public void TakeDamage(float damage)
        {
            currentHealth -= damage;
            if (currentHealth <= 0f)
            {
                Die();
            }
        }

        public Vector3 GetCenterOffset()
        {
            if (mainSprite != null)
            {
                // Offset from the transform pivot to the visual centre of the sprite.
                return mainSprite.bounds.center - transform.position;
            }

            return Vector3.zero;
        }

        /// <summary>
        /// Runs both when killed and when the goal is reached; OnDied fires in both cases.
        /// </summary>
        private void Die()
        {
            OnDied?.Invoke(this);

            // Update player gold based on whether the mob was killed or not.
            if (currentHealth <= 0f)
            {
                playerCurrency.AddCurrency(coinOnDeath);
            }

            Finish();
        }

        public float GetCurrentHealth()
        {
            return currentHealth;
        }

        public float GetMaxHealth()
        {
            return health;
        }
    }
}
