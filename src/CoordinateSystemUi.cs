/*
 * Shows the axis images while the linked tower is still being placed and disables them once it is
 * placed, checking again every frame.
 */
using Assets.Src.Towers;
using UnityEngine;
using UnityEngine.UI;

public class CoordinateSystemUi : MonoBehaviour
{
    public Tower tower;

    public RawImage[] axises;

    private void Update()
    {
        if(this.tower.IsPlaced)
        {
            this.Hide();
            return;
        }
        this.Show();
    }

    private void Hide()
    {
        foreach (var axis in this.axises)
            axis.enabled = false;
    }

    private void Show()
    {
        foreach (var axis in this.axises)
            axis.enabled = true;
    }
}
