/*
 * Shop button for one tower type that lets the player drag a pooled tower onto the grid and pays
 * for it on drop. Start fills in the price text and icon and remembers the icon colour. Update
 * enables the button and greys the icon according to whether the price is affordable. A drag takes
 * a tower from the pool when it begins and moves it through its GridSnap while dragging. When the
 * drag ends, the tower is either locked in place and paid for or returned to the pool. The drag
 * references are cleared after every end, so CurrentPlacingTower is null between drags.
 */
using Assets.Src.Player;
using Assets.Src.UI;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class TowerUi : DragCameraDisabler, IDragHandler, IBeginDragHandler, IEndDragHandler
{
    public ScriptableTower tower;
    public TextMeshProUGUI price;
    public Image icon;
    public TileOccupant towerPrefab;
    public Button towerButton;
    private TileOccupant currentDraggingTileOccupant;
    private GameObject currentDraggingObject;
    private GridSnap currentGridSnap;
    private PlayerCurrency playerCurrency;
    private Color iconStartColor;
    public TileOccupant CurrentPlacingTower { get => this.currentDraggingTileOccupant; }

    void Start()
    {
        base.Start();
        this.playerCurrency = FindObjectOfType<PlayerCurrency>();
        this.price.text = this.tower.price.ToString();
        this.icon.sprite = this.tower.SpriteUi;
        this.iconStartColor = this.icon.color;
    }

    public void OnDrag(PointerEventData eventData)
    {
        var towerPosition = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        // Shifts the pointer position left and up by the snap value, so a snap of 0.5 moves it by
        // (-0.5, 0.5); without a GridSnap, no offset is applied.
        towerPosition += new Vector3(-this.currentGridSnap?.snapValue ?? 0, this.currentGridSnap?.snapValue ?? 0);


        this.currentGridSnap?.Move(towerPosition);
    }

    void Update()
    {
        this.towerButton.interactable = this.playerCurrency.CanAfford(this.tower.price);
        if (this.playerCurrency.CanAfford(this.tower.price))
        {
            this.icon.color = iconStartColor;
            return;
        }
        else
        this.icon.color = this.towerButton.colors.disabledColor;
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        // When a drag starts on a disabled button, no tower is created, and OnDrag and OnEndDrag
        // then pass over the null references.
        if (!this.towerButton.interactable || !this.towerButton.enabled)
            return;
        
        base.OnBeginDrag(eventData);

        this.currentDraggingObject = PoolManager.GetObject(this.towerPrefab.gameObject);
        this.currentGridSnap = this.currentDraggingObject.GetComponent<GridSnap>();
        this.currentDraggingTileOccupant = this.currentDraggingObject.GetComponent<TileOccupant>();
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        base.OnEndDrag(eventData);

        PlaceTower(this.currentDraggingTileOccupant);

        this.currentDraggingObject = null;
        this.currentGridSnap = null;
        this.currentDraggingTileOccupant = null;
    }

    private void PlaceTower(TileOccupant tileOccupant)
    {
        if (tileOccupant == null)
            return;

        // Affordability is checked again at drop time. A tower that cannot be paid for or cannot
        // lock in place goes back to the pool without spending.
        if (!this.playerCurrency.CanAfford(this.tower.price))
        {
            tileOccupant.Finish();
            return;
        }

        var towerPlaced = tileOccupant.LockInPlace();
        
        if (!towerPlaced)
        {
            tileOccupant.Finish();
            return;
        }

        this.playerCurrency.DoSpend(this.tower.price);
    }
}
