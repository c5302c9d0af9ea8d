/*
 * Plays a card flip on target with DOTween. A jump tween goes up and back over duration while two
 * quarter turns around Y run, and the visible face swaps between them; Reset restores the face-up
 * state.
 */
using DG.Tweening;
using System.Collections;
using UnityEngine;

public class CardSpinner : MonoBehaviour
{
    [SerializeField]
    private GameObject front;
    [SerializeField]
    private GameObject back;

    public Transform target;
    [SerializeField]
    private float duration = 2f;
    [SerializeField]
    private float jumpHeight = 2f;

    private bool flipped;

    public void Reset()
    {
        flipped = false;

        front.SetActive(true);
        back.SetActive(false);

        target.rotation = Quaternion.Euler(Vector3.zero);
    }

    public void Flip()
    {
        StartCoroutine(SpinningRoutine());
    }

    IEnumerator SpinningRoutine()
    {
        target.DOMoveY(target.position.y + jumpHeight, duration / 2f).SetLoops(2, LoopType.Yoyo);

        var targetRotation = -Vector3.up * 90f;
        yield return target.DORotate(targetRotation, duration / 2f).WaitForCompletion();

        front.SetActive(flipped);
        back.SetActive(!flipped);

        // Jumps to the opposite 90° so the second half turns in from the other edge instead of
        // unwinding the first.
        target.rotation = Quaternion.Euler(targetRotation * -1f);
        yield return target.DORotate(Vector3.zero, duration / 2f).WaitForCompletion();

        flipped = !flipped;
    }
}
