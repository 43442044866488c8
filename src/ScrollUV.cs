/*
 * Scrolls the renderer's main texture offset along one axis by speed per second each frame, and
 * sets that axis back to zero once it reaches one.
 */
using UnityEngine;

public class ScrollUV : MonoBehaviour {
    
    public float speed;
    public Direction direction;

    private Vector2 offset;

    public enum Direction {
        Vertical,
        Horizontal
    }

    private void Update() {

        if (direction == Direction.Vertical) {
            offset.y += speed * Time.deltaTime;

            // Setting the offset to zero drops any overshoot: 0.98 plus a step of 0.05 becomes 0,
            // not 0.03.
            if (offset.y >= 1.0f) {
                offset.y = 0.0f;
            }
        } else {
            offset.x += speed * Time.deltaTime;

            if (offset.x >= 1.0f) {
                offset.x = 0.0f;
            }
        }
        
        GetComponent<Renderer>().material.mainTextureOffset = offset;
    }
}
