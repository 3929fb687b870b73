/*
 * Keeps a fill image in step with a damageable's current-to-max health ratio, and hides every
 * child image when health is full or when the ratio has not changed for a set time. Awake caches
 * the child images and the IDamagable found on the assigned object. Each Update recomputes the
 * ratio, restarts the timer whenever it differs from the shown fill, then lets ShouldHideHealthBar
 * and FullHealth decide visibility. A missing damageable gives a zero fill and counts as full
 * health.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Src
{
    public class HealthBar : MonoBehaviour
    {
        public GameObject damagableGameObject;
        public Image healthImageFill;

        [Tooltip("Hide the health bar after not taking damage for x seconds. 0 or less disables the feature")]
        public float hideHealthBarAfterSeconds;
        public bool hideOnFullHealth = true;
        private IDamagable damagable;
        private Image[] images;
        private float timeLastDamageTaken;

        void Awake()
        {
            // The fill image and any Image on this object are included, so toggling shows or hides
            // the whole bar.
            this.images = this.GetComponentsInChildren<Image>();
            this.damagable = damagableGameObject.GetComponent<IDamagable>();
        }

        void Update()
        {
            var fill = this.damagable == null ? 0f : this.damagable.GetCurrentHealth() / this.damagable.GetMaxHealth();
            if(!Mathf.Approximately(fill, this.healthImageFill.fillAmount))
            {
                this.healthImageFill.fillAmount = fill;
                // Any change in the fill restarts the hide timer, healing included.
                this.timeLastDamageTaken = Time.time;
            }

            if(this.ShouldHideHealthBar())
            {
                this.ToggleImages(false);
                return;
            }
            this.ToggleImages(true);

            if (this.damagable == null)
            {
                healthImageFill.fillAmount = 0f;
                return;
            }
        }

        private void ToggleImages(bool enabled)
        {
            foreach (var img in this.images)
                img.enabled = enabled;
        }

        private bool ShouldHideHealthBar()
        {
            if (this.hideOnFullHealth && this.FullHealth()) return true;
            // For example, with 3 seconds set and the last change at time 10, the bar hides once
            // Time.time passes 13.
            if (this.hideHealthBarAfterSeconds > 0.001f && Time.time > this.hideHealthBarAfterSeconds + this.timeLastDamageTaken) return true;
            return false;
        }

        private bool FullHealth()
        {
            if(this.damagable == null) return true;
            return Mathf.Approximately(this.damagable.GetCurrentHealth(), this.damagable.GetMaxHealth());
        }
    }
}
