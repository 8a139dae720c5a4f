/*
 * Renders its Text directly, either as raw markup or HTML-encoded with spacing and line breaks
 * kept. Markup content between its tags becomes Text, and nested controls are rejected.
 */
namespace RalroZo.FilesNet.WebControls
{
    #region Using Directives

    using System;
    using System.ComponentModel;
    using System.Web;
    using System.Web.UI;

    #endregion

    /// <summary>
    /// 专门封装文本输出的控件。
    /// </summary>
    [ToolboxData("<{0}:SpbLabel AllowHtml=\"true\" runat=server>SpbLabel</{0}:SpbLabel>")]
    [DefaultProperty("Text")]
    [ParseChildren(false, "Text")]
    [PersistChildren(false)]
    public class SpbLabel : System.Web.UI.Control
    {
        public SpbLabel()
        {
        }

        private String _Text="";
        private bool _AllowHtml=true;

        public bool AllowHtml
        {
            get
            {
                return this._AllowHtml;
            }
            set
            {
                this._AllowHtml=Convert.ToBoolean(value);
            }
        }

        [DefaultValue("")]
        public String Text
        {
            get
            {
                return this._Text;
            }
            set
            {
                // Null becomes empty, so Render never writes null.
                this._Text=(value==null ? string.Empty : value);
            }
        }

        protected override void AddParsedSubObject(Object obj) //必须覆盖！！！
        {
            // Only literal text may sit between the tags. Any server control throws while the page
            // is being parsed.
            if (!(obj is LiteralControl))
            {
                throw new HttpException("SpbLabel 服务器控件不得包含其它子控件！");
            }

            // Literal content replaces Text, including a value from the attribute.
            this.Text=((LiteralControl) obj).Text;
        }

        protected override void Render(HtmlTextWriter output)
        {
            // When HTML is not allowed, the text is encoded and double spaces and newlines are
            // made visible. For example, "a  b\nc" renders as "a &nbsp;b\n<br>c".
            if (_AllowHtml)
                output.Write(this.Text);
            else
                output.Write(HttpUtility.HtmlEncode(this.Text).Replace("  ", " &nbsp;").Replace("\n", "\n<br>"));
        }
    }
}
