using UnityEngine;

/// <summary>
/// Floats a currency label upward, slowing down as it goes, then fades it and destroys it after
/// lifeTime seconds.
/// </summary>
[RequireComponent(typeof(TMPro.TextMeshPro))]
public class CurrencyTextController : MonoBehaviour
{
    public float speedY = 40;
    public float lifeTime = 2;
    public float translationY = 20;
    public float fadeOutTime = 0.5f;
    public float frictionStrenght = 4f;

    private float elapsedLifeTime = 0;
    private TMPro.TextMeshPro TMPRenderer;
    private Vector3 startPosition;

    void Awake()
    {
        TMPRenderer = gameObject.GetComponent<TMPro.TextMeshPro>();
    }


    void Update()
    {
        elapsedLifeTime += Time.deltaTime;

        var objPos = gameObject.transform.position;

        // The further the game object goes, the lower the step. 
        float localScaleY = elapsedLifeTime * speedY;
        // The speed falls as 1/elapsed. With the defaults at 0.5s, localScaleY is 20, so
        // localSpeed is 20/20/4 = 0.25.
        float localSpeed = translationY / localScaleY / frictionStrenght;
        float step = Time.deltaTime * speedY * localSpeed;

        float targetY = objPos.y + step;

        // A start y of 0 marks "not captured yet", so an object spawned at exactly y = 0 keeps
        // recapturing its start.
        if (startPosition.y == 0)
        {
            startPosition = objPos;
        }

        float maxGoalY = startPosition.y + translationY;

        // Movement stops for good once a step would pass start + translationY.
        if (targetY <= maxGoalY)
        {
            objPos.y += step;
            gameObject.transform.position = objPos;
        }

        // Fading starts at lifeTime - fadeOutTime, 1.5s with the defaults.
        if (elapsedLifeTime >= lifeTime - fadeOutTime)
        {
            // Alpha drops by 1/fadeOutTime per second, so it reaches zero over the last
            // fadeOutTime seconds, just as the label is destroyed.
            TMPRenderer.alpha -= Time.deltaTime / fadeOutTime;
        }

        if (elapsedLifeTime >= lifeTime)
        {
            Destroy(gameObject);
        }
    }
}
