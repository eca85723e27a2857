/*
 * Fixed window without a control box that shows a marquee bar while history data uploads; callers
 * update its text and close it through SetProgressValue.
 */
using System.Windows.Forms;

namespace SynAndDBTransfer.UI
{
    /// <summary>
    /// 首次上传历史数据时的进度窗口
    /// </summary>
    public partial class FrmProgressBar : Form
    {
        public FrmProgressBar()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 显示信息，istransferok为true时关闭窗口
        /// </summary>
        public void SetProgressValue(string nValue, bool istransferok)
        {
            lbMessage.Text = nValue;
            if (istransferok)
            {
                Close();
            }
        }
    }
}
