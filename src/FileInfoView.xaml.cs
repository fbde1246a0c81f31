/*
 * Shows the name, folder and last write time of the project's file in three text blocks, each with
 * a label in the current language. Reset clears them and Default shows only a note that there is
 * no file yet.
 */
using System.IO;
using System.Windows.Controls;
using Velnoza.Wpf.Localization;

namespace FenneRa
{
    /// <summary>
    /// Interaction logic for FileInfoView.xaml: the name, folder and last write of the project's file.
    /// </summary>
    public partial class FileInfoView : UserControl, IGUIView
    {
        public FileInfoView()
        {
            InitializeComponent();
        }

        #region IGUIView Members

        public void Init()
        {
        }

        public void Reset()
        {
            txtName.Text = "";
            txtFolder.Text = "";
            txtLastWrite.Text = "";
        }

        public void Update(object obj = null)
        {
            // Any argument that is not a FileInfo, null included, leaves the text blocks as they
            // are.
            if (obj is FileInfo)
            {
                FileInfo file = obj as FileInfo;
                txtName.Text = string.Format("{0} {1}", ResourceLanguageHandler.getValue("FileName"), file.Name);
                txtFolder.Text = string.Format("{0} {1}", ResourceLanguageHandler.getValue("Folder"), file.DirectoryName);
                txtLastWrite.Text = string.Format("{0} {1}", ResourceLanguageHandler.getValue("LastWrite"), file.LastWriteTime);
            }
        }

        public void Reload()
        {
        }

        /// <summary>
        /// Shows that the project has no file yet.
        /// </summary>
        public void Default()
        {
            // Reset runs first so that the folder and last-write lines from an earlier file do not
            // stay beside the no-file text.
            Reset();
            txtName.Text = ResourceLanguageHandler.getValue("NoFile");
        }

        public void Unselect()
        {
        }

        #endregion IGUIView Members
    }
}
