/*
 * Keeps one lazily created, process-wide instance that maps each TextBox to its
 * TextBoxAutoComplete. Add registers or replaces a pairing, and Get looks it up later by the same
 * TextBox.
 */
using ZENSANIA.Windows.UI.Controls;
using System.Collections.Generic;
using System.Windows.Forms;
using System;

namespace App.Caching
{
    internal class PageCache
    {
        private static PageCache instance;  // 单例实例
        private static object objlock = new object();  // 防止线程争用
        private Dictionary<TextBox, TextBoxAutoComplete> autoCompletes = new Dictionary<TextBox, TextBoxAutoComplete>();

        public static PageCache Instance
        {
            get
            {
                // The first check skips the lock once the instance exists. The second check,
                // inside the lock, stops two threads that both saw null from each creating one.
                if (instance == null)
                {
                    lock (objlock)
                    {
                        if (instance == null)
                            instance = new PageCache();
                    }
                }
                return instance;
            }
        }

        /// <summary>
        /// 添加关联关系,textbox和textboxautocomplete
        /// </summary>
        public void Add(TextBox textbox, TextBoxAutoComplete autoComplete, Guid viewId)
        {
            // An empty viewId makes the call do nothing, so no pairing is stored.
            if (viewId == Guid.Empty)
                return;
            // The indexer replaces an existing pairing, because Dictionary.Add would throw
            // ArgumentException on a duplicate key.
            if (autoCompletes.ContainsKey(textbox))
            {
                lock (autoCompletes)
                { autoCompletes[textbox] = autoComplete; }
                return;
            }
            lock (autoCompletes)
            { autoCompletes.Add(textbox, autoComplete); }
        }

        public TextBoxAutoComplete Get(TextBox textbox)
        {
            if (autoCompletes.ContainsKey(textbox))
                return autoCompletes[textbox];
            // A TextBox that was never added yields null instead of an exception.
            return null;
        }
    }
}
