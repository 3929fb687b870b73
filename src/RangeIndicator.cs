/*
 * Scales a sprite to the tower's configured range. While the tower is unplaced, the sprite shows
 * green when the tower reports no tile collisions and red otherwise; once the tower is placed, it
 * is hidden. The scale is refreshed before the visibility check, so range changes apply even while
 * hidden.
 */
using UnityEngine;

[RequireComponent(typeof(SpriteRenderer))]
public class RangeIndicator : MonoBehaviour
{
    [Tooltip("What should the scale of the transform be when the range indicator has a radius of 1 unit")]
    public float scaleForOneUnit = 1;
    public Assets.Src.Towers.Tower tower;
    public Color greenColor;
    public Color redColor;
    private SpriteRenderer spriteRenderer;

    private void Awake()
    {
        this.spriteRenderer = GetComponent<SpriteRenderer>();
        this.spriteRenderer.color = this.greenColor;
        spriteRenderer.enabled = false;
    }

    private void Update()
    {
        this.SetRange(this.tower.towerSpecifications.range);

        if (this.tower.IsPlaced)
        {
            this.Hide();
            return;
        }
        this.Show();

        // A null TileCollisions makes this comparison false, so an unknown collision state shows
        // red.
        if (this.tower.TileCollisions?.Length == 0)
        {
            this.IndicateGoodRange();
            return;
        }

        this.IndicateBadRange();
    }

    private void Hide()
    {
        this.spriteRenderer.enabled = false;
    }
    private void Show()
    {
        this.spriteRenderer.enabled = true;
    }

    private void SetRange(float range)
    {
        if (range <= 0f)
            range = 0f;

        // For example, range 6 with scaleForOneUnit 0.5 gives a scale of 3 on x and y, while z
        // stays 1.
        this.gameObject.transform.localScale = new Vector3(range * this.scaleForOneUnit, range * this.scaleForOneUnit, 1);
    }

    private void IndicateBadRange()
    {
      this.spriteRenderer.color = this.redColor;
    }
    private void IndicateGoodRange()
    {
      this.spriteRenderer.color = this.greenColor;
    }
}
