using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(LineRenderer))]
public class ScrollingTexture : MonoBehaviour
{
    public Vector2 scrollingSpeed = new Vector2(2f, 0);
    public int staticNumber;
    private LineRenderer lineRenderer;
    private Material material;
    /// <summary>
    /// Offsets are shared by every instance with the same staticNumber, so their lines scroll in
    /// step.
    /// </summary>
    private static Dictionary<int, Vector2> TextureOffsets = new Dictionary<int, Vector2>();
    /// <summary>
    /// The staticNumbers that have a master.
    /// </summary>
    private static HashSet<int> MasterTimeManagerSet = new HashSet<int>();
    private bool masterTimeManager = false;

    private void Start()
    {
        lineRenderer = GetComponent<LineRenderer>();
        material = lineRenderer.material;
        if (material == null)
            Debug.LogWarning($"{name} has a line renderer with no material assigned. It is expected for {typeof(ScrollingTexture)}");
    }

    private void OnEnable()
    {
        if (MasterTimeManagerSet.Add(staticNumber))
        {
            // The first instance of a staticNumber to be enabled is the only one that advances its
            // shared offset; the others just read it.
            masterTimeManager = true;
        }
    }

    private void OnDisable()
    {
        if (masterTimeManager)
        {
            // Freeing the number lets the next instance with it to be enabled or updated take over
            // advancing the offset.
            masterTimeManager = false;
            MasterTimeManagerSet.Remove(staticNumber);
        }
    }

    private void Update()
    {
        if (material == null)
            return;

        if (!TextureOffsets.ContainsKey(staticNumber))
            TextureOffsets.Add(staticNumber, Vector3.zero);

        // An instance whose number has lost its master takes over.
        masterTimeManager = masterTimeManager || MasterTimeManagerSet.Add(staticNumber);
        // With a speed of (2, 0), one second moves the offset 2 units along x.
        if (masterTimeManager)
            TextureOffsets[staticNumber] += Time.deltaTime * this.scrollingSpeed; 
        material.mainTextureOffset = TextureOffsets[staticNumber];
    }
}
