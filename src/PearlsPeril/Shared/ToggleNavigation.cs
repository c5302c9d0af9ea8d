/*
 * Shows one content object per toggle in a toggle group. On Start it activates the content of the
 * first toggle that is on. On each group change it hides the current content and activates the
 * content matching the changed toggle. This code never deactivates content at start, so the other
 * content objects must begin inactive in the scene. NavigatableContent pairs a toggle with default
 * and platform content.
 */
namespace PearlsPeril.Shared
{
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.UI;

    public class ToggleNavigation : MonoBehaviour
    {
        [SerializeField] ToggleGroup navigationGroup;
        [SerializeField] List<NavigatableContent> contentList;

        private GameObject currentContent;

        private void Start()
        {
            navigationGroup.AddChangedListener(NavigationChanged);
            InitContent();
        }

        private void InitContent()
        {
            foreach (var content in contentList)
            {
                if (content.navigationToggle.isOn)
                {
                    currentContent = PlatformContent(content);
                    currentContent.SetActive(true);
                    break;
                }
            }
        }

        private void NavigationChanged(Toggle toggle)
        {
            // The current content is hidden before the lookup, so a toggle with no matching entry
            // leaves nothing shown.
            if (currentContent != null)
            {
                currentContent.SetActive(false);
            }

            foreach (var content in contentList)
            {
                if (content.navigationToggle == toggle)
                {
                    currentContent = PlatformContent(content);
                    currentContent.SetActive(true);
                    break;
                }
            }
        }

        private GameObject PlatformContent(NavigatableContent content)
        {
            // Returns the default content on every platform; the iOS, WebGL and Android/Amazon
            // fields are not read here.
            return content.content;
        }
    }

    [System.Serializable]
    public class NavigatableContent
    {
        public Toggle navigationToggle;
        public GameObject content;

        public GameObject iOSContent;
        public GameObject webGLContent;
        public GameObject androidAmazonContent;

        public NavigatableContent(Toggle navigationToggle, GameObject content, GameObject iOSContent = null, GameObject webGLContent = null, GameObject androidAmazonContent = null)
        {
            this.navigationToggle = navigationToggle;
            this.content = content;
            // Missing platform variants fall back to the default content. Only objects built
            // through this constructor get this; Unity's serializer sets the fields directly.
            this.iOSContent = iOSContent != null ? iOSContent : content;
            this.webGLContent = webGLContent != null ? webGLContent : content;
            this.androidAmazonContent = androidAmazonContent != null ? androidAmazonContent : content;
        }


    }
}
