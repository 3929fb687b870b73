/*
 * Shows the LevelSpawner's current round over its number of rounds, for example "round 3/10" with
 * ten entries, and refreshes it every frame.
 */
using TMPro;
using UnityEngine;

public class RoundNumberUi : MonoBehaviour
{
    public TextMeshProUGUI roundText;

    private LevelSpawner levelSpawner;

    private void Awake()
    {
        this.levelSpawner = FindObjectOfType<LevelSpawner>();
    }

    private void Update()
    {
        var currentRound = this.levelSpawner.currentRound;
        var maxRounds = this.levelSpawner.rounds.Length;

        this.roundText.text = $"round {currentRound}/{maxRounds}";
    }
}
