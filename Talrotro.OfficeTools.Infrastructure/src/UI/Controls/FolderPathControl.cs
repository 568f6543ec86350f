/*
 * Control holding a selected folder path, a most-recent-first list of earlier selections and a
 * command that fills the path from a folder browser dialog. Every non-empty value set on
 * SelectedPath, whether by the dialog or by a binding, passes through the change callback, which
 * moves it to the top of the list.
 */
using Talrotro.OfficeTools.Infrastructure.Common.Types;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;

namespace Talrotro.OfficeTools.Infrastructure.UI.Controls
{
    public class FolderPathControl : System.Windows.Controls.Control
    {
        public static readonly DependencyProperty SelectedPathProperty;
        public string SelectedPath
        {
            get => (string)GetValue(SelectedPathProperty);
            set => SetValue(SelectedPathProperty, value);
        }

        public static readonly DependencyProperty RecentSelectionsProperty;
        public ObservableCollection<object> RecentSelections
        {
            get => (ObservableCollection<object>)GetValue(RecentSelectionsProperty);
            set => SetValue(RecentSelectionsProperty, value);
        }

        public static readonly DependencyProperty BrowseCommandProperty;
        public ICommand BrowseCommand
        {
            get => (ICommand)GetValue(BrowseCommandProperty);
            set => SetValue(BrowseCommandProperty, value);
        }

        static FolderPathControl()
        {
            SelectedPathProperty = DependencyProperty.Register("SelectedPath", typeof(string), typeof(FolderPathControl), new PropertyMetadata(OnSelectedPathChanged));
            RecentSelectionsProperty = DependencyProperty.Register("RecentSelections", typeof(ObservableCollection<object>), typeof(FolderPathControl));
            BrowseCommandProperty = DependencyProperty.Register("BrowseCommand", typeof(ICommand), typeof(FolderPathControl));
            DefaultStyleKeyProperty.OverrideMetadata(typeof(FolderPathControl), new FrameworkPropertyMetadata(typeof(FolderPathControl)));
        }
        
        public FolderPathControl() : base()
        {
            // Each instance creates its own list here, so histories are not shared between
            // controls.
            RecentSelections = new ObservableCollection<object>();
            BrowseCommand = new DelegateCommand(obj =>
            {
                using (System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog())
                {
                    // Cancelling leaves SelectedPath and the history unchanged.
                    if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK) { return; }
                    SelectedPath = dialog.SelectedPath;
                }
            }, (obj) => true);
        }

        /// <summary>
        /// Removing before inserting keeps each path once: with [a, b], choosing b gives [b, a].
        /// Matching uses string equality, so paths that differ only in letter case stay as separate
        /// entries. Null and empty values are ignored.
        /// </summary>
        private static void OnSelectedPathChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is FolderPathControl control) || e.NewValue == null) { return; }
            string strValue = e.NewValue.ToString();
            if (string.IsNullOrEmpty(strValue)) { return; }
            control.RecentSelections.Remove(strValue);
            control.RecentSelections.Insert(0, strValue);
        }
    }
}
