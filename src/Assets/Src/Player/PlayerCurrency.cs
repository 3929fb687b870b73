using UnityEngine;

namespace Assets.Src.Player
{
    /// <summary>
    /// The player's coins: paid by killed mobs, spent on towers.
    /// </summary>
    public class PlayerCurrency : MonoBehaviour
    {
        /// <summary>
        /// Set in the level.
        /// </summary>
        public int startingCurrency = 100;

        public int CurrentCurrency { get; private set; }

        private void Awake()
        {
            CurrentCurrency = startingCurrency;
        }

        public void AddCurrency(int amount)
        {
            CurrentCurrency += amount;
        }

        public bool CanAfford(int price)
        {
            return CurrentCurrency >= price;
        }

        public void DoSpend(int amount)
        {
            CurrentCurrency -= amount;
        }
    }
}
