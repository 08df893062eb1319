/*
 * Builds the HEO node for a GameObject and adds an HEOAnimator component to it when the object has
 * an Animator or an Animation component.
 */
using UnityEngine;

namespace ALVERIX.VketCloudSDK.FileManagement
{
    public static class HEOGameObjectBuilder
    {
        public static global::HEOExporter.HEO.CHEOGameObject Build(GameObject gameObject)
        {
            var rootHEOGameObject = HEOExporter.FindNode(gameObject);

            if (gameObject.GetComponent<Animator>() != null || gameObject.GetComponent<Animation>() != null)
            {
                rootHEOGameObject.AddHEOComponent(new HEOAnimator(rootHEOGameObject, gameObject));
            }

            return rootHEOGameObject;
        }
    }
}
