/*
 * Makes a scene object occupy a Width by Height block of grid tiles anchored at its rounded
 * position. LockInPlace registers the block with the first Grid in the scene, and moving, dying or
 * refreshing releases it. Damage lowers currentHealth; at zero or below OnDied fires before the
 * tiles are released and the object finished. Outside play mode in the editor, Update re-registers
 * the block about once per second so edits reach the grid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Src;
using Assets.Src.GridLayout;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.SceneManagement;

[ExecuteInEditMode]
public class TileOccupant : PoolObject, IDamagable, ITileOccupant
{
    public Grid grid;

    public uint Width = 2;

    public uint Height = 2;

    [NonSerialized]
    public bool IsPlaced = false;

    public bool Destroyable = false;

    public float Health = 100;

    public int TraversalCost = 0;

    public bool CanWalkThrough = false;

    protected virtual uint BaseTraversalCost => 50;

    private int fps = 1;
    private float timeout;

    protected float currentHealth = 100;

    public event OnDiedDelegate OnDied;
    
    protected void Awake()
    {
        grid = FindObjectsOfType<Grid>().First();
        // Reactivation reruns the reset, which also drops the scene-load subscription, so Awake
        // adds that subscription only after the first reset.
        OnReactivated += InitializeTileOccupant;
        InitializeTileOccupant();

        SceneManager.sceneLoaded += OnSceneLoaded;
    }

    private void InitializeTileOccupant()
    {
        currentHealth = Health;
        IsPlaced = false;
        SceneManager.sceneLoaded -= OnSceneLoaded;
    }

    private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        Debug.Log("Scene loaded");
        // Releases its tiles and claims them again from the current position, warning if the grid
        // refuses.
        grid.ReleaseOccupant(this);
        if (!LockInPlace())
        {
            Debug.LogWarning("Tile occupant could not be locked into place on scene load! " + name);
        }
    }

    private void OnDestroy()
    {
        SceneManager.sceneLoaded -= OnSceneLoaded;
    }

    private void Start()
    {}

    protected void Update()
    {
        if (!Application.isPlaying && Application.isEditor && Time.realtimeSinceStartup > timeout)
        {
            // With fps at 1 this refresh runs at most once per real-time second.
            timeout = Time.realtimeSinceStartup + 1.0f / fps;
            grid.ReleaseOccupant(this);
            LockInPlace();
        }
    }

    public TileCollision[] TileCollisions
    {
        get
        {
            // A placed occupant reports no collisions; an unplaced one tests its footprint against
            // the grid.
            if (IsPlaced) return Array.Empty<TileCollision>();
            
            var gridPoints = GetGridPoints();
            return grid.TestCollision(gridPoints, this);
        }
    }

    public virtual void TakeDamage(float damage)
    {
        currentHealth -= damage;

        if (currentHealth <= 0)
        {
            // Listeners run before Finish releases the tiles and calls base.Finish.
            OnDied?.Invoke(this);
            Finish();
        }
    }

    protected void Finish()
    {
        grid.ReleaseOccupant(this);
        base.Finish();
    }
        
    public bool LockInPlace()
    {
        var gridPoints = GetGridPoints();
            
        IsPlaced = grid.OccupyTiles(gridPoints, this);

        // Snap position when locked in place
        transform.position = new Vector3(gridPoints.First().x, gridPoints.First().y);

        return IsPlaced;
    }

    public virtual uint GetTraversalCost()
    {
        // Walk-through occupants cost nothing and indestructible ones a flat 1,000,000.
        // Destroyable ones use max Health rather than currentHealth, so TraversalCost 0 and Health
        // 100 give 0 + 100 + 50 = 150.
        if (CanWalkThrough)
        {
            return 0;
        }
        
        if (!Destroyable)
        {
            return 1000000;
        }
        
        return (uint) (TraversalCost + Health + BaseTraversalCost);
    }

    public virtual void MoveTo(Point2D point)
    {
        if (!grid.IsWithinBounds(point))
        {
            return;
        }

        // Clear the current tiles
        grid.ReleaseOccupant(this);
            
        // Move the GameObject
        transform.position = new Vector3
        (
            Mathf.Round(point.x),
            Mathf.Round(point.y),
            transform.position.z
        );
    }

    public Point2D[] GetGridPoints()
    {
        var x = (int)Mathf.Round(transform.position.x);
        var y = (int)Mathf.Round(transform.position.y);

        var gridPoints = new List<Point2D>((int)(Width * Height));

        for (var i = 0; i < Width; i++)
        {
            for (var j = 0; j < Height; j++)
            {
                // Points go column by column, so a 2 by 2 occupant at (3.4, 7.6) yields (3,8),
                // (3,9), (4,8), (4,9).
                gridPoints.Add(new Point2D(x + i, y + j));
            }
        }

        return gridPoints.ToArray();
    }

    public float GetCurrentHealth()
    {
        return currentHealth;
    }

    public float GetMaxHealth()
    {
        return Health;
    }
}
