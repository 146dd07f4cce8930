using System;
using System.Windows.Forms;

namespace ZENSANIA.Windows.UI.Controls
{
    /// <summary>
    /// TextBox输入面板的输入事件
    /// </summary>
    [Serializable]
    public class TextBoxInputEventAgrs : EventArgs
    {
        /// <summary>
        /// 输入内容的TextBox
        /// </summary>
        private TextBox textBox;

        /// <summary>
        /// 输入的编号
        /// </summary>
        private Guid inputID;

        /// <summary>
        /// 默认构造
        /// </summary>
        internal TextBoxInputEventAgrs()
        {
        }

        /// <summary>
        /// 默认构造
        /// </summary>
        /// <param name="textBox">TextBox</param>
        internal TextBoxInputEventAgrs(TextBox textBox)
        {
            // Sets through the property so both constructors share the internal setter.
            this.TextBox = textBox;
        }

        /// <summary>
        /// 输入内容的TextBox
        /// </summary>
        public TextBox TextBox
        {
            get { return textBox; }
            // Setters are internal so handlers outside the assembly can read but not change the
            // event data.
            internal set { textBox = value; }
        }

        /// <summary>
        /// 输入的编号
        /// </summary>
        public Guid InputID
        {
            // Left as an empty Guid unless set internally; the parameterless constructor also
            // leaves TextBox null.
            get { return inputID; }
            internal set { inputID = value; }
        }
    }
}
