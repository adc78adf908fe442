/*
 * Switches TextMeshPro text to a language-specific set of styles by overwriting the contents of
 * one shared default style sheet. SetFontAssetBasedOnCurrentLanguage maps the current localization
 * language code to one of five source sheets. ChangeStyleList then copies that sheet's styles into
 * the default sheet through reflection and marks every active TextMeshProUGUI dirty, so existing
 * text is rebuilt with the new styles. ResetDynamicAtlases separately clears the data of the
 * Japanese, Korean and Chinese dynamic fonts.
 */
using System.Collections.Generic;
using System.Reflection;
using I2.Loc;
using Sirenix.OdinInspector;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace PC.UI
{
    public class PCUITextStylesController : MonoBehaviour
    {
        #region properties
        
        /// <summary>
        /// The one sheet whose style list is overwritten; the five language sheets are only read
        /// from.
        /// </summary>
        [FoldoutGroup("Properties", expanded: true), SerializeField]
        private TMP_StyleSheet DefaultStyleSheet = null;
        
        [FoldoutGroup("Properties", expanded: true), SerializeField]
        private TMP_StyleSheet StandardStyleSheet = null;
        
        [FoldoutGroup("Properties", expanded: true), SerializeField]
        private TMP_StyleSheet ChineseStyleSheet = null;
        
        [FoldoutGroup("Properties", expanded: true), SerializeField]
        private TMP_StyleSheet ChineseTraditionalStyleSheet = null;
        
        [FoldoutGroup("Properties", expanded: true), SerializeField]
        private TMP_StyleSheet JapaneseStyleSheet = null;
        
        [FoldoutGroup("Properties", expanded: true), SerializeField]
        private TMP_StyleSheet KoreanStyleSheet = null;
        
        [FoldoutGroup("Properties", expanded: true), SerializeField]
        private TMP_FontAsset JapaneseDynamicFont = null;
        
        [FoldoutGroup("Properties", expanded: true), SerializeField]
        private TMP_FontAsset KoreanDynamicFont = null;
        
        [FoldoutGroup("Properties", expanded: true), SerializeField]
        private TMP_FontAsset ChineseDynamicFont = null;
        
        [FoldoutGroup("Properties", expanded: true), SerializeField]
        private TMP_FontAsset ChineseTraditionalDynamicFont = null;

        #endregion

        #region API

        /// <summary>
        /// Replaces the styles of the default style sheet with those of the Simplified Chinese stylesheet.
        /// </summary>
        public void ChangeStyleSheetToSimplifiedChinese()
        {
            ChangeStyleList(ChineseStyleSheet);
        }
        
        /// <summary>
        /// Replaces the styles of the default style sheet with those of the Traditional Chinese stylesheet.
        /// </summary>
        public void ChangeStyleSheetToTraditionalChinese()
        {
            ChangeStyleList(ChineseTraditionalStyleSheet);
        }
        
        /// <summary>
        /// Replaces the styles of the default style sheet with those of the Japanese stylesheet.
        /// </summary>
        public void ChangeStyleSheetToJapanese()
        {
            ChangeStyleList(JapaneseStyleSheet);
        }

        /// <summary>
        /// Replaces the styles of the default style sheet with those of the Korean stylesheet.
        /// </summary>
        public void ChangeStyleSheetToKorean()
        {
            ChangeStyleList(KoreanStyleSheet);
        }

        /// <summary>
        /// Replaces the styles of the default style sheet with those of the standard stylesheet.
        /// </summary>
        public void ChangeStyleSheetToStandard()
        {
            ChangeStyleList(StandardStyleSheet);
        }
        
        /// <summary>
        /// Resets the dynamic font atlases.
        /// </summary>
        public void ResetDynamicAtlases()
        {
            JapaneseDynamicFont.ClearFontAssetData(false);
            KoreanDynamicFont.ClearFontAssetData(false);
            ChineseDynamicFont.ClearFontAssetData(false);
            ChineseTraditionalDynamicFont.ClearFontAssetData(false);
        }

        #endregion

        #region helper

        private void ChangeStyleList(TMP_StyleSheet targetStyleListSheet)
        {
            // Reaches the non-public m_StyleList field and TMP_Style's non-public (string, string,
            // string) constructor through reflection; if either is not found, the method returns
            // and the default sheet keeps its current styles.
            FieldInfo styleListField = typeof(TMP_StyleSheet).GetField("m_StyleList", BindingFlags.NonPublic | BindingFlags.Instance);
            System.Type[] constructorParams = { typeof(string), typeof(string), typeof(string) };
            ConstructorInfo styleConstructor = typeof(TMP_Style).GetConstructor(BindingFlags.NonPublic | BindingFlags.Instance, null, constructorParams, null);
            
            if (styleListField == null || styleConstructor == null) return;
            
            List<TMP_Style> defaultStyleSheet = (List<TMP_Style>)styleListField.GetValue(DefaultStyleSheet);
            List <TMP_Style> targetStyleSheet = (List<TMP_Style>)styleListField.GetValue(targetStyleListSheet);
            
            // Clearing first leaves the default sheet with exactly the target's styles, in the
            // target's order.
            defaultStyleSheet.Clear();
            foreach (var style in targetStyleSheet)
            {
                // Each style is rebuilt as a new object from its name and opening and closing
                // definitions, so the default sheet shares no TMP_Style instances with the source
                // sheet; RefreshStyle then recomputes the style's data from those definitions.
                object[] constructorArgs = { style.name, style.styleOpeningDefinition, style.styleClosingDefinition };
                TMP_Style tmp = (TMP_Style)styleConstructor.Invoke(constructorArgs);
                tmp.RefreshStyle();
                defaultStyleSheet.Add(tmp);
            }
            
            RefreshActiveTextComponents();
        }

        private void RefreshActiveTextComponents()
        {
            // RefreshStyles updates the sheet from its new list, and SetAllDirty on each text
            // forces a rebuild so text already on screen uses the swapped styles;
            // FindObjectsOfType returns only active objects, so inactive text is not marked here.
            DefaultStyleSheet.RefreshStyles();

            var textComponents = FindObjectsOfType<TextMeshProUGUI>();
            foreach (TextMeshProUGUI tmp in textComponents)
            {
                tmp.SetAllDirty();
            }
        }
        
        public void SetFontAssetBasedOnCurrentLanguage()
        {
            // Matches the code exactly: only zh-TW, zh-CN, ja and ko get their own sheets, and any
            // other code, such as "en" or "zh", gets the standard sheet.
            string language = LocalizationManager.CurrentLanguageCode;

            switch (language)
            {
                case "zh-TW":
                    ChangeStyleSheetToTraditionalChinese();
                    break;
                case "zh-CN":
                    ChangeStyleSheetToSimplifiedChinese();
                    break;
                case "ja":
                    ChangeStyleSheetToJapanese();
                    break;
                case "ko":
                    ChangeStyleSheetToKorean();
                    break;
                default:
                    ChangeStyleSheetToStandard();
                    break;
            }
        }
        
        #endregion
    }
}
