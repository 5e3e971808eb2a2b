/*
 * Pools AssetItem and TextItem objects in two stacks owned by a single scene instance. The getters
 * pop a pooled item and reset it through FactoryClear, or instantiate the prefab when the stack is
 * empty. ReturnItem deactivates an item, resets its rotation, parents it under the factory and
 * pushes it back. Awake must run before any static call, since every method reads Instance.
 */
namespace PELVOTIX.Editor
{
    using System.Collections.Generic;
    using UnityEngine;

    public class ItemWrapperFactory : MonoBehaviour
    {
        public static ItemWrapperFactory Instance;

        [SerializeField]
        private GameObject assetItemPrefab;
        [SerializeField]
        private GameObject texteItemPrefab;

        public Stack<TextItem> Texts;
        public Stack<AssetItem> Assets;

        void Awake()
        {
            // A second factory destroys its whole GameObject at once, so the first instance and
            // its pools stay in use.
            if (Instance != null)
            {
                DestroyImmediate(gameObject);
                return;
            }

            Instance = this;

            Texts = new Stack<TextItem>();
            Assets = new Stack<AssetItem>();
        }

        public static AssetItem GetAssetItem()
        {
            if (Instance.Assets.Count > 0)
            {
                AssetItem toRtn = Instance.Assets.Pop();
                toRtn.FactoryClear();
                return toRtn;
            }
            {
                // Freshly instantiated items skip FactoryClear; only reused ones are reset.
                return Instantiate(Instance.assetItemPrefab).GetComponent<AssetItem>();
            }
        }

        public static TextItem GetTextItem()
        {
            if (Instance.Texts.Count > 0)
            {
                TextItem toRtn = Instance.Texts.Pop();
                toRtn.FactoryClear();
                return toRtn;
            }
            {
                return Instantiate(Instance.texteItemPrefab).GetComponent<TextItem>();
            }
        }

        /// <summary>
        /// The parameter takes object so either kind can be returned through one call; a value that
        /// is neither an AssetItem nor a TextItem is ignored.
        /// </summary>
        public static void ReturnItem(object i)
        {            
            if (i is AssetItem)
            {
                ((AssetItem)i).gameObject.SetActive(false);

                ((AssetItem)i).transform.localRotation = Quaternion.identity;
                ((AssetItem)i).transform.SetParent(Instance.transform, false);

                Instance.Assets.Push(i as AssetItem);

                return;
            }

            if (i is TextItem)
            {
                ((TextItem)i).gameObject.SetActive(false);

                ((TextItem)i).transform.localRotation = Quaternion.identity;
                ((TextItem)i).transform.SetParent(Instance.transform, false);

                Instance.Texts.Push(i as TextItem);

                return;
            }
        }
    }
}
