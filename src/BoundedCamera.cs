using UnityEngine;

[RequireComponent(typeof(Camera))]
public class BoundedCamera : MonoBehaviour {
    //The camera
    new private Camera camera;

    //The Level Background Sprite's renderer
    public SpriteRenderer spriteBounds;

    //The padding ratio relative to the camera's size
    public float paddingRatio = 1f;

    // Use this for initialization
    void Start () {
        camera = GetComponent<Camera>();
    }
	
	/// <summary>
	/// Runs after every Update, so the limit applies to wherever this frame's movement left the
	/// camera.
	/// </summary>
	void LateUpdate() {
        float srcHalfHeight = camera.orthographicSize;  //(to-camera start) distance
        float srcHalfWidth = srcHalfHeight * Screen.width / Screen.height;  //distance from (to-camera start)
        float destHalfWidth = spriteBounds.sprite.bounds.size.x/2.0f;   //distance from (image-center)
        float destHalfHeight = spriteBounds.sprite.bounds.size.y / 2.0f;//distance from (image-center)
        // Example: size 5 at 16:9 gives a half width of 8.89. A 20-wide sprite at x 0 with ratio 1
        // limits x to -1.11..1.11, which puts the camera's edges on the sprite's edges.
        float xSpriteBoundsLeft = spriteBounds.transform.position.x + paddingRatio * (srcHalfWidth - destHalfWidth);    //left-bound center
        float xSpriteBoundsRight = spriteBounds.transform.position.x + paddingRatio * (destHalfWidth - srcHalfWidth);    //right-bound center
        float ySpriteBoundsBottom = spriteBounds.transform.position.y + paddingRatio * (srcHalfHeight - destHalfHeight);    //bottom-bound center
        float ySpriteBoundsUpper = spriteBounds.transform.position.y + paddingRatio * (destHalfHeight - srcHalfHeight);    //upper-bound center
        // z is copied unchanged so the camera keeps its depth.
        Vector3 prepos = new Vector3( transform.position.x, transform.position.y, transform.position.z );
        prepos.x = Mathf.Clamp(prepos.x, xSpriteBoundsLeft, xSpriteBoundsRight);
        prepos.y = Mathf.Clamp(prepos.y, ySpriteBoundsBottom, ySpriteBoundsUpper);
        this.transform.position = prepos;
    }
}
