using UnityEngine;
using UnityEngine.EventSystems;

namespace Assets.Src.UI
{
    /// <summary>
    /// Keeps the map still while this UI element is dragged: the camera's drag-to-pan is off meanwhile.
    /// </summary>
    public class DragCameraDisabler : MonoBehaviour
    {
        private DragCamera dragCamera;

        protected void Start()
        {
            this.dragCamera = Camera.main.GetComponent<DragCamera>();
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            this.dragCamera.enabled = false;
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            this.dragCamera.enabled = true;
        }
    }
}
