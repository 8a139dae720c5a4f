/*
 * A container that writes its children's output with no tag of its own around them.
 */
namespace RalroZo.FilesNet.WebControls
{
    #region Using Directives

    using System.Web.UI;

    #endregion

    /// <summary>
    /// 只输出其子控件的容器控件。
    /// </summary>
    [PersistChildren(true)]
    [ParseChildren(false)]
    [ToolboxData("<{0}:SpbPanel AllowHtml=\"true\" runat=server>SpbPanel</{0}:SpbPanel>")]
    public class SpbPanel : Control
    {
        public SpbPanel()
        {
        }

        protected override void Render(HtmlTextWriter output)
        {
            this.RenderChildren (output);
        }
    }
}
