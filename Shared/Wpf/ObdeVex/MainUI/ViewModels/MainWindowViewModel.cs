/*
 * Main window view model with a bindable top-bar enable flag, set true in the constructor, and an
 * F1 command that opens the manual through Utils.OpenManual.
 */
using ObdeVex.I18nResources;
using ObdeVex.Modules.Common.Tools;
using Prism.Commands;
using Prism.Mvvm;
using System.Windows.Input;

namespace ObdeVex.MainUI.ViewModels
{
    public class MainWindowViewModel : BindableBase
    {
        #region demo MENU ITEMS (F1 KeyDown)
        public ICommand F1InputCommand
        {
            get => _f1InputCommand;
            // SetProperty stores the value and raises PropertyChanged only when it differs from
            // the current one.
            set { SetProperty(ref _f1InputCommand, value); }
        }

        void ShowHelpDocumentation()
        {
            Utils.OpenManual();
        }
        #endregion

        #region TopBarEnabled PROPERTIE
        /// <summary>
        /// True to enable the topbar buttons ; false to disable it
        /// </summary>
        public bool TopBarEnabled
        {
            get { return _topBarEnabled; }
            set
            {
                SetProperty(ref _topBarEnabled, value);
            }
        }
        #endregion

        public MainWindowViewModel()
        {
            TopBarEnabled = true;
            CreateCommands();
        }

        void CreateCommands()
        {
            // The DelegateCommand has no can-execute check, so the command is executable whenever
            // it is invoked.
            F1InputCommand = new DelegateCommand(ShowHelpDocumentation);
        }

        void EnableTopBarCommandReceived(bool e)
        {
            // Goes through the property setter so bound top-bar buttons are notified.
            TopBarEnabled = e;
        }

        #region Private members
        private ICommand _f1InputCommand;
        private bool _topBarEnabled;
        #endregion
    }
}
