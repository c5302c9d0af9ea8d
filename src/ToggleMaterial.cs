/*
 * Swaps the material of this object's Graphic according to a referenced Toggle. The Graphic keeps
 * its original material while the toggle is on and uses the configured material while it is off.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class ToggleMaterial : MonoBehaviour
{
	[SerializeField] private Toggle toggle;
	[SerializeField] private Material material;
	private Material originMaterial;
	private Graphic graphic;

	private void Start()
	{
		// Throwing here stops setup before any listener is added.
		if (toggle == null)
		{
			throw new Exception("Toggle component missing!");
		}
		
		graphic = gameObject.GetComponent<Graphic>();
		
		if (graphic == null)
		{
			throw new Exception("Graphic component missing!");
		}

		// The original is captured before the first swap so it can be restored whenever the toggle
		// turns back on.
		originMaterial = graphic.material;

		ToggleChanged(toggle.isOn);
		toggle.onValueChanged.AddListener(ToggleChanged);
	}

	private void ToggleChanged(bool selected)
	{
		graphic.material = selected ? originMaterial : material;
	}
}
