/*
 * Each frame, compares the Image's sprite and override sprite with the copies cached in Awake.
 * When one changes, it caches the new value and passes it to SetSprite or SetOverrideSprite.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
[RequireComponent(typeof(EtcAlphaFixer))]
public class EtcAlphaFixerUpdateImageSprite : MonoBehaviour {
    private Sprite _overrideImageSprite;
    private Sprite _imageSprite;
    private Image _image;
	
    // Use this for initialization
    private void Awake() 
    {
        _image = GetComponent<Image>();
            
        if (_image) {
            _imageSprite = _image.sprite;
            _overrideImageSprite = _image.overrideSprite;          
        }
    }
	
    // Update is called once per frame
    private void Update() 
    {
        if (_image) {
            // An override change is handled only while the override differs from the main sprite.
            // If the two match, the cached override keeps its old value.
            if (_image.sprite != _image.overrideSprite) {
                if (_image.overrideSprite != _overrideImageSprite) {
                    _overrideImageSprite = _image.overrideSprite;
                    _image.SetOverrideSprite(_overrideImageSprite);
                } 
            }
				
            // The main sprite is checked on its own, so a sprite change is applied even when the
            // override check was skipped.
            if (_image.sprite != _imageSprite) {
                _imageSprite = _image.sprite;												
                _image.SetSprite(_imageSprite);
            }
        }            
    }
}
