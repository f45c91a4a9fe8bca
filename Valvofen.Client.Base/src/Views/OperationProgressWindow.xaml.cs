/*
 * Shows progress for a view model's operation. The operation starts when the window loads, and a
 * success message, an error box or nothing (on cancellation) follows before the window closes
 * itself. Until then, a close request asks the view model for confirmation and at most triggers
 * cancellation.
 */
using Valvofen.Client.Base.ViewModels;
using Valvofen.Client.Base.Utils;
using System;
using System.ComponentModel;
using System.Windows;
using Valvofen.Client.Base.Exceptions;
using Valvofen.Client.Base.Properties;
using Util = Valvofen.Client.Base.Utils.Util;

namespace Valvofen.Client.Base.Views
{
	public partial class OperationProgressWindow
	{
		private readonly OperationProgressViewModel _viewModel;

		private bool _isCompleted;

		public OperationProgressWindow(OperationProgressViewModel viewModel)
		{
			if (viewModel == null)
			{
				throw new ArgumentNullException(nameof(viewModel));
			}

			InitializeComponent();

			Icon = Util.LoadProgramIcon();

			_viewModel = viewModel;
			DataContext = _viewModel;

			Closing += OnClosing;
			Loaded += OnLoaded;
		}

		private async void OnLoaded(object sender, RoutedEventArgs e)
		{
			try
			{
				await _viewModel.Operation();
				_viewModel.ShowSuccessMessage();
			}
			catch (OperationCanceledException) { }
			catch (Exception ex)
			{
				// A ValvofenException's message is shown as it is, and any other exception's
				// message is placed into the default template.
				var errMsg = ex is ValvofenException ? ex.Message : string.Format(Properties.Resources.Exception_Default, ex.Message);
				Logger.Error(ex);
				MessageBox.Show(this, errMsg, Title, MessageBoxButton.OK, MessageBoxImage.Error);
			}

			_isCompleted = true;
			Close();
		}

		private void OnClosing(object sender, CancelEventArgs e)
        {
			if (_isCompleted)
			{
				return;
			}

			if (_viewModel.WindowClosingConfirmation() == MessageBoxResult.Yes)
			{
				_viewModel.CancelCommand.Execute();
			}

			// Closing is always refused while the operation runs; after cancellation, OnLoaded
			// finishes and closes the window with _isCompleted set.
			e.Cancel = true;
		}
	}
}
