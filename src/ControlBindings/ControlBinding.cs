namespace ControlBindings
{
	using System;
	using System.Collections.Generic;
	using System.Windows.Forms;
	using MetadataGrid;

	/// <summary>
	/// 显示控件统一实体。
	/// </summary>
	class ControlBinding
	{
		private TextBox textBox;
		private Guid metadataId;
		private bool autoDropDown;
		private GridDropDown dropDown;
		private IntPtr handle;
		private MetadataGridControl gridControl;
		private Dictionary<string, object> conditions;
		private Func<string, object> searchFunc;
		private object dataSource;
		private object searchResult;
		private object selectedItem;

		public ControlBinding()
		{
			// Starts with an empty dictionary so GetConditions never returns null on a new
			// instance, unless SetConditions is later given null.
			this.SetConditions(new Dictionary<string, object>());
			// Zero marks a binding with no control handle yet; callers can test against
			// IntPtr.Zero.
			this.SetHandle(IntPtr.Zero);
		}

		/// <summary>
		/// 前台匹配显示控件。
		/// </summary>
		public TextBox GetTextBox()
		{
			return this.textBox;
		}

		public void SetTextBox(TextBox textBox)
		{
			this.textBox = textBox;
		}

		/// <summary>
		/// 输入元数据ID。
		/// </summary>
		public Guid GetMetadataId()
		{
			return this.metadataId;
		}

		public void SetMetadataId(Guid metadataId)
		{
			this.metadataId = metadataId;
		}

		/// <summary>
		/// 获取焦点后是否自动摊开下拉窗口。
		/// </summary>
		public bool GetAutoDropDown()
		{
			return this.autoDropDown;
		}

		public void SetAutoDropDown(bool autoDropDown)
		{
			this.autoDropDown = autoDropDown;
		}

		/// <summary>
		/// 下拉窗口中的数据表格控件。
		/// </summary>
		public MetadataGridControl GetGridControl()
		{
			return this.gridControl;
		}

		public void SetGridControl(MetadataGridControl gridControl)
		{
			this.gridControl = gridControl;
		}

		/// <summary>
		/// 附加条件。
		/// </summary>
		public Dictionary<string, object> GetConditions()
		{
			return this.conditions;
		}

		public void SetConditions(Dictionary<string, object> conditions)
		{
			this.conditions = conditions;
		}

		/// <summary>
		/// 自定义查找方法。
		/// </summary>
		public Func<string, object> GetSearchFunc()
		{
			return this.searchFunc;
		}

		public void SetSearchFunc(Func<string, object> searchFunc)
		{
			this.searchFunc = searchFunc;
		}
		/// <summary>
		/// 内存数据源。
		/// </summary>
		public object GetDataSource()
		{
			return this.dataSource;
		}

		public void SetDataSource(object dataSource)
		{
			this.dataSource = dataSource;
		}
		/// <summary>
		/// 最近一次查找的结果。
		/// </summary>
		public object GetSearchResult()
		{
			return this.searchResult;
		}

		public void SetSearchResult(object searchResult)
		{
			this.searchResult = searchResult;
		}
		/// <summary>
		/// 选中的记录。
		/// </summary>
		public object GetSelectedItem()
		{
			return this.selectedItem;
		}

		public void SetSelectedItem(object selectedItem)
		{
			this.selectedItem = selectedItem;
		}
		/// <summary>
		/// 下拉窗口。
		/// </summary>
		public GridDropDown GetDropDown()
		{
			return this.dropDown;
		}

		public void SetDropDown(GridDropDown dropDown)
		{
			this.dropDown = dropDown;
		}
		/// <summary>
		/// 控件句柄。
		/// </summary>
		public IntPtr GetHandle()
		{
			return this.handle;
		}

		public void SetHandle(IntPtr handle)
		{
			this.handle = handle;
		}

		/// <summary>
		/// 重载：对象判等。
		/// </summary>
		/// <param name="obj">被比较的对象。</param>
		/// <returns>被比较的值相等返回true，否则返回false。</returns>
		public override bool Equals(object obj)
		{
			ControlBinding objAnother;
			if (obj is ControlBinding)
			{
				objAnother = (ControlBinding)obj;
				// TextBox has no Equals override here, so == compares references: two bindings
				// match only when they point at the same text box instance, not at boxes with
				// equal text.
				if (objAnother.GetTextBox() == this.GetTextBox())
				{
					return objAnother.GetMetadataId() == this.GetMetadataId();
				}
			}

			// Also reached for null, a non-binding object, or the same text box with a different
			// field id.
			return false;
		}

		/// <summary>
		/// 重载：获取Hash值。
		/// </summary>
		/// <returns>Hash值。</returns>
		public override int GetHashCode()
		{
			// A binding whose text box was never set hashes by its id alone, as Equals accepts it.
			int nHashCode = (this.GetTextBox() == null ? 0 : this.GetTextBox().GetHashCode()) + this.GetMetadataId().GetHashCode();

			return nHashCode.GetHashCode();
		}
	}
}
