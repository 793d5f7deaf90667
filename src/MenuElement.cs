/*
 * Animates a UI element between an enabled and a disabled state, chosen by isEnabled. In
 * positional and scale modes, rectValue[0] is the enabled target and rectValue[1] the disabled
 * target; Start snaps to the right one, and LateUpdate eases toward it each frame. Fade mode tints
 * the image instead.
 */
using UnityEngine;
using UnityEngine.UI;

public class MenuElement : MonoBehaviour
{
    RectTransform menuRect = null;
    /// <summary>
    /// Index 0 is the enabled target and index 1 the disabled target, used as either anchored
    /// positions or scales.
    /// </summary>
    [SerializeField] Vector2[] rectValue = new Vector2[2];
    [SerializeField] float lerpSpeed = 0.0f;
    [SerializeField] Image menuImage = null;
    [SerializeField] LerpType lerpType = LerpType.positional;
    enum LerpType { positional, scale, fade }
    public bool isEnabled;

    // Start is called before the first frame update
    void Start()
    {
        menuRect = GetComponent<RectTransform>();

        // Snapping once at start keeps the element from visibly sliding in from its scene-placed
        // position.
        if (lerpType == LerpType.positional)
        {
            if (isEnabled)
                menuRect.anchoredPosition = rectValue[0];
            else
                menuRect.anchoredPosition = rectValue[1];
        }

        if (lerpType == LerpType.scale)
        {
            if (isEnabled)
                menuRect.localScale = rectValue[0];
            else
                menuRect.localScale = rectValue[1];
        }
    }

    public void EnableElement(bool isTrue)
    {
        // Lets UI events set the state; other scripts can also write isEnabled directly.
        isEnabled = isTrue;
    }

    // Update is called once per frame
    void LateUpdate()
    {
        switch (lerpType)
        {
            case LerpType.positional:
                if (isEnabled)
                    menuRect.anchoredPosition = Vector2.Lerp(menuRect.anchoredPosition, rectValue[0], lerpSpeed * Time.deltaTime);
                else
                    menuRect.anchoredPosition = Vector2.Lerp(menuRect.anchoredPosition, rectValue[1], lerpSpeed * Time.deltaTime);
                break;
            case LerpType.scale:
                if (isEnabled)
                    menuRect.localScale = Vector2.Lerp(menuRect.localScale, rectValue[0], lerpSpeed * Time.deltaTime);
                else
                    menuRect.localScale = Vector2.Lerp(menuRect.localScale, rectValue[1], lerpSpeed * Time.deltaTime);
                break;
            case LerpType.fade:
                // Fade mode does nothing without an assigned image.
                if (!menuImage) return;
                // Enabling eases the colour toward opaque white, while disabling drops it at once
                // to fully transparent.
                if (isEnabled)
                    menuImage.color = Color.Lerp(menuImage.color, Color.white, lerpSpeed * Time.deltaTime);
                else
                    menuImage.color = new Color(0, 0, 0, 0);
                break;
        }
    }
}
