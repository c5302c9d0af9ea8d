/*
 * Gives the Graphic its own copy of its material and keeps two shader colours on that copy in step
 * with the component: _Color follows the Graphic's tint and _LerpColor follows lerpColor. Update
 * calls Refresh whenever either colour differs from the last frame's value. Start records the
 * starting colours, and OnDestroy writes them back before it destroys the copy.
 */
using UnityEngine;
using UnityEngine.UI;

///<summary>Lerps selected UI component towards a solid color by using a given shader. Shader is to be applied to graphic material.
///Shader can be found in "Art/Shaders". Graphic must have shader assigned.
///Allows for shader microupdates by editing and updating the shader file without changing the materials.</summary>

[RequireComponent(typeof(Graphic))]
public class LerpToSolidColor : MonoBehaviour
{
    private const string SHADER_NAME = "UI/Lerp To Solid Color";
    private const string SHADER_LERP_PROPERTY_NAME = "_LerpColor";
    private const string SHADER_TINT_PROPERTY_NAME = "_Color";

    public bool HasValidMaterialAssigned
    {
        get
        {
            return Material != null && Material.shader.name == SHADER_NAME;
        }
    }

    [SerializeField]
    Color lerpColor = Color.clear;

    private Color startLerpColor;

    private Color startTintColor;

    /// <summary>
    /// -1 means the ID has not been looked up yet; after the first access the ID is cached.
    /// </summary>
    int shaderLerpPropertyId = -1;
    int ShaderLerpPropertyId
    {
        get
        {
            if (shaderLerpPropertyId == -1)
            {
                shaderLerpPropertyId = Shader.PropertyToID(SHADER_LERP_PROPERTY_NAME);
            }

            return shaderLerpPropertyId;
        }
    }

    int shaderTintPropertyId = -1;
    int ShaderTintPropertyId
    {
        get
        {
            if (shaderTintPropertyId == -1)
            {
                shaderTintPropertyId = Shader.PropertyToID(SHADER_TINT_PROPERTY_NAME);
            }

            return shaderTintPropertyId;
        }
    }

    private Graphic graphicComponent;
    public Graphic GraphicComponent
    {
        get
        {
            return graphicComponent ?? (graphicComponent = GetComponent<Graphic>());
        }
    }

    private Material Material
    {
        get
        {
            return GraphicComponent.material;
        }
    }


    void Start()
    {
        startLerpColor = lerpColor;
        startTintColor = GraphicComponent.color;
        Refresh();
    }

    void OnEnable()
    {
        Refresh();
    }

    private Color prevTintColor;
    private Color prevLerpColor;

    void Update()
    {
        // Both previous colours start as (0,0,0,0), so a Graphic with a visible tint triggers a
        // refresh on the first Update.
        if (prevTintColor != GraphicComponent.color || prevLerpColor != lerpColor)
        {
            prevTintColor = GraphicComponent.color;
            prevLerpColor = lerpColor;
            Refresh();
        }
    }

    private Material materialInstance;

    public void Refresh()
    {
        if (Material != null)
        {
            // When the Graphic's material is not the stored copy, on the first run or after the
            // material is reassigned, the old copy is destroyed and a fresh one is made from the
            // current material. Colour writes then go only to this component's copy.
            if (Material != materialInstance)
            {
                if (materialInstance != null)
                {
                    Destroy(materialInstance);
                }
                materialInstance = new Material(Material);
                GraphicComponent.material = materialInstance;
            }
            // After the swap, Material returns the copy, so both SetColor calls write to it.
            Material.SetColor(ShaderTintPropertyId, GraphicComponent.color);
            Material.SetColor(ShaderLerpPropertyId, lerpColor);
        }
    }

    void OnDestroy()
    {
        lerpColor = startLerpColor;
        // Restores the tint recorded in Start before the copied material is destroyed.
        GraphicComponent.color = startTintColor;
        if (materialInstance != null)
        {
            Destroy(materialInstance);
        }
    }
}
