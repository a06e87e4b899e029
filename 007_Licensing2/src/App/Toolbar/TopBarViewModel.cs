/*
 * Backs a top bar for data binding with Prism: the constructor builds a command that opens the
 * manual through Utils.OpenManual, and an enabled flag notifies bound views when it changes.
 */
using ObdeVex.Modules.Common.Tools;
using Prism.Commands;
using Prism.Mvvm;
using System.Windows.Input;

namespace App.Toolbar
{
    internal partial class TopBarViewModel : BindableBase
    {
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public TopBarViewModel()
		{
			InitializeCommands();
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		void InitializeCommands()
		{
			// No can-execute delegate is given, so the command always reports that it can run.
			f1InputCommand = new DelegateCommand(() => Utils.OpenManual());
		}

		/// <summary>
		/// Set by InitializeCommands when the view model is made.
		/// </summary>
		ICommand f1InputCommand;
        public ICommand F1InputCommand
        {
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			get
            {
				return f1InputCommand;
            }
        }

        bool topBarEnabled;
        public bool TopBarEnabled
        {
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			get { return topBarEnabled; }
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			set { SetProperty(ref topBarEnabled, value, "TopBarEnabled"); }
        }

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		void SetTopBarEnabled(bool enabled)
		{
			// Goes through the property setter rather than the field, so bound views receive the
			// change notification.
			TopBarEnabled = enabled;
		}
	}
}
