/*
 * Fades this object's Graphic to full opacity when the assigned Toggle is on and to the configured
 * alpha when off, tweened over 0.3 s or set at once.
 */
using DG.Tweening;
using PearlsPeril.Shared;
using System;
using UnityEngine;
using UnityEngine.UI;

public class ToggleAlpha : MonoBehaviour
{
    [SerializeField] private Toggle toggle;
    private Graphic graphic;

    [SerializeField] private float alpha = 0.6f;
    [SerializeField] private bool doTween = true;

    // Use this for initialization
    void Start()
    {
        // Both references are required; a missing one throws in Start.
        if (toggle == null) {
            throw new Exception("Toggle component missing!");
        }

        graphic = this.gameObject.GetComponent<Graphic>();
        if (graphic == null) {
            throw new Exception("Graphic component missing!");
        }

        // Applies the current state once, since the listener reports only later changes.
        ToggleChanged(toggle.isOn);
        toggle.onValueChanged.AddListener(ToggleChanged);
    }

    void ToggleChanged(bool selected)
    {
        if (doTween)
            graphic.DOFade(selected ? 1f : alpha, 0.3f);
        else
            graphic.SetAlpha(selected ? 1f : alpha);
    }
}
