/*
 * On screens narrower than 16:9, the orthographic size is multiplied by 16:9 over the screen
 * ratio, so a 4:3 screen gives a factor of 1.333.
 */
using UnityEngine;
  
public class CameraScaleHelper : MonoBehaviour 
{
    private const float GOLDEN_RATIO = 16f / 9f;

    private void Awake()
    {
        int width = Screen.width;
        int height = Screen.height;
        float ratio = (float)width / (float)height;

        if (ratio < GOLDEN_RATIO)
        {
            float scaleHeight = GOLDEN_RATIO / ratio;
            Camera.main.orthographicSize *= scaleHeight;
        }
    }
}
