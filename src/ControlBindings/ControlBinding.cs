namespace ControlBindings
{
	using System;
	using System.Collections.Generic;
	using System.Windows.Forms;
	using kHj9sltbEV0Grsmemd;
	using MetadataGrid;

	/// <summary>
	/// 显示控件统一实体。
	/// </summary>
	class ControlBinding
	{
		private TextBox titleBox;
		private Guid sessionId;
		private bool isEnabled;
		private BindingDescriptor descriptor;
		private IntPtr handle;
		private MetadataGridControl provider;
		private Dictionary<string, object> properties;
		private Func<string, object> resolver;
		private object tag;
		private object value;
		private object state;

		public ControlBinding()
		{
			// Starts with an empty dictionary so GetProperties never returns null on a new
			// instance, unless SetProperties is later given null.
			this.SetProperties(new Dictionary<string, object>());
			// Zero marks a binding with no control handle yet; callers can test against
			// IntPtr.Zero.
			this.SetHandle(IntPtr.Zero);
		}

		/// <summary>
		/// 前台匹配显示控件。
		/// </summary>
		public TextBox GetTitleBox()
		{
			return this.titleBox;
		}

		public void SetTitleBox(TextBox titleBox)
		{
			this.titleBox = titleBox;
		}

		/// <summary>
		/// 数据表显示字段标识。
		/// </summary>
		public Guid GetSessionId()
		{
			return this.sessionId;
		}

		public void SetSessionId(Guid sessionId)
		{
			this.sessionId = sessionId;
		}

		/// <summary>
		/// 是否需要选择。
		/// </summary>
		public bool GetIsEnabled()
		{
			return this.isEnabled;
		}

		public void SetIsEnabled(bool isEnabled)
		{
			this.isEnabled = isEnabled;
		}

		/// <summary>
		/// 自动帮助实现。
		/// </summary>
		public MetadataGridControl GetProvider()
		{
			return this.provider;
		}

		public void SetProvider(MetadataGridControl provider)
		{
			this.provider = provider;
		}

		/// <summary>
		/// 控件对象容器。
		/// </summary>
		public Dictionary<string, object> GetProperties()
		{
			return this.properties;
		}

		public void SetProperties(Dictionary<string, object> properties)
		{
			this.properties = properties;
		}

		/// <summary>
		/// 控件对象获取方法。
		/// </summary>
		public Func<string, object> GetResolver()
		{
			return this.resolver;
		}

		public void SetResolver(Func<string, object> resolver)
		{
			this.resolver = resolver;
		}
		/// <summary>
		/// 压盖属性表达式所在配置树节点。
		/// </summary>
		public object GetTag()
		{
			return this.tag;
		}

		public void SetTag(object tag)
		{
			this.tag = tag;
		}
		/// <summary>
		/// 压盖属性表达式所在脚本文件实体。
		/// </summary>
		public object GetValue()
		{
			return this.value;
		}

		public void SetValue(object value)
		{
			this.value = value;
		}
		/// <summary>
		/// 相关实体对象。用来在执行表达式时提供变量。
		/// </summary>
		public object GetState()
		{
			return this.state;
		}

		public void SetState(object state)
		{
			this.state = state;
		}
		/// <summary>
		/// 组件实体。
		/// </summary>
		public BindingDescriptor GetDescriptor()
		{
			return this.descriptor;
		}

		public void SetDescriptor(BindingDescriptor descriptor)
		{
			this.descriptor = descriptor;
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
				if (objAnother.GetTitleBox() == this.GetTitleBox())
				{
					return objAnother.GetSessionId() == this.GetSessionId();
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
			int nHashCode = (this.GetTitleBox() == null ? 0 : this.GetTitleBox().GetHashCode()) + this.GetSessionId().GetHashCode();

			return nHashCode.GetHashCode();
		}
	}
}
