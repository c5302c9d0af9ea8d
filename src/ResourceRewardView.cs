/*
 * Shows one reward icon, either picked by key from one of two sprite libraries or loaded as an
 * item sprite pair through the injected loader. Awake first passes null to both icons.
 * SetIsoItemName starts a coroutine that waits on the loader, then fills the main icon and, as its
 * pair, the second icon.
 */
using System.Collections;
using PearlsPeril.Island;
using Shared.Scripts.UI;
using PearlsPeril.Shared;
using UnityEngine;
using UnityEngine.UI;
using Alsanor.MinMVC;
using Alsanor.UguiExtensions.SpriteLibrary;

public class ResourceRewardView : ContextBehaviour
{
    [SerializeField]
    Image icon;
    [SerializeField] 
    Image secondIcon;

    [SerializeField]
    SpriteLibrary rewardSprites;
    [SerializeField]
    SpriteLibrary materialRewardSprites;
    
    [Inject]
    public IIsoLoaderService isoLoader;
    
    void Awake()
    {
        context.Inject(this);
        icon.SetSpriteOrDisable(null);
        if (secondIcon != null)
        {
            secondIcon.SetSpriteOrDisable(null);
        }
    }

    void SetSprite(Sprite sprite)
    {
        icon.SetSpriteOrDisable(sprite);
    }

    public void SetIcon(string type)
    {
        SetSprite(rewardSprites[type]);
    }

    public void SetMaterialIcon(string type)
    {
        SetSprite(materialRewardSprites[type]);
    }

    public void SetIsoItemName(string isoItemName)
    {
        StartCoroutine(LoadIsoSpriteRoutine(isoItemName));
    }

    IEnumerator LoadIsoSpriteRoutine(string spriteName)
    {
        var spritesLoader = isoLoader.LoadSpritePair(spriteName, 0);
        // Waits for the load to finish before ReturnValue is read.
        yield return spritesLoader;
        icon.SetSpritePair(spritesLoader.ReturnValue, secondIcon);
    }
}
