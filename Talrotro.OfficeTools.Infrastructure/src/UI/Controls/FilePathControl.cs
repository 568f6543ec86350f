/*
 * Path picker that reuses the folder control's path and history but browses for a file with an
 * open-file dialog limited by Filter. The chosen file goes to SelectedPath, which moves it to the
 * front of RecentSelections.
 */
using Talrotro.OfficeTools.Infrastructure.Common.Extensions;
using Talrotro.OfficeTools.Infrastructure.Common.Types;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Windows;

namespace Talrotro.OfficeTools.Infrastructure.UI.Controls
{
    public class FilePathControl : FolderPathControl
    {
        public static readonly DependencyProperty FilterProperty = DependencyProperty.Register("Filter", typeof(string), typeof(FilePathControl));
        public string Filter
        {
            get => (string)GetValue(FilterProperty);
            set => SetValue(FilterProperty, value);
        }

        public FilePathControl() : base()
        {
            RecentSelections = new ObservableCollection<object>();
            BrowseCommand = new DelegateCommand(obj =>
            {
                using (System.Windows.Forms.OpenFileDialog dialog = new System.Windows.Forms.OpenFileDialog())
                {
                    // A badly formed filter string makes the dialog's setter throw. The error is
                    // logged and the dialog opens without a filter.
                    try { dialog.Filter = Filter; }
                    catch (System.Exception e) {
                        e.Log(MethodBase.GetCurrentMethod());
                    }
                    if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK) { return; }
                    SelectedPath = dialog.FileName;
                }
            }, (obj) => true);
        }
    }
}
