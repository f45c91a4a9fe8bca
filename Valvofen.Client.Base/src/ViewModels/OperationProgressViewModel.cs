/*
 * Base for progress-dialog view models: a subclass supplies the operation, the closing
 * confirmation and the success message, and reports progress through IProgress. Report marshals
 * each report onto the synchronization context captured at construction and copies only the fields
 * that are set, so a partial report leaves the other values intact. CancelCommand cancels the
 * shared token source, which subclasses can read.
 */
using Valvofen.Client.Base.Args;
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace Valvofen.Client.Base.ViewModels
{
	public abstract class OperationProgressViewModel : BindableBase, IProgress<ProgressReportArgs>
	{
		protected readonly CancellationTokenSource CancellationTokenSource;
		protected SynchronizationContext SynchronizationContext;

		private bool _isIndeterminate;
		private double _minimum;
		private double _maximum;
		private double _value;
		private string _text;

		public string Title { get; protected set; }

		public DelegateCommand CancelCommand { get; }

		protected OperationProgressViewModel()
		{
			CancellationTokenSource = new CancellationTokenSource();
			// Captures the constructing thread's context, so instances must be created on a thread
			// that has one, such as the UI thread.
			SynchronizationContext = SynchronizationContext.Current;
			CancelCommand = new DelegateCommand(() => CancellationTokenSource.Cancel());
		}

		public abstract Task Operation();

		public abstract MessageBoxResult WindowClosingConfirmation();

		public bool IsIndeterminate
		{
			get => _isIndeterminate;
			private set
			{
				_isIndeterminate = value;
				RaisePropertyChanged();
			}
		}

		public double Minimum
		{
			get => _minimum;
			private set
			{
				_minimum = value;
				RaisePropertyChanged();
			}
		}

		public double Maximum
		{
			get => _maximum;
			private set
			{
				_maximum = value;
				RaisePropertyChanged();
			}
		}

		public double Value
		{
			get => _value;
			private set
			{
				_value = value;
				RaisePropertyChanged();
			}
		}

		public string Text
		{
			get => _text;
			private set
			{
				_text = value;
				RaisePropertyChanged();
			}
		}

		public abstract void ShowSuccessMessage();

		public virtual void Report(ProgressReportArgs value)
		{
			// Send runs the update synchronously, so the reporting thread waits until the
			// properties are set.
			SynchronizationContext.Send(state =>
			{
				var reportArgs = (ProgressReportArgs)state;
				if (reportArgs.IsIndeterminate != null)
				{
					IsIndeterminate = reportArgs.IsIndeterminate.Value;
				}

				if (reportArgs.Text != null)
				{
					Text = reportArgs.Text;
				}

				// Maximum is applied before Minimum and Value, so a report carrying Maximum 10 and
				// Value 3 sets the range before the position.
				if (reportArgs.Maximum != null)
				{
					Maximum = reportArgs.Maximum.Value;
				}

				if (reportArgs.Minimum != null)
				{
					Minimum = reportArgs.Minimum.Value;
				}

				if (reportArgs.Value != null)
				{
					Value = reportArgs.Value.Value;
				}
			}, value);
		}
	}
}
