/*
 * Eases an object's scale, and optionally its material tint, from a start value to a target each
 * frame, restarting from the start values every time the object is enabled.
 */
using UnityEngine;

public class LerpScale : MonoBehaviour
{
    [SerializeField] float lerpSpeed = 12.5f;
    [SerializeField] Vector3 setScale = Vector3.one;
    [SerializeField] Vector3 originScale = Vector3.one;

    [SerializeField] bool
        lerpMaterial = false;
    [SerializeField] float
        materialLerpSpeed = 12.5f;
    [SerializeField] Color
        setColor = Color.clear,
        originColor;
    Material mat;

    private void OnEnable()
    {
        transform.localScale = originScale;

        if (lerpMaterial)
        {
            // Reading .material gives this renderer its own material, so tinting it leaves other
            // objects unchanged.
            mat = GetComponent<MeshRenderer>().material;
            mat.SetColor("_TintColor", originColor);
        }
    }

    // Update is called once per frame
    void Update()
    {
        // Exponential easing: each frame covers lerpSpeed × deltaTime of the remaining gap.
        transform.localScale = Vector3.Lerp(transform.localScale, setScale, lerpSpeed * Time.deltaTime);

        if (lerpMaterial)
        {
            mat.SetColor("_TintColor", Color.Lerp(mat.GetColor("_TintColor"), setColor, materialLerpSpeed * Time.deltaTime));
        }
    }
}
