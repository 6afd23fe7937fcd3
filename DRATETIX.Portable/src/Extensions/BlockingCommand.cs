/*
 * Turns a parameterized or parameterless action into an ICommand that does nothing while the view
 * model is busy. Execute clears the flag and raises CanExecuteChanged so bound controls disable.
 * It then runs the action, and finally restores the flag, raises the event again and clears IsBusy
 * on the view model.
 */
using System;
using System.Windows.Input;
using DRATETIX.Portable.ViewModels;

namespace DRATETIX.Portable.Extensions
{
    public class BlockingCommand : ICommand
    {
        readonly Action<object> _execute;
        readonly Action _executeEmpty;
        volatile bool _canExecute = true;
        BaseViewModel _viewModel;

        public int Delay { get; set; } = 500;

        public BlockingCommand(BaseViewModel viewModel, Action<object> execute)
        {
            // Both arguments are required. Either one missing throws, though the exception always
            // names execute.
            if (null == execute || viewModel == null)
                throw new ArgumentNullException(nameof(execute));

            _viewModel = viewModel;
            _execute = execute;
        }

        public BlockingCommand(BaseViewModel viewModel, Action execute)
        {
            if (null == execute || viewModel == null)
                throw new ArgumentNullException(nameof(execute));

            _viewModel = viewModel;
            _executeEmpty = execute;
        }

        public event System.EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            return _canExecute;
        }

        public async void Execute(object parameter)
        {
            // A call made while IsBusy is set is dropped. This command never sets IsBusy itself;
            // it only clears it afterwards.
            if (!_viewModel.IsBusy)
            {
                _canExecute = false;
                RaiseCanExecuteChanged();
                try
                {
                    // Each constructor sets only one of the two actions, so exactly one of them
                    // runs. An exception from the action is swallowed, and the finally block still
                    // restores the flag.
                    _executeEmpty?.Invoke();
                    _execute?.Invoke(parameter);
                }
                catch (Exception)
                {

                }
                finally
                {
                    _canExecute = true;
                    RaiseCanExecuteChanged();
                    _viewModel.IsBusy = false;
                }
            }
        }

        public void RaiseCanExecuteChanged()
        {
            var handler = CanExecuteChanged;
            if (handler != null)
            {
                try
                {
                    handler(this, EventArgs.Empty);
                }
                catch (Exception)
                {

                }
            }
        }
    }
}
