using UnityEngine;

/// <summary>
/// Drag-to-pan: while the mouse is held the camera follows the drag, so the point first pressed stays
/// under the pointer. BoundedCamera clamps the result in LateUpdate.
/// </summary>
[RequireComponent(typeof(Camera))]
public class DragCamera : MonoBehaviour
{
    private Camera dragCamera;
    private Vector3 dragOrigin;

    private void Awake()
    {
        dragCamera = GetComponent<Camera>();
    }

    private void Update()
    {
        if (Input.GetMouseButtonDown(0))
        {
            dragOrigin = dragCamera.ScreenToWorldPoint(Input.mousePosition);
        }
        else if (Input.GetMouseButton(0))
        {
            transform.position += dragOrigin - dragCamera.ScreenToWorldPoint(Input.mousePosition);
        }
    }
}
