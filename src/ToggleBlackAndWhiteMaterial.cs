/*
 * Swaps this Image between its original material while the Toggle is on and a black-and-white
 * material while it is off.
 */
using System;
using DG.Tweening;
using PearlsPeril.Shared;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class ToggleBlackAndWhiteMaterial : MonoBehaviour
{
    [SerializeField] private Toggle toggle;
    [SerializeField] private Material bwMaterialPrefab;
    private Material originMaterial;

    private Image _image;
    private Material _bwMaterial;

    void Awake()
    {
        if (toggle == null) {
            throw new Exception("Toggle component missing!");
        }

        _image = this.GetComponent<Image>();
        originMaterial = _image.material;
        // Instantiated per component, so each holds its own copy instead of sharing the asset.
        _bwMaterial = Instantiate(bwMaterialPrefab);

        // Applies the starting state before subscribing, as onValueChanged reports only later
        // changes.
        ToggleChanged(toggle.isOn);
        toggle.onValueChanged.AddListener(ToggleChanged);
    }

    void ToggleChanged(bool selected)
    {
        _image.material = !selected ? _bwMaterial : originMaterial;
    }
}
