/*
 * Adds extension methods to TextBox that forward to the TextBoxAutoComplete registered for that
 * box in PageCache. When a box has none, each method returns a neutral result (false, 0, an empty
 * list or null) or does nothing, so callers need not check for registration first. SeachData also
 * finds the box's bound entry and loads its metadata from MetadataCache2, then resolves a value
 * from a data source with the static ResolveValue.
 */
using System;
using System.Collections.Generic;
using App.Caching;
using ZENSANIA.Windows.UI.Controls;

namespace System.Windows.Forms
{ 
    public static class TextBoxExtensions
    {
        public static bool AutoCompleteIsShow(this TextBox textBox)
        {
            // A null result means this box has no auto-complete registered.
            TextBoxAutoComplete autoComplete = PageCache.Instance.Get(textBox);
            if (autoComplete == null)
                return false;
            return autoComplete.AutoCompleteIsShow(textBox);
        }
        /// <summary>
        /// Without an auto-complete this returns 0.
        /// </summary>
        public static int GetTake(this TextBox textBox)
        {
            TextBoxAutoComplete autoComplete = PageCache.Instance.Get(textBox);
            if (autoComplete == null)
                return 0;
            return autoComplete.GetTake(textBox);
        }
        /// <summary>
        /// A new empty list is returned rather than null, so callers can iterate the result
        /// directly.
        /// </summary>
        public static List<ZENSANIA.Metadatas.InputMetadata.ConditionColumn> GetCondition(this TextBox textBox)
        {
            TextBoxAutoComplete autoComplete = PageCache.Instance.Get(textBox);
            if (autoComplete == null)
                return new List<ZENSANIA.Metadatas.InputMetadata.ConditionColumn>();
            return autoComplete.GetCondition(textBox);
        }
        public static object GetSelectedItem(this TextBox textBox)
        {
            TextBoxAutoComplete autoComplete = PageCache.Instance.Get(textBox);
            if (autoComplete != null)
                return autoComplete.GetSelectedItem(textBox);
            return null;
        }
        public static object GetSelectedValue(this TextBox textBox)
        {
            TextBoxAutoComplete autoComplete = PageCache.Instance.Get(textBox);
            if (autoComplete != null)
                return autoComplete.GetSelectedValue(textBox);
            return null;
        }
        /// <summary>
        /// With no auto-complete the value is silently dropped; the same applies to
        /// SetSelectedValue and OpenAutoComplete.
        /// </summary>
        public static void SetSelectedItem(this TextBox textBox,object value)
        {
            TextBoxAutoComplete autoComplete = PageCache.Instance.Get(textBox);
            if (autoComplete != null)
                autoComplete.SetSelectedItem(textBox, value);
        }
        public static void SetSelectedValue(this TextBox textBox, object value)
        {
            TextBoxAutoComplete autoComplete = PageCache.Instance.Get(textBox);
            if (autoComplete != null)
                autoComplete.SetSelectedValue(textBox, value);
        }
        public static void OpenAutoComplete(this TextBox textBox, object dataSource)
        {
            TextBoxAutoComplete autoComplete = PageCache.Instance.Get(textBox);
            if(autoComplete==null)
                return;
            autoComplete.OpenDropDown(textBox,dataSource);
        }
        /// <summary>
        /// 查找数据集，注意：该方法没有执行事件
        /// </summary>
        public static object SeachData(this TextBox textBox,object dataSource)
        {
            // The condition is the box's text with surrounding whitespace removed, so "  abc "
            // searches for "abc".
            return textBox.SeachData(dataSource, textBox.Text.Trim());
        }
        public static object SeachData(this TextBox textBox,object dataSource,string condition)
        {
            TextBoxAutoComplete autoComplete = PageCache.Instance.Get(textBox);
            if (autoComplete == null)
                return null;
            // The entry binds this box to a metadata id. If there is no entry, nothing can be
            // resolved and null is returned.
            var binding = autoComplete.GetEntry(textBox);
            if (binding == null)
                return null;
            // Metadata is looked up by the bound id, and null is returned if none is found.
            ZENSANIA.Metadatas.InputMetadata im = MetadataCache2.GetMetadata(binding.GetMetadataId());
            if (im == null)
                return null;
            // The bound id, its metadata, the data source and the condition are all passed to
            // ResolveValue, which produces the result.
            return ZENSANIA.Windows.UI.Controls.TextBoxAutoComplete.ResolveValue(binding.GetMetadataId(), im, dataSource, condition);
        }
    }
}
