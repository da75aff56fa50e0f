using System.Collections.Generic;
using UnityEngine;

// use this namesapced declaration so we
// don't have to modify all files that reference
// the UILoadingScreenBasicData
namespace SELDELOR.UI
{
    /// <summary>
    /// Fields shared by all loading screen entries; subclasses add their own lookup key.
    /// </summary>
    public abstract class UILoadingScreenAbstractDataItem
    {
        public UILoadingScreenTemplate template;
        public string titleText;
        public string detailsText;
        public Sprite backgroundSprite;
        /// <summary>
        /// A negative value means no override, so the default fade speed applies.
        /// </summary>
        public float fadeSpeedOverride = -1.0f; // any value less than 0.0f won't be used
    }

    /// <summary>
    /// abstract class for loading screen data, uses the UILoadingScreenAbstractDataItem as the data store item
    /// </summary>
    /// <typeparam name="T">a derived type from UILoadingScreenAbstractDataItem</typeparam>
    public class UILoadingScreenAbstractData<T> : ScriptableObject where T : UILoadingScreenAbstractDataItem
    {
        public List<T> data;
    }
}
