/*
 * Writes the player's current currency into a text field every frame, using the PlayerCurrency
 * found in the scene at Awake.
 */
using Assets.Src.Player;
using TMPro;
using UnityEngine;

public class MoneyUI : MonoBehaviour
{
    public TextMeshProUGUI money;
    private PlayerCurrency playerCurrency;

    private void Awake()
    {
        this.playerCurrency = FindObjectOfType<PlayerCurrency>();
    }

    // Update is called once per frame
    void Update()
    {
        money.text = this.playerCurrency.CurrentCurrency.ToString();
    }
}
