using UnityEngine;

/// <summary>
/// Added to a tapped button: it shrinks the button at once and gives it back its size a moment
/// later, in unscaled time so that it also ends while the game is paused, then removes itself.
/// </summary>
public class ButtonClickEffect : MonoBehaviour
{
    public float pressedScale = 0.9f;
    public float duration = 0.15f;

    Vector3 size;
    float timer;

    void Awake()
    {
        size = transform.localScale;
        transform.localScale = size * pressedScale;
    }

    void Update()
    {
        timer += Time.unscaledDeltaTime;
        if (timer >= duration)
        {
            transform.localScale = size;
            Destroy(this);
        }
    }
}
