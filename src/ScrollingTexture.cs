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
    private static bool MasterTimeManagerSet = false;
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
        if (!MasterTimeManagerSet)
        {
            // The first instance to be enabled is the only one that advances the shared offset;
            // the others just read it.
            masterTimeManager = MasterTimeManagerSet = true;
        }
    }

    private void OnDisable()
    {
        if (masterTimeManager)
        {
            // Clearing the flag lets the next instance whose OnEnable runs take over advancing the
            // offset.
            masterTimeManager = MasterTimeManagerSet = false;
        }
    }

    private void Update()
    {
        if (material == null)
            return;

        if (!TextureOffsets.ContainsKey(staticNumber))
            TextureOffsets.Add(staticNumber, Vector3.zero);

        // With a speed of (2, 0), one second moves the offset 2 units along x.
        if (masterTimeManager)
            TextureOffsets[staticNumber] += Time.deltaTime * this.scrollingSpeed; 
        material.mainTextureOffset = TextureOffsets[staticNumber];
    }
}
