/*
 * An extender component that gives each TextBox a metadata ID, an auto-drop-down flag and a
 * next-focus control, and turns boxes with a non-empty ID into lookup inputs. Focus and text
 * events call LoadMergeData, which takes rows from the first source available: a caller's search
 * function, a caller's list filtered in memory, cached rows, or a loader query.
 * ShowDataWindowDropDown then binds those rows into the binding's MetadataGridControl inside a
 * GridDropDown. Picking a row stores it as the binding's selected item and in the box's Tag,
 * writes its text field into the box, moves focus and raises InputComplete. The box is written
 * with Enabled switched off so its own TextChanged does not search again. One shown drop-down,
 * location, mouse filter and shown flag are shared by all bound boxes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Collections;
using System.Runtime.CompilerServices;
using ZENSANIA.Metadatas;
using ZENSANIA.Data.ORM;
using ZENSANIA.Data;
using ZENSANIA.Loggers;
using ZENSANIA.LuaScript;
using App.Caching;
using App.Input;
using ControlBindings;
using DataQueries;
using Hashing;
using ListSorting;
using Sorting;
using MetadataEditor;
using MetadataGrid;

namespace ZENSANIA.Windows.UI.Controls
{
    /// <summary>
    /// 文本框输入自动完成控件
    /// <para>为了性能考虑，在录入时，优先到内存搜索，只有在内存没有，或者用户极端要求重新从数据库加载，则进入数据库重新搜索。</para>
    /// </summary>
    [Description("文本框自动完成扩展。")]
    [ToolboxBitmap(typeof(TextBoxAutoComplete), "TextBoxAutoComplete.ico")]
    [ProvideProperty("MetadataID", typeof(TextBox))]
    [ProvideProperty("AutoDropDown", typeof(TextBox))]
    [ProvideProperty("NextControl", typeof(TextBox))]
    [ToolboxItem(true)]
    public class TextBoxAutoComplete : Component, IExtenderProvider
    {
        /// <summary>
        /// One binding per text box that has had MetadataID or AutoDropDown set. Boxes are matched
        /// by reference. A binding whose ID is Guid.Empty is kept here but is hidden from GetEntry.
        /// </summary>
        List<ControlBinding> extenders = new List<ControlBinding>();

        /// <summary>
        /// Maps a text box to the control that gets focus after a row is picked or accepted. A
        /// stored null means focus stays where it is.
        /// </summary>
        Dictionary<Control, Control> nextControls = new Dictionary<Control, Control>();

        /// <summary>
        /// DefaultFirstValue is set to match its DefaultValue attribute. Enabled stays false until
        /// set, so OpenDropDown and every text-box handler return early until it is turned on.
        /// </summary>
        public TextBoxAutoComplete()
        {
            InitializeComponent();
            DefaultFirstValue = true;
        }

        /// <summary>
        /// 获取/设置一个值，指示是否启用快速录录入
        /// </summary>
        [Browsable(true)]
        [Description("获取/设置一个值，指示是否启用快速录录入")]
        public bool Enabled
        {
            get;
            set;
        }

        /// <summary>
        /// 获取/设置一个值，指示是否选中第一行记录做为默认值
        /// </summary>
        [Description("获取/设置一个值，指示是否选中第一行记录做为默认值")]
        [Browsable(true)]
        [DefaultValue(true)]
        public bool DefaultFirstValue
        {
            get;
            set;
        }

        /// <summary>
        /// 获取/设置选择完成之后的下一个焦点控件
        /// </summary>
        [Browsable(true)]
        [Category("输入扩展")]
        [Description("获取/设置选择完成之后的下一个焦点控件")]
        public Control GetNextControl(TextBox control)
        {
            // Designer getter for the NextControl extender property. It returns null when no next
            // control was set for this box.
            if (nextControls.ContainsKey(control))
                return nextControls[control];
            return null;
        }

        public void SetNextControl(TextBox control, Control nextControl)
        {
            // A second set for the same box replaces the entry instead of adding another one.
            if (nextControls.ContainsKey(control))
                nextControls[control] = nextControl;
            else
                nextControls.Add(control, nextControl);
        }

        /// <summary>
        /// 获取元数据ID。
        /// </summary>
        [Browsable(true)]
        [Category("输入扩展")]
        [Description("获取元数据ID。")]
        public Guid GetMetadataID(TextBox control)
        {
            // Designer getter for MetadataID. It gives Guid.Empty for a box that has no binding
            // yet.
            ControlBinding extender = FindExtender(control);
            if (extender != null) return extender.GetMetadataId();
            return Guid.Empty;
        }

        /// <summary>
        /// An unchanged ID returns before the PageCache call. When the ID changes, the old ID's
        /// handlers are unhooked, the binding's state is cleared, and handlers are attached again
        /// only for a non-empty ID. A box set to Guid.Empty keeps its binding but behaves as
        /// unbound.
        /// </summary>
        public void SetMetadataID(TextBox control, Guid value)
        {
            ControlBinding extender = FindExtender(control);
            if (extender != null)
            {
                if (extender.GetMetadataId() == value)
                    return;
                // The old ID's handlers and drop-down are released before the binding takes the
                // new ID, so the new one is bound once.
                if (extender.GetMetadataId() != Guid.Empty)
                    ResetEvent(control, extender);
                extender.SetMetadataId(value);
                // Conditions, grid and selection all belonged to the old ID. Clearing the grid
                // reference lets BindDropDown build a fresh grid for the new ID.
                extender.SetConditions(new Dictionary<string, object>());
                extender.SetGridControl(null);
                extender.SetSelectedItem(null);
                if (value != Guid.Empty)
                    BindEvent(control, extender);
            }
            else
            {
                // A binding is created even for Guid.Empty, so SetAutoDropDown can store its flag
                // before an ID arrives.
                extender = new ControlBinding();
                extender.SetTextBox(control);
                extender.SetMetadataId(value);
                extenders.Add(extender);
                if (value != Guid.Empty)
                    BindEvent(control, extender);
            }
            // The PageCache entry is recorded for both new and changed IDs, Guid.Empty included.
            PageCache.Instance.Add(control, this, value);
        }

        /// <summary>
        /// Each BindEvent has to be matched by one ResetEvent before the next BindEvent. Otherwise
        /// the box would carry two sets of handlers and each event would run twice.
        /// </summary>
        private void BindEvent(TextBox c, ControlBinding binding)
        {
            c.TextChanged += new EventHandler(textBox_TextChanged);
            c.GotFocus += new EventHandler(textBox_GotFocus);
            c.LostFocus += new EventHandler(textBox_LostFocus);
            c.Enter += new EventHandler(textBox_Enter);
            c.Leave += new EventHandler(textBox_Leave);
            BindDropDown(c, binding);
        }

        private void ResetEvent(TextBox c, ControlBinding binding)
        {
            // Delegates built on the same instance method compare equal, so these new delegates
            // remove the ones BindEvent attached.
            c.TextChanged -= new EventHandler(textBox_TextChanged);
            c.GotFocus -= new EventHandler(textBox_GotFocus);
            c.LostFocus -= new EventHandler(textBox_LostFocus);
            c.Enter -= new EventHandler(textBox_Enter);
            c.Leave -= new EventHandler(textBox_Leave);
            // UnbindDropDown needs a non-null grid and drop-down, which the earlier BindDropDown
            // provided.
            UnbindDropDown(c, binding);
        }

        /// <summary>
        /// Grid and drop-down handlers are removed before disposal so no event reaches a disposed
        /// grid. Both references are then set to null, which makes the next BindDropDown create new
        /// ones.
        /// </summary>
        private void UnbindDropDown(TextBox c, ControlBinding binding)
        {
            binding.GetGridControl().RemoveSelectionChanged(new EventHandler(DropDown_SelectionChanged));
            binding.GetGridControl().RemoveCancelled(new EventHandler(DropDown_Cancelled));
            binding.GetGridControl().RemoveActionRequested(new EventHandler(DropDown_NewButtonClick));
            binding.GetGridControl().RemoveValueAccepted(new EventHandler(DropDown_ValueAccepted));
            binding.GetDropDown().Closed -= new ToolStripDropDownClosedEventHandler(DropDown_Closed);
            binding.GetGridControl().DetachTextBoxHandlers(c);
            binding.GetGridControl().Dispose();
            binding.SetGridControl(null);
            binding.GetDropDown().Dispose();
            binding.SetDropDown(null);
        }

        private void BindDropDown(TextBox c, ControlBinding binding)
        {
            // A new grid starts on the binding's current selection, so reopening highlights the
            // row picked before.
            if (binding.GetGridControl() == null)
            {
                binding.SetGridControl(new MetadataGridControl());
                binding.GetGridControl().SetCurrentItem(binding.GetSelectedItem());
            }
            // The drop-down wraps the grid; it is created only when none exists.
            if (binding.GetDropDown() == null)
                binding.SetDropDown(new GridDropDown(binding.GetGridControl()));
            // The grid is told which drop-down hosts it and which binding it serves. The
            // DropDown_ handlers later find the binding by both its ID and its text box.
            binding.GetGridControl().SuggestionDropDown = binding.GetDropDown();
            binding.GetGridControl().SetBinding(binding);
            binding.GetGridControl().AddSelectionChanged(new EventHandler(DropDown_SelectionChanged));
            binding.GetGridControl().AddCancelled(new EventHandler(DropDown_Cancelled));
            binding.GetGridControl().AddActionRequested(new EventHandler(DropDown_NewButtonClick));
            binding.GetGridControl().AddValueAccepted(new EventHandler(DropDown_ValueAccepted));
            binding.GetDropDown().Closed += new ToolStripDropDownClosedEventHandler(DropDown_Closed);
            // The grid hooks its own handlers onto the box. DetachTextBoxHandlers in
            // UnbindDropDown removes them.
            binding.GetGridControl().AttachTextBoxHandlers(c);
        }

        /// <summary>
        /// 获取焦点后是否自动摊开DataWindow。
        /// </summary>
        [Browsable(true)]
        [Category("输入扩展")]
        [Description("获取焦点后是否自动摊开DataWindow。")]
        public bool GetAutoDropDown(TextBox control)
        {
            // Designer getter for AutoDropDown. It gives false when the box has no binding.
            ControlBinding extender = FindExtender(control);
            if (extender != null)
                return extender.GetAutoDropDown();
            return false;
        }

        public void SetAutoDropDown(TextBox control, bool value)
        {
            // The designer may set AutoDropDown before MetadataID. A missing binding is therefore
            // created through SetMetadataID with Guid.Empty, which stores the box but attaches no
            // handlers.
            ControlBinding extender = FindExtender(control);
            if (extender == null)
            {
                SetMetadataID(control, Guid.Empty);
                extender = FindExtender(control);
            }
            if (extender != null)
                extender.SetAutoDropDown(value);
        }

        [Browsable(false)]
        private bool IsAutoComplete
        {
            get
            {
                return IsDataWindowDropDown;
            }
        }

        #region 事件定义

        /// <summary>
        /// 选中记录并完成输入后的事件。
        /// </summary>
        public event EventHandler<TextBoxInputEventAgrs> InputComplete;

        /// <summary>
        /// 下拉窗口撤消时的事件
        /// </summary>
        public event EventHandler<TextBoxInputEventAgrs> InputCancel;

        /// <summary>
        /// 找不到记录时触发的事件
        /// </summary>
        public event EventHandler<TextBoxInputEventAgrs> NoDataFound;
        #endregion

        #region 打开格式定义的DataWindows下拉显示
        /// <summary>
        /// Shows a caller-supplied data source for a focused, bound box. The ID must also resolve
        /// to registered metadata, otherwise a warning is logged and nothing is shown.
        /// </summary>
        public void OpenDropDown(TextBox textBox, Object dataSource)
        {
            //验证是否禁用了快速录入
            if (!Enabled)
                return;
            if (textBox == null)
                return;
            if (dataSource == null)
                return;
            if (!textBox.Focused)
                return;
            ControlBinding extender = GetEntry(textBox);
            if (extender == null)
                return;
            //验证DataWindow输入配置ID是否进行设置
            if (MetadataCache2.GetMetadata(extender.GetMetadataId()) == null)
            {
                // The warning text is a looked-up format string with the binding's ID filled in.
                Logger.Warn(string.Format(CryptoHelper.LookupString(364), extender.GetMetadataId()));
                return;
            }
            // Preparing first gives an already-shown grid its size, metadata and auto-select flag
            // before its rows are replaced.
            PrepareDropDown(extender, dataSource);
            ShowDataWindowDropDown(extender, dataSource);
        }

        /// <summary>
        /// 显示下拉窗口，挂接消息过滤
        /// </summary>
        /// <param name="binding"></param>
        /// <param name="dataSource"></param>
        private void ShowDataWindowDropDown(ControlBinding binding, object dataSource)
        {
            // The flag is shared by every bound box. While any drop-down is shown, this call only
            // rebinds rows into this binding's grid and does not reposition or reopen anything.
            if (IsDataWindowDropDown)
            {
                binding.GetGridControl().BindItemsToGrid(dataSource);
                return;
            }
            // The grid and drop-down are rebuilt before each fresh show. PrepareDropDown has to
            // run again afterwards because the new grid has no metadata, size or rows yet.
            UnbindDropDown(binding.GetTextBox(), binding);
            BindDropDown(binding.GetTextBox(), binding);
            PrepareDropDown(binding, dataSource);
            // With AutoClose off, the drop-down does not close by itself. Closing is left to
            // OnMouseActivity, textBox_Leave and the grid's selection and cancel handlers.
            binding.GetDropDown().SetDropDownVisible(false);
            binding.GetDropDown().AutoClose = false;
            // A new filter is created for each fresh show. OnMouseActivity and DropDown_Closed
            // remove it again.
            mouseFilter = new MouseActivityFilter();
            mouseFilter.OnActivity = new Callbacks.ActionCallback(OnMouseActivity);
            //挂上监听事件，如果移动移动到窗口之外，自动隐藏
            Application.AddMessageFilter(mouseFilter);
            // The location is taken once here. OnMouseActivity compares the mouse with it for as
            // long as the drop-down stays open.
            dropDownLocation = binding.GetDropDown().GetDropDownLocation(binding.GetTextBox(), false);
            shownDropDown = binding.GetDropDown();
            // The flag is set last, so later calls for this show only rebind rows.
            IsDataWindowDropDown = true;
        }

        /// <summary>
        /// Expects the ID's metadata to exist, since im is used without a null check. Every caller
        /// checks it first. Width and height are applied on every call.
        /// </summary>
        private void PrepareDropDown(ControlBinding binding, object dataSource)
        {
            InputMetadata im = MetadataCache2.GetMetadata(binding.GetMetadataId());
            TextBox textBox = binding.GetTextBox();
            binding.GetGridControl().Width = im.Width;
            binding.GetGridControl().Height = im.Height;
            // Metadata and columns are applied only once per grid. A grid rebuilt by
            // ShowDataWindowDropDown has no metadata, so it gets them again.
            if (binding.GetGridControl().Metadata == null)
            {
                binding.GetGridControl().SetBinding(binding);
                binding.GetGridControl().Metadata = im;
                binding.GetGridControl().RebuildGridColumns();
            }
            // Text that trims to nothing, for example "   ", means no current value. The grid's
            // current item and the box's Tag are cleared before the rows are bound.
            if (textBox.Text.Trim().Length == 0)
            {
                binding.GetGridControl().SetCurrentItem(null);
                textBox.Tag = null;
            }
            // DefaultFirstValue decides whether the grid may pick a row by itself when rows are
            // bound.
            binding.GetGridControl().SetAllowAutoSelect(DefaultFirstValue);
            binding.GetGridControl().BindItemsToGrid(dataSource);
        }

        GridDropDown shownDropDown = null;
        Point dropDownLocation;
        MouseActivityFilter mouseFilter;
        bool IsDataWindowDropDown;
        #endregion

        #region 输入最大行数
        /// <summary>
        /// Returns the metadata's Top, or 0 without a binding or metadata. TakeTop and both
        /// repositories treat a Top of 0 or less as no limit.
        /// </summary>
        public int GetTake(TextBox textBox)
        {
            ControlBinding extender = GetEntry(textBox);
            if (extender == null)
                return 0;
            InputMetadata im = MetadataCache2.GetMetadata(extender.GetMetadataId());
            if (im == null)
                return 0;
            return im.Top;
        }
        #endregion

        #region 附加条件转换
        /// <summary>
        /// 获取某个控建的文本框有效可用附加条件
        /// </summary>
        /// <param name="textBox"></param>
        /// <returns></returns>
        public List<InputMetadata.ConditionColumn> GetCondition(TextBox textBox)
        {
            ControlBinding extender = GetEntry(textBox);
            if (extender == null) return new List<InputMetadata.ConditionColumn>();
            InputMetadata im = MetadataCache2.GetMetadata(extender.GetMetadataId());
            if (im == null) return new List<InputMetadata.ConditionColumn>();
            return im.Conditions.Where(p => p.Enable).ToList();
        }

        /// <summary>
        /// 设置附加条件
        /// </summary>
        /// <param name="textBox"></param>
        /// <param name="conditions"></param>
        public void SetConditions(TextBox textBox, Dictionary<string, object> conditions)
        {
            // A null or empty dictionary is ignored. Conditions can't be cleared here;
            // SetMetadataID resets them to an empty dictionary.
            if (conditions == null) return;
            if (conditions.Count == 0) return;
            ControlBinding extender = GetEntry(textBox);
            if (extender != null)
            {
                // The conditions are kept on the binding even when the metadata is missing. Only
                // the cache store is skipped in that case.
                extender.SetConditions(conditions);
                if (MetadataCache2.GetMetadata(extender.GetMetadataId()) == null)
                {
                    Logger.Warn(string.Format(CryptoHelper.LookupString(364), extender.GetMetadataId()));
                    return;
                }
                MetadataCache2.GetInstance().StoreValues(extender.GetMetadataId(), conditions);
            }
        }
        #endregion

        #region 设置DataWindow数据源
        public void SetDataSource<T>(TextBox textBox, IList<T> dataSource) where T : IDataEntity
        {
            // An empty list is ignored, so an earlier data source stays in place.
            if (dataSource == null) return;
            if (dataSource.Count == 0) return;
            ControlBinding extender = GetEntry(textBox);
            if (extender != null)
            {
                // LoadMergeData filters this list in memory, but only when no search function is
                // set.
                extender.SetDataSource(dataSource);
            }
        }

        /// <summary>
        /// The search function takes precedence over any data source. LoadMergeData passes it the
        /// trimmed text and caps its result with TakeTop.
        /// </summary>
        public void SetSeachFunc(TextBox textBox, Func<string, Object> seachFunc)
        {
            if (seachFunc == null)
                return;
            if (textBox == null)
                return;
            ControlBinding extender = GetEntry(textBox);
            if (extender != null)
            {
                extender.SetSearchFunc(seachFunc);
            }
        }
        #endregion

        public bool AutoCompleteIsShow(TextBox textBox)
        {
            ControlBinding extender = GetEntry(textBox);
            if (extender == null)
                return false;
            // Reads Visible on the binding's drop-down, which BindDropDown created when the ID was
            // set.
            return extender.GetDropDown().Visible;
        }

        public object GetSelectedItem(TextBox textBox)
        {
            ControlBinding extender = GetEntry(textBox);
            if (extender == null)
                return null;
            return extender.GetSelectedItem();
        }

        /// <summary>
        /// 获取当前输入法选中的实例对象的值
        /// </summary>
        /// <returns></returns>
        public object GetSelectedValue(TextBox textBox)
        {
            #region 验证可用性
            // Returns null at the first missing piece: no selection, no binding, no metadata, no
            // value field, or no column named by the value field.
            object obj = GetSelectedItem(textBox);
            if (obj == null)
                return null;
            ControlBinding extender = GetEntry(textBox);
            if (extender == null)
                return null;
            InputMetadata im = MetadataCache2.GetMetadata(extender.GetMetadataId());
            if (im == null)
                return null;
            if (string.IsNullOrEmpty(im.ValueField))
                return null;
            // The column is found by matching PropertyName among the column metadata of the
            // metadata's data type.
            Column col = im.GeTData().GetColumnMetaData().Where(p => p.PropertyName == im.ValueField).FirstOrDefault();
            if (col == null)
                return null;
            #endregion
            try
            {
                // An item that is not an IDataEntity becomes null here and the call throws. Any
                // failure is logged, and the catch returns the whole item instead of a field
                // value.
                return ((IGetValue)(obj as IDataEntity)).GetValue(col);
            }
            catch
            {
                Logger.Warn(string.Format(CryptoHelper.LookupString(2186), extender.GetMetadataId(), im.ValueField));
                return obj;
            }
        }

        public object GetSelectedText(TextBox textBox)
        {
            #region 验证可用性
            // The return values differ. An empty string means no selection, no binding or no text
            // field. Null means no metadata or no matching column, and ShowSelectedText then
            // leaves the box's text as it is.
            object obj = GetSelectedItem(textBox);
            if (obj == null)
                return string.Empty;
            ControlBinding extender = GetEntry(textBox);
            if (extender == null)
                return string.Empty;
            InputMetadata im = MetadataCache2.GetMetadata(extender.GetMetadataId());
            if (im == null)
                return null;
            if (string.IsNullOrEmpty(im.TextField))
                return string.Empty;
            Column col = im.GeTData().GetColumnMetaData().Where(p => p.PropertyName == im.TextField).FirstOrDefault();
            if (col == null)
                return null;
            #endregion
            try
            {
                return ((IGetValue)(obj as IDataEntity)).GetValue(col);
            }
            catch
            {
                // The warning names the ID and the text field, plus either the value field or a
                // looked-up word when the value field is empty.
                Logger.Warn(string.Format(CryptoHelper.LookupString(2282), extender.GetMetadataId(), im.TextField, string.IsNullOrEmpty(im.ValueField) ? CryptoHelper.LookupString(2406) : im.ValueField));
                // On failure the item's ToString result is used as the display text.
                return obj.ToString();
            }
        }

        public void SetSelectedItem(TextBox textBox, object value)
        {
            // Null clears the selection, the grid's current item, the Tag and the text. A non-null
            // value is ignored unless its runtime type equals the metadata's data type exactly, so
            // a subclass instance is rejected.
            ControlBinding extender = GetEntry(textBox);
            if (extender == null)
                return;
            if (value == null)
            {
                extender.SetSelectedItem(null);
                extender.GetGridControl().SetCurrentItem(null);
                textBox.Tag = null;
                ClearText(textBox);
                return;
            }
            InputMetadata im = MetadataCache2.GetMetadata(extender.GetMetadataId());
            if (im == null)
                return;
            if (im.GeTData() != value.GetType())
                return;
            // The binding and the box's Tag hold the same object. ShowSelectedText then writes
            // that object's text field into the box.
            extender.SetSelectedItem(value);
            textBox.Tag = value;
            ShowSelectedText(textBox);
        }

        public void SetSelectedValue(TextBox control, object value)
        {
            ControlBinding extender = GetEntry(control);
            if (extender == null)
                return;
            // Missing metadata, a null key, or a key the loader can't find only empties the box
            // and its Tag. ClearText leaves the binding's selected item as it was.
            if (MetadataCache2.GetMetadata(extender.GetMetadataId()) == null || value == null)
            {
                ClearText(control);
                return;
            }
            // The entity is loaded by key through the loader and then goes through
            // SetSelectedItem's type check.
            object obj = InputMetadataLoader.GetInstance().LoadEntity(extender.GetMetadataId(), value);
            if (obj == null)
            {
                ClearText(control);
                return;
            }
            SetSelectedItem(control, obj);
        }

        /// <summary>
        /// Synchronized locks on this component instance, as do SetSelectedText and ClearText.
        /// Nested calls on the same thread re-enter the lock.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void ShowSelectedText(TextBox c)
        {
            // A text field that names no column gives no text, and the box is left as it is.
            object text = GetSelectedText(c);
            if (text != null)
                SetSelectedText(c, text.ToString());
        }

        /// <summary>
        /// 将指定的文本放在一个输入框中
        /// </summary>
        /// <param name="c"></param>
        /// <param name="text"></param>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void SetSelectedText(TextBox c, string text)
        {
            // Enabled is switched off while the text is written, so textBox_TextChanged returns at
            // once instead of searching for the selected text. finally restores the previous value
            // even if the write throws. Example: true goes to false, the text is set, TextChanged
            // returns, and the value goes back to true.
            bool wasEnabled = Enabled;
            if (Enabled)
                Enabled = false;
            try { c.Text = text; } finally { Enabled = wasEnabled; }
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        private void ClearText(TextBox c)
        {
            // Clears only the Tag and the text, through the same guarded write. The binding's
            // selection is not touched.
            c.Tag = null;
            SetSelectedText(c, string.Empty);
        }

        /// <summary>
        /// Returns the box's binding only when its ID is non-empty. A box carrying just an
        /// AutoDropDown value therefore counts as unbound for every public lookup.
        /// </summary>
        internal ControlBinding GetEntry(TextBox c)
        {
            if (c == null)
                return null;
            ControlBinding extender = extenders.Where(p => p.GetTextBox() == c).FirstOrDefault();
            if (extender == null || extender.GetMetadataId() == Guid.Empty)
                return null;
            return extender;
        }

        /// <summary>
        /// 从继远集合中查找
        /// </summary>
        /// <param name="c"></param>
        /// <returns></returns>
        private ControlBinding FindExtender(TextBox c)
        {
            if (c == null)
                return null;
            // Unlike GetEntry, this also returns bindings with Guid.Empty. The property setters
            // use it to find a placeholder created by SetAutoDropDown.
            return extenders.Where(p => p.GetTextBox() == c).FirstOrDefault();
        }
        #region

        /// <summary>
        /// 默认数据加载策略为：由默认策略(一般是C#)动态加载
        /// </summary>
        /// <param name="guid"></param>
        /// <param name="im"></param>
        /// <param name="value"></param>
        /// <param name="searchValue"></param>
        /// <returns></returns>
        internal static object ResolveValue(Guid guid, InputMetadata im, object value, string searchValue)
        {
            // The script path runs only when UseScript is set and Script is non-empty. Any other
            // case is filtered in memory by condition columns.
            if (im.UseScript && !string.IsNullOrEmpty(im.Script)) return InputMetadataLuaRepository(guid, im, value, searchValue);
            return InputMetadataCSharpRepository(guid, im, value, searchValue);
        }

        #region C#读取数据
        private static object InputMetadataCSharpRepository(Guid guid, InputMetadata im, object value, string searchValue)
        {
            // Results go into a new List<T> of the metadata's data type, so typed comparers and
            // typed grids can use them.
            var listType = typeof(System.Collections.Generic.List<>).MakeGenericType(im.GeTData());
            System.Collections.IList list = Activator.CreateInstance(listType) as System.Collections.IList;
            IList source = value as IList;
            // A value that is not a list, or an empty list, is returned unchanged instead of as a
            // new typed list.
            if (source == null) return value;
            if (source.Count == 0) return value;
            var conditions = im.Conditions.Where(q => q.Enable).Select(q => q.Name).ToList();
            // Columns are read from the first item, so every item is assumed to share its column
            // set.
            ColumnCollection cols = (ColumnCollection)((IBaseDataEntity)(source[0] as IDataEntity)).GetColumns();
            var conditionColumns = new List<Column>();
            foreach (var c in cols.Where(col => conditions.Contains(col.PropertyName)).ToList())
            {
                // Clones are used so the match mode below can be stored in each copy's Tag.
                conditionColumns.Add((Column)c.Clone());
            }
            foreach (var c in conditionColumns)
            {
                // Tag holds the match mode: 1 by default, and 2 or 3 when the condition's Type
                // equals one of two looked-up strings. If that lookup throws, the catch leaves the
                // mode at 1.
                c.Tag = 1;
                try
                {
                    string type = im.Conditions.Where(cc => cc.Name == c.PropertyName).FirstOrDefault().Type;
                    if (type == CryptoHelper.LookupString(768)) c.Tag = 2;
                    else if (type == CryptoHelper.LookupString(788)) c.Tag = 3;
                    else c.Tag = 1;
                }
                catch
                {
                }
            }
            // The Top cap stops the loop before sorting. With Top 10 and 50 matching rows, the
            // first 10 in source order are kept and only those are sorted.
            foreach (var o in source)
            {
                if (im.Top > 0 && list.Count >= im.Top)
                    break;
                bool isAdded = false;
                // A row is kept if any condition column matches. With no enabled condition columns
                // nothing matches, and the result is an empty list.
                foreach (Column c in conditionColumns)
                {
                    bool isMatch = false;
                    // A null cell becomes an empty string, so it matches no non-empty search text.
                    string cellText = Convert.ToString(((IGetValue)o).GetValue(c));
                    int matchMode = (int)c.Tag;
                    // Mode 2 compares upper-cased text with Contains, and mode 3 uses EndsWith
                    // ignoring case. Example: search "ab" against cell "XABY" matches in mode 2
                    // but not in mode 3. An empty search matches every row under either mode.
                    if (matchMode == 2)
                        isMatch = cellText.ToUpper().Contains(searchValue.ToUpper());
                    else
                    {
                        if (matchMode == 3)
                            isMatch = cellText.EndsWith(searchValue, StringComparison.CurrentCultureIgnoreCase);
                        else
                            isMatch = StringExtension.StartsWithEx(cellText, searchValue, StringComparison.CurrentCultureIgnoreCase);
                    }
                    if (isMatch)
                    {
                        isAdded = true;
                        break;
                    }
                }
                if (isAdded)
                    list.Add(o);
            }
            // Only enabled sorts whose names are properties of the first item's columns take part.
            // Each becomes a descriptor that is descending when its Type equals a looked-up
            // string.
            var sortCols = im.Sorts.Where(sort => sort.Enable && cols.Select(col => col.Property.Name).Contains(sort.Name)).Select(sort =>
            {
                SortDescriptor descriptor = new SortDescriptor() { Name = sort.Name };
                descriptor.SetDescending(sort.Type == CryptoHelper.LookupString(870));
                return descriptor;
            }).ToList();
            if (sortCols.Count > 0)
            {
                // Builds a PropertyComparer of the data type over the descriptors.
                object comparer = Activator.CreateInstance(typeof(PropertyComparer<>).MakeGenericType(im.GeTData()), new object[] { sortCols });
                Type comparerType = typeof(IComparer<>).MakeGenericType(im.GeTData());
                // The comparer is passed to the list method found by a looked-up name that takes
                // an IComparer of the data type.
                listType.GetMethod(CryptoHelper.LookupString(2418), new Type[] { comparerType }).Invoke(list, new object[] { comparer });
            }
            return list;
        }
        #endregion

        #region Lua读取数据
        /// <summary>
        /// Runs the metadata script once, then calls a script function by looked-up name with each
        /// row and the search text. Rows whose first return value is true are kept, up to Top.
        /// </summary>
        private static object InputMetadataLuaRepository(Guid guid, InputMetadata im, object value, string searchValue)
        {
            var listType = typeof(System.Collections.Generic.List<>).MakeGenericType(im.GeTData());
            System.Collections.IList list = Activator.CreateInstance(listType) as System.Collections.IList;
            IList source = value as IList;
            if (source == null) return value;
            if (source.Count == 0) return value;
            ILuaEngine engine = LuaFramework.GetLuaEngine();
            try
            {
                engine.DoString(im.Script);
                foreach (var o in source)
                {
                    if (im.Top > 0 && list.Count >= im.Top)
                        break;
                    // A first return value that is not a bool throws here.
                    if (!(bool)((object[])engine.Invoke(CryptoHelper.LookupString(2430), new object[] { o, searchValue }))[0]) continue;
                    list.Add(o);
                }
            }
            catch (Exception ex)
            {
                // Any exception is logged with the metadata's name and input ID, and the rows kept
                // so far are returned.
                Logger.Error(string.Format(CryptoHelper.LookupString(902), im.Name, im.InputID));
                Logger.Error(ex);
            }
            finally
            {
                // The engine is disposed whether or not the script succeeded.
                if (engine != null) ((IDisposable)engine).Dispose();
            }
            return list;
        }
        #endregion
        #endregion

        /// <summary>
        /// Sets the binding's search result from the first source that applies: the search
        /// function, then the caller's data source, then cached rows, then a loader query. Empty
        /// text also clears the current selection and Tag.
        /// </summary>
        private void LoadMergeData(ControlBinding c, InputMetadata im, string t)
        {
            if (t.Length == 0)
            {
                c.SetSelectedItem(null);
                c.GetTextBox().Tag = null;
            }
            if (c.GetSearchFunc() != null)
            {
                object result = c.GetSearchFunc().Invoke(t);
                // The search function's result is cut to Top rows.
                c.SetSearchResult(TakeTop(im, result));
                return;
            }
            if (c.GetDataSource() != null)
            {
                if (t.Length > 0)
                {
                    c.SetSearchResult(ResolveValue(c.GetMetadataId(), im, c.GetDataSource(), t));
                    return;
                }
                // With empty text the whole data source is shown, unfiltered and without the Top
                // cap.
                c.SetSearchResult(c.GetDataSource());
                return;
            }
            // Cached rows are used only when UseCached is set and UpdateField is non-empty.
            if (im.UseCached && im.UpdateField.Length > 0)
            {
                object rows = InputMetadataLoader.GetInstance().GetCachedMetadataRows(c.GetMetadataId());
                if (rows == null)
                {
                    // A null search result makes textBox_TextChanged raise NoDataFound and show
                    // nothing, and makes textBox_Enter return without showing.
                    c.SetSearchResult(null);
                    return;
                }
                c.SetSearchResult(ResolveValue(c.GetMetadataId(), im, rows, t.Trim()));
                return;
            }
            // The loader query gets the text after one looked-up substring is replaced with
            // another.
            c.SetSearchResult(InputMetadataLoader.GetInstance().LoadData(c.GetMetadataId(), im, t.Replace(CryptoHelper.LookupString(400), CryptoHelper.LookupString(406))));
        }

        private IList TakeTop(InputMetadata im, object value)
        {
            IList list = value as IList;
            // Top of zero or less, or a null or non-list value (which becomes null here), returns
            // the list unchanged.
            if (im.Top <= 0 || list == null)
                return list;
            // Returns the same list object when it already fits. Example: Top 3 with 3 items
            // returns the input, while 5 items give a new list holding the first 3.
            if (list.Count <= im.Top)
                return list;
            // The copy is a new instance of the input's runtime type, which needs a parameterless
            // constructor and must implement IList.
            IList result = Activator.CreateInstance(value.GetType()) as IList;
            foreach (object item in list)
            {
                if (result.Count >= im.Top)
                    break;
                result.Add(item);
            }
            return result;
        }

        /// <summary>
        /// Runs on the mouse activity the filter reports while a drop-down is shown. The box
        /// includes its edges: with location (100,200) and size 300x150, the point (400,350) keeps
        /// the drop-down open and (401,350) closes it.
        /// </summary>
        private void OnMouseActivity()
        {
            int x = Control.MousePosition.X;
            int y = Control.MousePosition.Y;
            // dropDownLocation is the drop-down's screen location, taken when it was shown.
            // shownDropDown is the drop-down that was shown at the same moment.
            if (x >= dropDownLocation.X && x <= dropDownLocation.X + shownDropDown.Width && y >= dropDownLocation.Y && y <= dropDownLocation.Y + shownDropDown.Height)
                return;
            // Closing also raises Closed, so DropDown_Closed runs its own reset.
            shownDropDown.Close();
            IsDataWindowDropDown = false;
            if (mouseFilter != null)
                Application.RemoveMessageFilter(mouseFilter);
        }

        #region BehaviorService
        /// <summary>
        /// If you do not want this TextBox to show autocomplete, as is the case by default, simply return false from this.
        /// </summary>
        /// <returns></returns>
        public bool CanExtend(object extendee)
        {
            // Any TextBox, including subclasses, gets the extender properties. Every other control
            // is refused.
            if (extendee is TextBox)
            {
                return true;
            }

            return false;
        }
        #endregion
        #region 监听点击事件
        protected override void Dispose(bool disposing)
        {
            // Only the component's container is disposed here.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }

            base.Dispose(disposing);
        }

        private bool IsFocus(TextBox c)
        {
            // Focus counts as inside the lookup when the box, its drop-down or its grid has it.
            ControlBinding extender;
            if ((extender = GetEntry(c)) != null)
            {
                if (extender.GetDropDown().Focused)
                    return true;
                if (extender.GetGridControl().Focused)
                    return true;
            }
            return c.Focused;
        }

        private IContainer components;

        /// <summary>
        /// Creates the container that Dispose releases.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
        }

        private void textBox_Enter(object sender, EventArgs e)
        {
            if (!Enabled)
                return;
            TextBox textBox = sender as TextBox;
            ControlBinding extender = GetEntry(textBox);
            if (extender == null)
                return;
            // Returning from the grid to the box, or entering while the list is open, must not
            // start a new search.
            if (extender.GetGridControl().Focused)
                return;
            if (extender.GetDropDown().Visible)
                return;
            // With AutoDropDown, entering the box shows the whole data set as if the text were
            // empty.
            if (extender.GetAutoDropDown())
            {
                InputMetadata im = MetadataCache2.GetMetadata(extender.GetMetadataId());
                if (im == null)
                {
                    Logger.Warn(string.Format(CryptoHelper.LookupString(364), extender.GetMetadataId()));
                    return;
                }
                // The current selection is read before LoadMergeData, because empty text makes
                // that call clear it. It is then highlighted again in the grid.
                object selected = GetSelectedItem(extender.GetTextBox());
                LoadMergeData(extender, im, string.Empty);
                if (extender.GetSearchResult() == null)
                    return;
                ShowDataWindowDropDown(extender, extender.GetSearchResult());
                if (selected == null)
                    return;
                extender.GetGridControl().SelectItem(selected);
                return;
            }
            // Without AutoDropDown, an existing selection is shown by its value field and all text
            // is selected for editing. textBox_Leave puts the text field back.
            if (extender.GetSelectedItem() == null)
                return;
            var selectedValue = GetSelectedValue(extender.GetTextBox());
            if (selectedValue != null)
            {
                SetSelectedText(extender.GetTextBox(), selectedValue.ToString());
            }
            extender.GetTextBox().SelectAll();
        }

        private void textBox_Leave(object sender, EventArgs e)
        {
            if (!Enabled)
                return;
            TextBox textBox = sender as TextBox;
            ControlBinding extender = GetEntry(textBox);
            if (extender == null)
                return;
            // Focus moving into the grid is not treated as leaving, so the drop-down stays open.
            if (extender.GetGridControl().Focused)
                return;
            // The Tag is reset from the binding, and the text field replaces whatever was typed or
            // shown by textBox_Enter.
            textBox.Tag = extender.GetSelectedItem();
            if (textBox.Tag != null)
            {
                object val = GetSelectedText(extender.GetTextBox());
                if (val != null)
                {
                    SetSelectedText(extender.GetTextBox(), val.ToString());
                }
            }
            // Closing raises Closed, which clears the shown flag and removes the mouse filter.
            if (extender.GetDropDown() == null)
                return;
            extender.GetDropDown().Close();
        }

        private void textBox_LostFocus(object sender, EventArgs e)
        {
        }

        private void textBox_GotFocus(object sender, EventArgs e)
        {
        }

        private void textBox_TextChanged(object sender, EventArgs e)
        {
            if (!Enabled)
                return;
            TextBox c = sender as TextBox;
            // Text changed while the box lacks focus, for example in code, starts no search.
            if (!c.Focused)
                return;
            ControlBinding extender = GetEntry(c);
            if (extender == null)
                return;
            InputMetadata im = MetadataCache2.GetMetadata(extender.GetMetadataId());
            if (im == null)
            {
                Logger.Warn(string.Format(CryptoHelper.LookupString(364), extender.GetMetadataId()));
                return;
            }
            // The search runs on the trimmed text.
            LoadMergeData(extender, im, c.Text.Trim());
            IList result = extender.GetSearchResult() as IList;
            // NoDataFound fires for a null result, an empty list, or a result that is not an
            // IList. A non-null result is still shown even when it is empty.
            if (result == null || result.Count == 0)
            {
                if (NoDataFound != null)
                {
                    NoDataFound(this, new TextBoxInputEventAgrs() { InputID = im.InputID, TextBox = c });
                }
            }
            if (extender.GetSearchResult() != null)
                ShowDataWindowDropDown(extender, extender.GetSearchResult());
        }

        private void DropDown_SelectionChanged(object sender, EventArgs e)
        {
            MetadataGridControl lookupContext = sender as MetadataGridControl;
            // The binding is found by both the ID and the text box the grid carries, so boxes
            // sharing an ID are kept apart.
            ControlBinding extender = extenders.Where(p => p.GetMetadataId() == lookupContext.GetBinding().GetMetadataId() && p.GetTextBox() == lookupContext.GetBinding().GetTextBox()).FirstOrDefault();
            if (extender == null)
                return;
            // The grid's current row becomes the selection. Tag and text are updated before
            // closing and moving focus, so a Leave caused by the focus move already finds the new
            // selection.
            extender.SetSelectedItem(extender.GetGridControl().GetCurrentItem());
            extender.GetTextBox().Tag = extender.GetSelectedItem();
            object text = GetSelectedText(extender.GetTextBox());
            if (text != null)
            {
                // The displayed text is trimmed and written with Enabled off, which starts no new
                // search.
                SetSelectedText(extender.GetTextBox(), text.ToString().Trim());
            }
            extender.GetDropDown().Close();
            Control nextControl = null;
            nextControls.TryGetValue(extender.GetTextBox(), out nextControl);
            if (nextControl != null && nextControl.CanFocus)
            {
                nextControl.Focus();
            }
            if (InputComplete != null)
            {
                InputComplete(this, new TextBoxInputEventAgrs() { TextBox = extender.GetTextBox(), InputID = extender.GetMetadataId() });
            }
        }

        private void DropDown_Cancelled(object sender, EventArgs e)
        {
            MetadataGridControl lookupContext = sender as MetadataGridControl;
            // The grid's current row is cleared first. The box's text and Tag are then emptied,
            // but the binding's selected item is kept.
            lookupContext.SetCurrentItem(null);
            ControlBinding extender = extenders.Where(p => p.GetMetadataId() == lookupContext.GetBinding().GetMetadataId() && p.GetTextBox() == lookupContext.GetBinding().GetTextBox()).FirstOrDefault();
            if (extender != null)
            {
                ClearText(extender.GetTextBox());
                extender.GetDropDown().Close();
            }
            if (InputCancel != null)
            {
                InputCancel(this, new TextBoxInputEventAgrs() { TextBox = extender.GetTextBox(), InputID = extender.GetMetadataId() });
            }
        }

        private void DropDown_ValueAccepted(object sender, EventArgs e)
        {
            // Only moves focus to the next control. The selection, the text and the events stay as
            // they are.
            MetadataGridControl lookupContext = sender as MetadataGridControl;
            ControlBinding extender = extenders.Where(p => p.GetMetadataId() == lookupContext.GetBinding().GetMetadataId() && p.GetTextBox() == lookupContext.GetBinding().GetTextBox()).FirstOrDefault();
            if (extender == null)
                return;
            Control nextControl = GetNextControl(extender.GetTextBox());
            if (nextControl != null && nextControl.CanFocus)
            {
                nextControl.Focus();
            }
        }

        private void DropDown_NewButtonClick(object sender, EventArgs e)
        {
            // Opens the column mapping dialog for this binding's metadata, modal over the grid's
            // parent form.
            MetadataGridControl c = sender as MetadataGridControl;
            ControlBinding extender = extenders.Where(p => p.GetMetadataId() == c.GetBinding().GetMetadataId() && p.GetTextBox() == c.GetBinding().GetTextBox()).FirstOrDefault();
            Form parentForm = extender.GetGridControl().ParentForm;
            ColumnMappingForm f = new ColumnMappingForm();
            f.Metadata = MetadataCache2.GetMetadata(extender.GetMetadataId());
            f.StartPosition = FormStartPosition.CenterScreen;
            // Only OK stores the edited metadata under the same ID and rebuilds the grid's
            // columns. The form is disposed either way.
            if (f.ShowDialog(parentForm) == DialogResult.OK)
            {
                MetadataCache2.RegisterMetadata(extender.GetMetadataId(), f.Metadata);
                extender.GetGridControl().Metadata = f.Metadata;
                extender.GetGridControl().RebuildGridColumns();
            }
            f.Dispose();
        }

        private void DropDown_Closed(object sender, ToolStripDropDownClosedEventArgs e)
        {
            // With the flag cleared, the next ShowDataWindowDropDown rebuilds the grid and
            // drop-down instead of only rebinding rows.
            IsDataWindowDropDown = false;
            // However the drop-down closes, its mouse filter goes with it; the next show adds one.
            if (mouseFilter != null)
                Application.RemoveMessageFilter(mouseFilter);
        }

        #endregion
    }
}
